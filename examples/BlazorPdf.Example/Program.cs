using Anum.Blazor.JsStorage;
using BlazorPdf.Example.Components;
using Ishtar.Modals.Abstractions.Interfaces;
using Ishtar.Modals.Base;

var builder = WebApplication.CreateBuilder(args);
// Serves the referenced libraries' _content/ files from their projects in any environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();
// The host app's part: the services that the library injects.
builder.Services.AddScoped<IJSDownloadService, JSDownloadService>();
builder.Services.AddScoped<IModalService, ModalService>();

var app = builder.Build();

app.UseAntiforgery();

app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();

app.Run();

using Anum.Blazor.JsStorage;
using Bunit;
using Ishtar.Modals.Abstractions.Interfaces;
using Ishtar.Modals.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace BlazorPdf.Tests;

// The browser as bUnit answers it: a PDF of three pages whose page is 100 x 200 at scale 1 (200 x 400 at scale 2),
// in a container of 305 x 405 (300 x 400 once the viewers take off their 5 pixels of borders), with the stand-ins' services.
public abstract class PdfJsTestContext : BunitContext
{
    protected readonly byte[] Pdf = { 37, 80, 68, 70 };

    protected PdfJsTestContext()
    {
        // Loose mode: a call with no setup returns a default value instead of failing the test.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Property("numPages", 3);
        // Set as long, so this only answers reads made as long.
        Property("offsetWidth", 305L);
        Property("offsetHeight", 405L);
        // Page sizes are answered per scale: at 1.5 the page is 150 x 300.
        foreach (var scale in new[] { 1, 1.5, 2 })
        {
            Property("width", 100 * scale, scale);
            Property("height", 200 * scale, scale);
        }
        Services.AddScoped<IJSDownloadService, JSDownloadService>();
        Services.AddScoped<IModalService, ModalService>();
    }

    // A viewport's size is read right after getViewport at its scale.
    private void Property<T>(string name, T value, double? scale = null)
        => JSInterop.Setup<T>("Reflect.get", call => (string?)call.Arguments[1] == name
            && (scale == null || Equals(scale.Value, LastArgument("getViewport", 1)))).SetResult(value);

    protected IReadOnlyList<JSRuntimeInvocation> Calls(string identifier) => JSInterop.Invocations[identifier];

    // The viewers load a page 100 ms after a change, without rendering again: poll for it.
    protected static async Task Eventually(Action assertion)
    {
        // At most 100 retries 20 ms apart, about 2 s in all; after that the assertion's failure
        // propagates.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                assertion();
                return;
            }
            catch (Exception) when (attempt < 100)
            {
                await Task.Delay(20);
            }
        }
    }

    // pdf.js refuses a second render on a canvas that is still rendering: a page change made meanwhile waits for it.
    protected async Task PageChangeWaitsForTheRunningRender<TViewer>(Func<TViewer, Task> loadData) where TViewer : IComponent
    {
        // renderPage stays pending until SetVoidResult, which holds the first render running.
        var render = JSInterop.SetupVoid("renderPage", _ => true);
        var cut = Render<TViewer>();
        var loading = cut.InvokeAsync(() => loadData(cut.Instance));
        await Eventually(() => Assert.Single(Calls("renderPage")));

        await cut.Find(".fa-chevron-up").ClickAsync(new MouseEventArgs());
        // 300 ms is well past the 100 ms load delay, so a second render would have appeared by
        // now.
        await Task.Delay(300);
        Assert.Single(Calls("renderPage"));

        render.SetVoidResult();
        await loading;
        // Once the first render is released, the waiting change renders page 2.
        await Eventually(() => Assert.Equal(2, Calls("renderPage").Count));
        Assert.Equal(2, LastArgument("getPage", 1));
    }

    protected object? LastArgument(string identifier, int index) => Calls(identifier)[^1].Arguments[index];
}

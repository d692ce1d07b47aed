// Stand-in for the outside package Anum.Blazor.JsStorage (not served by NuGet): makes the browser save a stream.
using Microsoft.JSInterop;

namespace Anum.Blazor.JsStorage;

public interface IJSDownloadService
{
    Task DownloadStream(Stream stream, string fileName, string contentType);
}

public class JSDownloadService : IJSDownloadService
{
    private readonly IJSRuntime _js;

    public JSDownloadService(IJSRuntime js)
    {
        _js = js;
    }

    // The bytes become a Blob whose object URL a link with the download attribute saves under fileName.
    public async Task DownloadStream(Stream stream, string fileName, string contentType)
    {
        using var memory = new MemoryStream();
        await stream.CopyToAsync(memory);
        await using var blob = await _js.InvokeConstructorAsync("Blob", new object[] { memory.ToArray() }, new { type = contentType });
        var url = await _js.InvokeAsync<string>("URL.createObjectURL", blob);
        await using var link = await _js.InvokeAsync<IJSObjectReference>("document.createElement", "a");
        await _js.InvokeVoidAsync("Object.assign", link, new { href = url, download = fileName });
        await link.InvokeVoidAsync("click");
        await _js.InvokeVoidAsync("URL.revokeObjectURL", url);
    }
}

/*
 * Wraps a JS module: each method awaits the module import and then calls one of its exported
 * functions with the given arguments. Documents, pages and viewports come back as JS object
 * references that the C# wrappers hold. The module is imported on the first call and shared by all
 * later calls on the same instance. DisposeAsync releases it only if it was imported.
 */
using Microsoft.JSInterop;

namespace BlazorPdf.PdfJs;
public class PdfJsInterop : IAsyncDisposable
{
    /// <summary>
    /// Lazy starts the import at most once. The cached Task lets concurrent first callers await the
    /// same import.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> moduleTask;

    public PdfJsInterop(IJSRuntime jsRuntime)
    {
        moduleTask = new(() => jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/BlazorPdf/pdfInterop.js").AsTask());
    }

    public async ValueTask<IJSObjectReference> GetDocument(string src)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync<IJSObjectReference>("getDocument", src);
    }

    /// <summary>
    /// Calls the same JS function as the URL overload, but passes the raw bytes.
    /// </summary>
    public async ValueTask<IJSObjectReference> GetDocument(byte[] src)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync<IJSObjectReference>("getDocument", src);
    }

    public async ValueTask<IJSObjectReference> GetPage(IJSObjectReference pdf, int page)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync<IJSObjectReference>("getPage", pdf, page);  
    }
    public async ValueTask RenderPage(IJSObjectReference page, IJSObjectReference canvas,double scale = 1)
    {
        var module = await moduleTask.Value;
        await module.InvokeVoidAsync("renderPage", page, canvas, scale);
    }

    public async ValueTask<IJSObjectReference> GetViewPort(IJSObjectReference page,double scale = 1)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync<IJSObjectReference>("getViewport", page,scale);
    }

    /// <summary>
    /// Returns the boolean result of the JS "dispose" function.
    /// </summary>
    public async ValueTask<bool> Dispose(IJSObjectReference disposable)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync< bool>("dispose", disposable);
    }

    public async ValueTask<string> Prompt(string message)
    {
        var module = await moduleTask.Value;
        return await module.InvokeAsync<string>("showPrompt", message);
    }

    public async ValueTask DisposeAsync()
    {
        // Skips modules that were never imported, so disposing does not trigger an import just to
        // release it.
        if (moduleTask.IsValueCreated) await (await moduleTask.Value).DisposeAsync();
    }
} 

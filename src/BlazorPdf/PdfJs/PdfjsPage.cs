/*
 * Wraps one pdf.js page reference and passes viewport and render requests to PdfJsInterop, sharing
 * the document's interop and DOM helpers. DisposeAsync asks the JS side to release the page.
 */
using Ishtar.Canvas.Base.JsInterop;
using Microsoft.JSInterop;

namespace BlazorPdf.PdfJs;
public class PdfjsPage : IAsyncDisposable
{

    private IJSRuntime js;
    private IJSObjectReference page;
    private PdfJsInterop pdfJsInterop;
    private DomHelper domHelper;

    public PdfjsPage(IJSRuntime js,
                            IJSObjectReference page,
                            PdfJsInterop pdfJsInterop,
                            DomHelper domHelper)
    {
        this.js = js;
        this.page = page;
        this.pdfJsInterop = pdfJsInterop;
        this.domHelper = domHelper;
    }

    public async ValueTask DisposeAsync()
    {
        await pdfJsInterop.Dispose(page);
    }

    public async Task<PdfJsViewPort> GetViewPort(double scale = 1)
    {
        var jsViewPort = await pdfJsInterop.GetViewPort(page, scale);
        // Scale 1 gives the page's natural size. The JS viewport's fields are read into a
        // PdfJsViewPort through the DOM helper.
        return await PdfJsViewPort.Load(jsViewPort, domHelper);
    }

    /// <summary>
    /// Draws into whatever canvas reference the caller passes. PdfViewerPanZoom passes the visible
    /// canvas, and PdfCanvasElement passes an offscreen one.
    /// </summary>
    public async Task Render(IJSObjectReference canvas, double scale = 1)
    {
        await pdfJsInterop.RenderPage(page, canvas, scale);
    }
}

/*
 * Shows one PDF page on a canvas, with paging arrows, a page-number box, zoom-out, "Auto" and
 * zoom-in buttons, and a download button. The canvas sits inside a Panzoom component that does the
 * zooming and panning. LoadData stores the bytes, loads a PdfJsDocument through JS interop, then
 * schedules a page render and resets the zoom. Every page change goes through the _currentPage
 * setter, which clamps the number and calls TemporizedLoadPage; that waits 100 ms so rapid
 * requests collapse into one, and lets only one render run at a time. LoadPage fits the page to
 * the container and renders it at that ratio times _maxZoom. Zoom calls work only once the canvas
 * reference has been handed to Panzoom after the first render.
 */
using Anum.Blazor.JsStorage;
using BlazorPanzoom;
using Ishtar.Canvas.Base.Helpers;
using Ishtar.Canvas.Base.JsInterop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;
using System.Threading;
using BlazorPdf.PdfJs;

namespace BlazorPdf.Components;
public class PdfViewerPanZoom : ComponentBase
{
    [Inject]
    private IJSDownloadService _downloadService { get; set; }
    [Inject]
    private IJSRuntime _js { get; set; }

    [Parameter]
    public string Style { get; set; }
    [Parameter]
    public string Class { get; set; }

    [Parameter]
    public string DownloadName { get; set; } = "document.pdf";

    /// <summary>
    /// Backing store for the page number, which is 1-based and starts at 1.
    /// </summary>
    private int _currentPageField = 1;

    /// <summary>
    /// The setter clamps and then reloads, even when the value is unchanged. For example, 0 becomes
    /// 1, and 12 becomes 10 when NbPages is 10. With no document loaded the upper bound is 1. The
    /// Task from TemporizedLoadPage is not awaited, so the setter returns before the page is drawn.
    /// </summary>
    private int _currentPage
    {
        get
        {
            return _currentPageField;
        }
        set
        {
            if (value < 1)
            {
                _currentPageField = 1;
            }
            else if (value > (_document?.NbPages ?? 1))
            {
                _currentPageField = _document?.NbPages ?? 1;
            }
            else _currentPageField = value;
            TemporizedLoadPage();
        }
    }

    /// <summary>
    /// Multiplies the fit ratio in LoadPage, so the canvas bitmap is larger than its fitted size.
    /// It matches MaxScale in _panzoomOptions.
    /// </summary>
    private double _maxZoom = 4;
    private double _minZoom = 0.8;

    // HTML
    private readonly string _canvasId = Guid.NewGuid().ToString();
    /// <summary>
    /// Kept only for DownloadDocument; it stays null until LoadData runs.
    /// </summary>
    private byte[] _data;

    private ElementReference? _canvasElement;
    private IJSObjectReference? _jsCanvas;
    private PdfJsDocument? _document;
    private ElementReference? _canvasContainerElement;
    private IJSObjectReference? _jsCanvasContainerElement;


    /// <summary>
    /// Replaced on every TemporizedLoadPage call; cancelling the previous source aborts that call's
    /// pending delay.
    /// </summary>
    private CancellationTokenSource _loadPageCancellation = new CancellationTokenSource();
    /// <summary>
    /// With a count of 1, this guards both the swap of _loadPageCancellation and each LoadPage run.
    /// </summary>
    private SemaphoreSlim _loadPageSemaphore = new SemaphoreSlim(1);

    private Panzoom? _panzoom;

    /// <summary>
    /// Holds the scale Panzoom reports after each zoom button action.
    /// </summary>
    private double _zoomField = 100;

    /// <summary>
    /// Zoom changes by 0.2 per step, within scale 0.1 to 4, starting at 1.
    /// </summary>
    private PanzoomOptions _panzoomOptions = new PanzoomOptions()
    {
        StartScale = 1,
        Step = 0.2,
        MaxScale = 4,
        MinScale = 0.1,
        Canvas = true,
        Animate = true,
        NoBind = false,
        Overflow = Overflow.None
    };

    /// <summary>
    /// Sequence numbers are fixed constants, so Blazor can match elements between renders. The
    /// chevron-down icon moves to the previous page and chevron-up to the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pdf-viewer " + Class);
        builder.AddAttribute(2, "style", Style);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pdf-viewer-nav");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "pdf-viewer-paging");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "fa fa-chevron-down pdf-viewer-icon");
        // Goes through the setter, so at page 1 this clamps back to 1 and still triggers a reload.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _currentPage--; }));
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "fa fa-chevron-up pdf-viewer-icon");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _currentPage++; }));
        builder.CloseElement();

        builder.OpenElement(13, "input");
        builder.AddAttribute(14, "type", "number");
        builder.AddAttribute(15, "step", "1");
        builder.AddAttribute(16, "value", BindConverter.FormatValue(_currentPage, CultureInfo.InvariantCulture));
        // The binder parses the typed text with the invariant culture and assigns it through the
        // setter, so out-of-range numbers are clamped.
        builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _currentPage = value, _currentPage, CultureInfo.InvariantCulture));
        // Marks "value" as updated by the onchange binder, which gives the same two-way binding as
        // @bind.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "pdf-viewer-zoom");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "fa fa-search-minus pdf-viewer-icon");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ZoomOut));
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "btn btn-dark");
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetZoom));
        builder.AddContent(26, "Auto");
        builder.CloseElement();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "fa fa-search-plus pdf-viewer-icon");
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ZoomIn));
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "pdf-viewer-tools");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "fa fa-download pdf-viewer-icon");
        builder.AddAttribute(34, "title", "Télécharger le document");
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadDocument));
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "pdf-viewer-canvas-container");
        // LoadPage reads the offset size of this container to fit the page.
        builder.AddElementReferenceCapture(38, value => _canvasContainerElement = value);

        builder.OpenComponent<Panzoom>(39);
        builder.AddComponentParameter(40, "WheelMode", WheelMode.None);
        builder.AddComponentParameter(41, "PanzoomOptions", _panzoomOptions);
        // The CSS limits keep the oversized bitmap within the Panzoom area.
        builder.AddAttribute(42, "ChildContent", (RenderFragment<Panzoom>)(context => contentBuilder =>
        {
            contentBuilder.OpenElement(43, "canvas");
            contentBuilder.AddAttribute(44, "id", _canvasId);
            contentBuilder.AddAttribute(45, "style", "max-height: 100%;max-width: 100%;");
            contentBuilder.AddElementReferenceCapture(46, value => _canvasElement = value);
            contentBuilder.CloseElement();
        }));
        // Captured for the zoom buttons and for OnAfterRenderAsync.
        builder.AddComponentReferenceCapture(47, value => _panzoom = (Panzoom)value);
        builder.CloseComponent();

        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // The element and component references exist only after the first render. The canvas is
        // passed to Panzoom here, and StateHasChanged re-renders with it attached.
        if (firstRender)
        {
            _panzoom!.ElementReference = _canvasElement!.Value;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The order matters. The document must be loaded before NbPages and GetPage are usable, and
    /// ResetZoom needs _panzoom, so this must be called after the first render.
    /// </summary>
    public async Task LoadData(byte[] data)
    {
        _data = data;
        _document = new PdfJsDocument(_js, data);
        await _document.LoadDocument();
        await TemporizedLoadPage();
        await ResetZoom();
    }

    private async Task Next()
    {
        if (_canvasElement == null) return;
        if (_document == null) return;
        // The setter call below already starts a reload; the extra call after it cancels that
        // one's delay, so only one render results.
        if (_currentPage < _document?.NbPages)
        {
            _currentPage++;
        }
        await TemporizedLoadPage();
    }

    private async Task Prev()
    {
        // Always true, because the setter keeps the page at 1 or more; at page 1 the decrement is
        // clamped back to 1.
        if (_currentPage > 0)
        {
            _currentPage--;
        }
        await TemporizedLoadPage();
    }

    private async Task LoadPage()
    {
        // Returns silently until both element references are captured and a document is loaded.
        if (
            _canvasElement == null ||
            _canvasContainerElement == null ||
            _document == null)
            return;

        var page = await _document!.GetPage(_currentPage);

        // The JS object references are created once and then reused by later renders.
        _jsCanvas ??= await _document._domHelper.GetIJSObjectReference(_canvasElement!.Value);
        _jsCanvasContainerElement ??= await _document._domHelper.GetIJSObjectReference(_canvasContainerElement!.Value);

        var containerHeight = await _document._domHelper.GetProperty<long>(_jsCanvasContainerElement!, "offsetHeight");
        var containerWidth = await _document._domHelper.GetProperty<long>(_jsCanvasContainerElement!, "offsetWidth");

        // We ajust the container dimension a little better, after and before this point, there are borders.
        containerHeight -= 5;
        containerWidth -= 5;

        // A container 5 px or less in either dimension is treated as not laid out, and nothing is
        // rendered.
        if (containerHeight <= 0 || containerWidth <= 0) return;

        var viewPort = await page.GetViewPort(1.0);

        // Ratio that fits the page at scale 1 inside the container. Rendering at ratio × 4, for
        // example 0.9 → 3.6, gives the zoom extra resolution.
        var ratio = CalculationsHelper.CalculateRatioFromContainerDimensions(containerHeight, containerWidth, viewPort.Heigth, viewPort.Width, ScalingMode.Fit);

        await page.Render(_jsCanvas!, ratio * _maxZoom);
    }

    /// <summary>
    /// Three calls within 100 ms each cancel the previous token, so only the last delay completes
    /// and LoadPage runs once. The semaphore is held only briefly around the token swap, so a
    /// caller is not blocked by a render that is in progress.
    /// </summary>
    private async Task TemporizedLoadPage()
    {
        await _loadPageSemaphore.WaitAsync();

        await _loadPageCancellation.CancelAsync();

        _loadPageCancellation = new CancellationTokenSource();
        var token = _loadPageCancellation.Token;

        _loadPageSemaphore.Release();

        try
        {
            // Any exception ends the call, including the TaskCanceledException raised when a newer
            // request cancels this delay.
            await Task.Delay(100, token);
        }
        catch
        {
            // Dealay has been canceled
            return;
        }

        // A request whose delay has finished waits here if another render is still running, so
        // canvas renders never overlap.
        await _loadPageSemaphore.WaitAsync();
        try
        {
            await LoadPage();
        }
        finally
        {
            _loadPageSemaphore.Release();
        }
    }

    private async Task DownloadDocument()
    {
        // Does nothing before LoadData.
        if (_data == null) return;

        // The stream wraps the stored bytes and is disposed once DownloadStream completes.
        await using var stream = new MemoryStream(_data);
        await _downloadService.DownloadStream(stream, DownloadName,"application/pdf");
    }

    /// <summary>
    /// Each zoom action awaits Panzoom and then reads the resulting scale back. All three require
    /// _panzoom, which is captured after the first render.
    /// </summary>
    private async Task ResetZoom()
    {
        await _panzoom!.ResetAsync();
        _zoomField = await _panzoom.GetScaleAsync();
    }
    private async Task ZoomOut()
    {
        await _panzoom!.ZoomOutAsync();
        _zoomField = await _panzoom.GetScaleAsync();
    }
    private async Task ZoomIn()
    {
        await _panzoom!.ZoomInAsync();
        _zoomField = await _panzoom.GetScaleAsync();
    }
}

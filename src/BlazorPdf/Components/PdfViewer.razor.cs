/*
 * Renders a PDF onto a canvas through pdf.js, with page navigation, a zoom slider and a download
 * button. A caller passes the file bytes to LoadData, which loads the document and schedules the
 * first page render. The page and zoom properties clamp each new value and schedule a render.
 * Every render request goes through TemporizedLoadPage, which waits 100 ms, drops a request once a
 * newer one replaces it, and runs LoadPage one at a time under a semaphore. LoadPage fits the page
 * to its container and multiplies that fit by the zoom percentage.
 */
using Anum.Blazor.JsStorage;
using BlazorPdf.PdfJs;
using Ishtar.Canvas.Base.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;
namespace BlazorPdf.Components
{
    public class PdfViewer : ComponentBase
    {
        /// <summary>
        /// Added as a bare attribute to every element, so scoped CSS rules carrying this attribute
        /// match this component's markup.
        /// </summary>
        private const string CssScope = "b-dlmvykbxe4";

        /// <summary>
        /// Each sequence number names one source position for Blazor's diffing, so the numbers stay
        /// constant literals that increase through the method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "pdf-viewer " + Class);
            __builder.AddAttribute(2, "style", Style);
            __builder.AddAttribute(3, CssScope);

            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "pdf-viewer-nav");
            __builder.AddAttribute(6, CssScope);

            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "pdf-viewer-paging");
            __builder.AddAttribute(9, CssScope);

            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "fa fa-chevron-down pdf-viewer-icon");
            // The down chevron goes to the previous page and the up chevron to the next. Both go
            // through the _currentPage setter, which clamps the value and schedules a render.
            __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _currentPage--));
            __builder.AddAttribute(13, CssScope);
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\n            ");

            __builder.OpenElement(15, "div");
            __builder.AddAttribute(16, "class", "fa fa-chevron-up pdf-viewer-icon");
            __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _currentPage++));
            __builder.AddAttribute(18, CssScope);
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\n            ");

            __builder.OpenElement(20, "input");
            __builder.AddAttribute(21, "type", "number");
            __builder.AddAttribute(22, "step", "1");
            __builder.AddAttribute(23, "value", BindConverter.FormatValue(_currentPage, CultureInfo.InvariantCulture));
            // The binder parses the typed text as an int with the invariant culture and assigns it
            // through the setter, so 0 becomes 1 and a number past the last page becomes the last
            // page.
            __builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _currentPage = value, _currentPage, CultureInfo.InvariantCulture));
            // Tells the renderer that onchange updates value, so on the next render the input's
            // shown value is compared with the clamped page.
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(25, CssScope);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(26, "\n\n        ");

            __builder.OpenElement(27, "div");
            __builder.AddAttribute(28, "class", "pdf-viewer-zoom");
            __builder.AddAttribute(29, CssScope);

            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "fa fa-search-minus pdf-viewer-icon");
            __builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _zoom--));
            __builder.AddAttribute(33, CssScope);
            __builder.CloseElement();
            __builder.AddMarkupContent(34, "\n            ");

            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "pdf-viewer-zoom-slider");
            __builder.AddAttribute(37, CssScope);

            __builder.OpenElement(38, "label");
            __builder.AddAttribute(39, "for", "zoomrange");
            __builder.AddAttribute(40, CssScope);
            // Shows the clamped zoom percentage, for example "100 %".
            __builder.AddContent(41, _zoomField);
            __builder.AddContent(42, " %");
            __builder.CloseElement();
            __builder.AddMarkupContent(43, "\n                ");

            __builder.OpenElement(44, "input");
            __builder.AddAttribute(45, "id", "zoomrange");
            __builder.AddAttribute(46, "type", "range");
            __builder.AddAttribute(47, "min", "0");
            // The slider runs from 0 to 400, but the _zoom setter turns anything at or below 50
            // into 50.
            __builder.AddAttribute(48, "max", _maxZoom);
            __builder.AddAttribute(49, "step", "1");
            __builder.AddAttribute(50, "style", "width: 100%");
            __builder.AddAttribute(51, "value", BindConverter.FormatValue(_zoom));
            // Slider changes go through the _zoom setter, which clamps the value and schedules a
            // render.
            __builder.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _zoom = value, _zoom));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(53, CssScope);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(54, "\n            ");

            __builder.OpenElement(55, "div");
            __builder.AddAttribute(56, "class", "fa fa-search-plus pdf-viewer-icon");
            __builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _zoom++));
            __builder.AddAttribute(58, CssScope);
            __builder.CloseElement();
            __builder.AddMarkupContent(59, "\n            ");

            __builder.OpenElement(60, "div");
            __builder.AddAttribute(61, "class", "btn btn-dark");
            // Auto resets zoom to 100 %, which draws the page at exactly the scale that fits the
            // container in LoadPage.
            __builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _zoom = 100));
            __builder.AddAttribute(63, CssScope);
            __builder.AddContent(64, "Auto");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(65, "\n        \n        ");

            __builder.OpenElement(66, "div");
            __builder.AddAttribute(67, "class", "pdf-viewer-tools");
            __builder.AddAttribute(68, CssScope);

            __builder.OpenElement(69, "div");
            __builder.AddAttribute(70, "class", "fa fa-download pdf-viewer-icon");
            __builder.AddAttribute(71, "title", "Télécharger le document");
            __builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadDocument));
            __builder.AddAttribute(73, CssScope);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(74, "\n    ");

            __builder.OpenElement(75, "div");
            __builder.AddAttribute(76, "class", "pdf-viewer-canvas-container");
            __builder.AddAttribute(77, CssScope);
            // LoadPage needs both the container and canvas references; until a render has captured
            // them, it returns without drawing.
            __builder.AddElementReferenceCapture(78, value => _canvasContainerElement = value);

            __builder.OpenElement(79, "canvas");
            // A GUID per instance keeps canvas ids distinct when several viewers are on one page.
            __builder.AddAttribute(80, "id", _canvasId);
            __builder.AddAttribute(81, CssScope);
            __builder.AddElementReferenceCapture(82, value => _canvasElement = value);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        [Inject] IJSDownloadService _downloadService { get; set; } = null!;
        [Inject] IJSRuntime _js { get; set; } = null!;

        [Parameter]
        public string? Style {get;set;}
        [Parameter]
        public string? Class { get; set; }
        [Parameter]
        public string DownloadName { get; set; } = "document.pdf";

        /// <summary>
        /// 1-based page number read by LoadPage and written through the _currentPage setter.
        /// </summary>
        int _currentPageField = 1;

        /// <summary>
        /// Zoom bounds in percent; 100 means the page is drawn at the size that fits the container.
        /// </summary>
        int _maxZoom = 400;
        int _minZoom = 50;
        /// <summary>
        /// Bytes kept by LoadData for DownloadDocument only; while null, download does nothing.
        /// </summary>
        byte[]? _data = null;

        private int _currentPage 
        { 
            get => _currentPageField;
            set
            {
                // Example with 12 pages: 0 becomes 1, 15 becomes 12, and 7 stays 7. With no
                // document loaded, every value becomes 1.
                if (value < 1) _currentPageField = 1;
                else if (value > (_document?.NbPages ?? 1)) _currentPageField = _document?.NbPages ?? 1;
                else _currentPageField = value;

                // Not awaited, so the setter returns at once and the debounced render finishes
                // later. It is scheduled even when the page number does not change.
                TemporizedLoadPage();
            }
        }
        private int _zoom 
        {
            get => _zoomField;
            set
            {
                // An equal value returns here, so no render is scheduled.
                if (value == _zoomField) return;
                // Example: 30 becomes 50, 50 stays 50, 250 stays 250, and 900 becomes 400. The
                // render that follows is not awaited, as in _currentPage.
                if (value > _minZoom) _zoomField = value > _maxZoom ? _maxZoom : value;
                else _zoomField = _minZoom;

                TemporizedLoadPage();
            }
        }
        /// <summary>
        /// After the first render, one more render is requested; the element references captured by
        /// the first render are set by this point.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if(firstRender)
                StateHasChanged();
        }

        readonly string _canvasId = Guid.NewGuid().ToString();
        ElementReference? _canvasElement;
        IJSObjectReference? _jsCanvas;

        PdfJsDocument? _document;
        /// <summary>
        /// Token of the newest pending render request. Each TemporizedLoadPage call replaces it,
        /// which cancels the earlier waits.
        /// </summary>
        CancellationTokenSource _loadPageCancellation = new();
        /// <summary>
        /// With a count of 1, it serialises both the token swap and each LoadPage run.
        /// </summary>
        SemaphoreSlim _loadPageSemaphore = new(1);

        ElementReference? _canvasContainerElement;
        IJSObjectReference? _jsCanvasContainerElement;
        int _zoomField = 100;

        /// <summary>
        /// Drawing needs the canvas references, so if this runs before the component has rendered,
        /// the document loads but nothing is drawn until a later page or zoom change.
        /// </summary>
        public async Task LoadData(byte[] data)
        {
            _data = data;
            _document = new(_js, data);
            // The document finishes loading before any render is scheduled, so the page clamp and
            // LoadPage see it ready.
            await _document.LoadDocument();
            
            // The current page number is kept as it is, not reset for the new document.
            await TemporizedLoadPage();
        }

        async Task Next()
        {
            if (_canvasElement == null) return;
            if (_document == null) return;

            // Moves forward only when there is a later page. The setter schedules a render, and
            // the call below cancels that request and starts a new 100 ms wait, so only one load
            // runs.
            if (_currentPage < _document?.NbPages) _currentPage++;
            await TemporizedLoadPage();
        }
        async Task Prev()
        {
            // As in Next, the setter clamps at page 1 and the explicit call replaces the setter's
            // pending request.
            if (_currentPage > 0) _currentPage--;
            await TemporizedLoadPage();
        }

        async Task LoadPage()
        {
            // Until the document and both element references exist, nothing can be drawn, so the
            // request is dropped without error.
            if (_canvasElement == null || _canvasContainerElement == null || _document == null) return;
            var page = await _document.GetPage(_currentPage);
            
            // JS references are fetched on the first successful draw and reused for later pages
            // and zoom changes.
            _jsCanvas ??= await _document._domHelper.GetIJSObjectReference(_canvasElement.Value);
            _jsCanvasContainerElement ??= await _document._domHelper.GetIJSObjectReference(_canvasContainerElement.Value);

            // The container size is read on every render, so a resized container is fitted again
            // at the next page or zoom change.
            var containerHeight = await _document._domHelper.GetProperty<long>(_jsCanvasContainerElement, "offsetHeight");
            var containerWidth = await _document._domHelper.GetProperty<long>(_jsCanvasContainerElement, "offsetWidth");

            // Both sizes shrink by 5 px before fitting. A container of 5 px or less in either
            // direction, such as a hidden one that reports 0, draws nothing.
            containerHeight -= 5;
            containerWidth -= 5;

            if (containerHeight <= 0 || containerWidth <= 0)
                return;

            // The viewport at scale 1 gives the page's natural height and width, which are the
            // input to the fit calculation.
            var viewPort = await page.GetViewPort(1);
            var scale = CalculationsHelper.
                CalculateRatioFromContainerDimensions(containerHeight,containerWidth, viewPort.Heigth,viewPort.Width,Ishtar.Canvas.Base.Helpers.ScalingMode.Surrounding);

            // Zoom is a percentage applied on top of the fit: a fit of 1.5 at zoom 150 renders at
            // 1.5 × 0.01 × 150 = 2.25.
            await page.Render(_jsCanvas, scale * 0.01 * _zoomField);
        }
        /// <summary>
        /// Debounce: each call cancels the previous pending request, waits 100 ms, and loads only
        /// if no newer call has arrived. Calls at 0 ms and 40 ms give a single load at about 140
        /// ms.
        /// </summary>
        async Task TemporizedLoadPage()
        {
            await _loadPageSemaphore.WaitAsync();
            // Cancelling makes the older call's Task.Delay throw, so that call exits without
            // loading.
            await _loadPageCancellation.CancelAsync();
            _loadPageCancellation = new();
            var token = _loadPageCancellation.Token;
            // Released before the delay so that a newer call can replace this one while it waits.
            _loadPageSemaphore.Release(1);

            try
            {
                await Task.Delay(100, token);
            }
            catch 
            {
                // Any exception from the delay, including cancellation, ends this request without
                // loading.
                return;
            }

            // Taking the semaphore again keeps LoadPage runs from overlapping. A call that arrives
            // during a render waits at the first WaitAsync until this render is done.
            await _loadPageSemaphore.WaitAsync();
            try
            {
                await LoadPage();
            }
            finally
            {
                // Released in finally so that a failed render does not block every later request.
                _loadPageSemaphore.Release(1);
            }
        }
        async Task DownloadDocument()
        {
            // Before LoadData has run, there is nothing to download.
            if (_data == null)
                return;

            using Stream stream = new MemoryStream(_data);
            // The file is saved under DownloadName with the PDF MIME type. The using declaration
            // disposes the stream after DownloadStream completes.
            await _downloadService.DownloadStream(stream,DownloadName,"application/pdf");
        }

    }
}

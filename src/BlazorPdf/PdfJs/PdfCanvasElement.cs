/*
 * Lets a PDF page be drawn as an element on a ManagedCanvas. LoadPage loads the document if
 * needed, clamps the page number, disposes the previous page and marks the element dirty. Draw
 * first rasterizes the page into an offscreen canvas, but only when the page or scale changed
 * (_needToRenderCanvas). It then copies that bitmap onto the managed canvas at LeftCorner, which
 * clears NeedToRedraw. The subclasses add a background marker, or mouse handlers that drag the
 * element by moving LeftCorner.
 */
using Ishtar.Canvas.Base;
using Ishtar.Canvas.Base.Helpers;
using Ishtar.Canvas.Base.Models.CanvasElements;
using Ishtar.Canvas.Base.Models.CanvasElements.Utils;
using Microsoft.JSInterop;

namespace BlazorPdf.PdfJs;
public class PdfCanvasElement : ICanvasElement
{
    public string Id { get; } = Guid.NewGuid().ToString();
    /// <summary>
    /// The reference is get-only, but its X and Y are changed in place by centring, page loads and
    /// dragging.
    /// </summary>
    public Point LeftCorner { get; } = new Point(0, 0);

    private readonly PdfJsDocument _pdfJsDocument = null;

    private PdfjsPage? _currentPage = null;

    /// <summary>
    /// An offscreen canvas that holds the rasterized page. It is created on the first Draw and
    /// reused afterwards.
    /// </summary>
    private IJSObjectReference? RenderCanvas { get; set; } = null;


    /// <summary>
    /// Stays -1 until a page has been loaded.
    /// </summary>
    public int CurrentPageNumber { get; private set; } = -1;

    /// <summary>
    /// Set by a page load, a scale change or AutoScale, and cleared after Draw re-rasterizes.
    /// </summary>
    private bool _needToRenderCanvas = true;

    public double Scale 
    { 
        get
        {
            return _scale;
        }
        set
        {
            _scale = value;
            _needToRenderCanvas = true;
            AsBeenUpdated();
        }
    }
    private double _scale = 1;

    /// <summary>
    /// Nothing here sets this false, so every re-render centres the page again, replacing any drag
    /// offset.
    /// </summary>
    private bool _renderCentered = true;
    private bool _autoScale = false;
    public bool NeedToRedraw { get; internal set; }
    public double Width { get; internal set; }
    public double Height { get; internal set; }

    /// <summary>
    /// Returns 0 when there is no document.
    /// </summary>
    public int NbPages => _pdfJsDocument?.NbPages ?? 0;

    public PdfCanvasElement(string pdfUri, IJSRuntime js)
    {
        _pdfJsDocument = new PdfJsDocument(js, pdfUri);
    }

    public PdfCanvasElement(byte[] pdfData, IJSRuntime js)
    {
        _pdfJsDocument = new PdfJsDocument(js, pdfData);
    }

    public PdfCanvasElement(PdfJsDocument pdfJsDocument)
    {
        _pdfJsDocument = pdfJsDocument;
    }

    public async Task LoadPage(int numPage)
    {
        if (_pdfJsDocument == null) return;

        if (!_pdfJsDocument.IsLoaded)
        {
            await _pdfJsDocument.LoadDocument();
        }

        // For example, with 10 pages, 0 becomes 1 and 15 becomes 10.
        if (numPage < 1)
            numPage = 1;
        else if (numPage > _pdfJsDocument.NbPages)
            numPage = _pdfJsDocument.NbPages;

        // Releases the previous page's JS object before it is replaced.
        if (_currentPage != null)
            await _currentPage.DisposeAsync();

        _currentPage = await _pdfJsDocument.GetPage(numPage);

        LeftCorner.X = 0;
        LeftCorner.Y = 0;

        CurrentPageNumber = numPage;
        _needToRenderCanvas = true;
        AsBeenUpdated();
    }

    public void AsBeenUpdated()
    {
        NeedToRedraw = true;
    }

    /// <summary>
    /// Only sets flags, because the fit scale needs the canvas dimensions that Draw receives.
    /// </summary>
    public void AutoScale()
    {
        _autoScale = true;
        _needToRenderCanvas = true;
        _renderCentered = true;
        AsBeenUpdated();
    }

    public async Task Draw(ManagedCanvas canvas)
    {
        if (
            LeftCorner == null ||
            _currentPage == null || 
            canvas.Canvas == null ||
            canvas.DomHelper == null ||
            canvas.CanvasContext == null)
            return;

        // Writes _scale directly, bypassing the setter. The centre computed here uses the scale-1
        // size; it is overwritten below, because AutoScale also requested a re-render.
        if (_autoScale)
        {
            var page1ViewPort = await _currentPage.GetViewPort(1);
            _scale = CalculationsHelper.CalculateRatioFromContainerDimensions(canvas.CurrentInternalHeight, canvas.CurrentInternalWidth, page1ViewPort.Heigth, page1ViewPort.Width, ScalingMode.Fit);
            LeftCorner.X = (canvas.CurrentInternalWidth - page1ViewPort.Width) / 2;
            LeftCorner.Y = (canvas.CurrentInternalHeight - page1ViewPort.Heigth) / 2;
            _autoScale = false;
        }

        if (RenderCanvas == null)
        {
            RenderCanvas = await _pdfJsDocument!._domHelper.CreateElement("canvas");
        }

        if (_needToRenderCanvas)
        {
            // The scaled viewport gives the bitmap size. Width and Height are stored for the copy
            // and for IsInside.
            var viewPort = await _currentPage.GetViewPort(Scale);

            Width = viewPort.Width;
            Height = viewPort.Heigth;

            if (_renderCentered)
            {
                // For example, a canvas 1000 wide with a 600-wide page puts X at 200.
                LeftCorner.X = (canvas.CurrentInternalWidth - viewPort.Width) / 2;
                LeftCorner.Y = (canvas.CurrentInternalHeight - viewPort.Heigth) / 2;
            }

            await _currentPage.Render(RenderCanvas, Scale);
            _needToRenderCanvas = false;
        }

        // Copies the whole bitmap at 1:1 size, placed at LeftCorner.
        await canvas.CanvasContext.DrawImageAsync(RenderCanvas, 0, 0, Width, Height, LeftCorner.X, LeftCorner.Y, Width, Height);

        NeedToRedraw = false;
    }

    public bool IsInside(double x, double y, ManagedCanvas canvas)
    {
        if (LeftCorner == null) return false;

        // Edges count as inside. Before the first Draw, Width and Height are 0, so only the corner
        // point itself matches.
        if (x >= LeftCorner.X && x <= LeftCorner.X + Width &&
            y >= LeftCorner.Y && y <= LeftCorner.Y + Height)
        {
            return true;
        }
        return false;
    }

}

public class BackgroundPdfCanvasElement : PdfCanvasElement, IBackgroundCanvasElement
{
    public BackgroundPdfCanvasElement(PdfJsDocument pdfJsDocument) : base(pdfJsDocument)
    {
    }

    public BackgroundPdfCanvasElement(string pdfUri, IJSRuntime js) : base(pdfUri, js)
    {
    }
}

/// <summary>
/// Each handler returns true when it consumes the event. It returns false when alreadyCatched says
/// an earlier element took the event.
/// </summary>
public class DragablePdfCanvasElement : PdfCanvasElement, IMouseDownUpCanvasElement, IMouseOutCanvasElement, IMouseMoveCanvasElement, IClickableCanvasElement
{
    public delegate Task OnUpdateEvent(DragablePdfCanvasElement pdf);
    public OnUpdateEvent OnUpdate { get; set; }

    /// <summary>
    /// Set by a press inside the element, and cleared on mouse up or mouse out.
    /// </summary>
    public bool _focused = false; // focused when clicked, others will not catch the mouse event
    public bool TopLevelOnDrag = false;
    private Point _previousPosition = new Point();

    public DragablePdfCanvasElement(PdfJsDocument pdfJsDocument) : base(pdfJsDocument)
    {
    }

    public DragablePdfCanvasElement(string pdfUri, IJSRuntime js) : base(pdfUri, js)
    {
    }

    public DragablePdfCanvasElement(byte[] pdfData, IJSRuntime js) : base(pdfData, js)
    {
    }

    public async Task<bool> OnMouseClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
    {
        if (alreadyCatched) return false;

        if (IsInside(x,y,canvas))
        {
            return true;
        }
        return false;
    }

    public async Task<bool> OnMouseDblClick(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
    {
        if (alreadyCatched) return false;

        if (IsInside(x, y, canvas))
        {
            return true;
        }
        return false;
    }

    public async Task<bool> OnMouseDown(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
    {
        if (alreadyCatched) return false;

        if (IsInside(x, y, canvas))
        {
            // When TopLevelOnDrag is set, the element is re-registered with the canvas on press.
            // The press point becomes the drag origin.
            _focused = true;
            if (TopLevelOnDrag)
            {
                await canvas.AddOrUpdateCanvasElement(this, false, false);
                AsBeenUpdated();
            }
            _previousPosition.X = x;
            _previousPosition.Y = y;
            return true;
        }
        return false;
    }
    public async Task<bool> OnMouseMouse(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
    {
        if (alreadyCatched) return false;

        // Moves by the pointer delta. For example, from (100,50) to (110,45), X grows by 10 and Y
        // falls by 5. OnUpdate is awaited before the origin advances.
        if (_focused && LeftCorner != null)
        {
            LeftCorner.X -= _previousPosition.X - x;
            LeftCorner.Y -= _previousPosition.Y - y;
            AsBeenUpdated();
            if (OnUpdate != null)
                await OnUpdate.Invoke(this);
            _previousPosition.X = x;
            _previousPosition.Y = y;
            return true;
        }
        return false;
    }
    public async Task<bool> OnMouseOut(ManagedCanvas canvas, bool alreadyCatched)
    {
        // Ends any drag and always reports the event as consumed, even when alreadyCatched is
        // true.
        _focused = false;
        return true;
    }

    public async Task<bool> OnMouseUp(double x, double y, ManagedCanvas canvas, bool alreadyCatched)
    {
        // A release counts as consumed only when the press started a drag on this element.
        var wasFocused = _focused;
        _focused = false;
        return wasFocused;
    }
}

// Stand-in for the outside package Ishtar.Canvas.Base (not served by NuGet): a <canvas> that draws its elements
// and hands them its mouse events.
using Ishtar.Canvas.Base.JsInterop;
using Ishtar.Canvas.Base.Models.CanvasElements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Ishtar.Canvas.Base;

public class ManagedCanvas : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime _js { get; set; } = null!;

    [Parameter] public int Width { get; set; } = 300;
    [Parameter] public int Height { get; set; } = 150;
    [Parameter] public string? Style { get; set; }

    public IJSObjectReference? Canvas { get; private set; }
    public DomHelper? DomHelper { get; private set; }
    public CanvasContext2D? CanvasContext { get; private set; }
    public int CurrentInternalWidth => Width;
    public int CurrentInternalHeight => Height;

    private readonly List<ICanvasElement> _elements = new();
    private readonly PeriodicTimer _redrawTimer = new(TimeSpan.FromMilliseconds(40));
    private ElementReference _canvasElement;
    private IJSObjectReference? _jsContext;
    private bool _drawing;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "canvas");
        builder.AddAttribute(1, "width", Width);
        builder.AddAttribute(2, "height", Height);
        builder.AddAttribute(3, "style", Style);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e =>
            Dispatch<IClickableCanvasElement>((element, catched) => element.OnMouseClick(e.OffsetX, e.OffsetY, this, catched))));
        builder.AddAttribute(5, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, e =>
            Dispatch<IClickableCanvasElement>((element, catched) => element.OnMouseDblClick(e.OffsetX, e.OffsetY, this, catched))));
        builder.AddAttribute(6, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, e =>
            Dispatch<IMouseDownUpCanvasElement>((element, catched) => element.OnMouseDown(e.OffsetX, e.OffsetY, this, catched))));
        builder.AddAttribute(7, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, e =>
            Dispatch<IMouseMoveCanvasElement>((element, catched) => element.OnMouseMouse(e.OffsetX, e.OffsetY, this, catched))));
        builder.AddAttribute(8, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, e =>
            Dispatch<IMouseDownUpCanvasElement>((element, catched) => element.OnMouseUp(e.OffsetX, e.OffsetY, this, catched))));
        builder.AddAttribute(9, "onmouseout", EventCallback.Factory.Create<MouseEventArgs>(this, e =>
            Dispatch<IMouseOutCanvasElement>((element, catched) => element.OnMouseOut(this, catched))));
        builder.AddElementReferenceCapture(10, value => _canvasElement = value);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        DomHelper = new DomHelper(_js);
        Canvas = await DomHelper.GetIJSObjectReference(_canvasElement);
        _jsContext = await Canvas.InvokeAsync<IJSObjectReference>("getContext", "2d");
        CanvasContext = new CanvasContext2D(_jsContext);
        _ = RedrawWhenNeeded();
    }

    // Adds the element on top of the others; an element already there moves on top unless keepPosition is set.
    public async Task AddOrUpdateCanvasElement(ICanvasElement element, bool redraw = true, bool keepPosition = false)
    {
        if (!keepPosition || !_elements.Contains(element))
        {
            _elements.Remove(element);
            _elements.Add(element);
        }
        if (redraw) await Redraw();
    }

    private async Task RedrawWhenNeeded()
    {
        while (await _redrawTimer.WaitForNextTickAsync())
        {
            if (_elements.Any(e => e.NeedToRedraw)) await InvokeAsync(Redraw);
        }
    }

    // One drawing at a time: what changes meanwhile is drawn at the next tick.
    private async Task Redraw()
    {
        if (_jsContext == null || _drawing) return;
        _drawing = true;
        try
        {
            await _jsContext.InvokeVoidAsync("clearRect", 0, 0, CurrentInternalWidth, CurrentInternalHeight);
            foreach (var element in _elements.OrderBy(e => e is IBackgroundCanvasElement ? 0 : 1).ToList())
                await element.Draw(this);
        }
        finally
        {
            _drawing = false;
        }
    }

    // Topmost element first; alreadyCatched turns true once one has caught the event.
    private async Task Dispatch<T>(Func<T, bool, Task<bool>> handler) where T : ICanvasElement
    {
        var catched = false;
        foreach (var element in _elements.OfType<T>().Reverse().ToList())
            catched |= await handler(element, catched);
    }

    public void Dispose() => _redrawTimer.Dispose();
}

public class CanvasContext2D
{
    private readonly IJSObjectReference _context;

    public CanvasContext2D(IJSObjectReference context)
    {
        _context = context;
    }

    public async Task DrawImageAsync(IJSObjectReference image, double sx, double sy, double sw, double sh, double dx, double dy, double dw, double dh)
        => await _context.InvokeVoidAsync("drawImage", image, sx, sy, sw, sh, dx, dy, dw, dh);
}

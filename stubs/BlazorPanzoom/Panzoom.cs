// Stand-in for the outside package BlazorPanzoom (not served by NuGet): hands on to the npm package @panzoom/panzoom,
// which the build installs and serves as _content/Stubs/panzoom/panzoom.es.js.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace BlazorPanzoom;

public enum WheelMode
{
    None
}

public enum Overflow
{
    None
}

public class PanzoomOptions
{
    public double StartScale { get; set; } = 1;
    public double Step { get; set; } = 0.3;
    public double MaxScale { get; set; } = 4;
    public double MinScale { get; set; } = 0.125;
    public bool Canvas { get; set; }
    public bool Animate { get; set; }
    public bool NoBind { get; set; }
    public Overflow Overflow { get; set; }
}

public class Panzoom : ComponentBase
{
    [Inject] private IJSRuntime _js { get; set; } = null!;

    [Parameter] public PanzoomOptions PanzoomOptions { get; set; } = new();
    // WheelMode.None: the wheel does not zoom.
    [Parameter] public WheelMode WheelMode { get; set; }
    [Parameter] public RenderFragment<Panzoom>? ChildContent { get; set; }

    // The element that pans and zooms; the panzoom is made on it at the first call.
    public ElementReference ElementReference { get; set; }

    private Task<IJSObjectReference>? _panzoom;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, ChildContent, this);
    }

    private Task<IJSObjectReference> GetPanzoom() => _panzoom ??= CreatePanzoom();

    private async Task<IJSObjectReference> CreatePanzoom()
    {
        await using var module = await _js.InvokeAsync<IJSObjectReference>("import", "./_content/Stubs/panzoom/panzoom.es.js");
        var options = PanzoomOptions;
        return await module.InvokeAsync<IJSObjectReference>("default", ElementReference, new
        {
            startScale = options.StartScale,
            step = options.Step,
            maxScale = options.MaxScale,
            minScale = options.MinScale,
            canvas = options.Canvas,
            animate = options.Animate,
            noBind = options.NoBind,
            overflow = options.Overflow.ToString().ToLowerInvariant(),
        });
    }

    public async Task ResetAsync() => await (await GetPanzoom()).InvokeVoidAsync("reset");

    public async Task ZoomInAsync() => await (await GetPanzoom()).InvokeVoidAsync("zoomIn");

    public async Task ZoomOutAsync() => await (await GetPanzoom()).InvokeVoidAsync("zoomOut");

    public async Task<double> GetScaleAsync() => await (await GetPanzoom()).InvokeAsync<double>("getScale");
}

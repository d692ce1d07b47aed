// Stand-in for the outside package Ishtar.Canvas.Base (not served by NuGet): DOM access through IJSRuntime.
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Ishtar.Canvas.Base.JsInterop;

public class DomHelper
{
    private readonly IJSRuntime _js;

    public DomHelper(IJSRuntime js)
    {
        _js = js;
    }

    // Object(element) returns the element itself, so the browser hands back a reference to it.
    public async Task<IJSObjectReference> GetIJSObjectReference(ElementReference element)
        => await _js.InvokeAsync<IJSObjectReference>("Object", element);

    public async Task<T> GetProperty<T>(IJSObjectReference reference, string name)
        => await _js.InvokeAsync<T>("Reflect.get", reference, name);

    public async Task<IJSObjectReference> CreateElement(string tag)
        => await _js.InvokeAsync<IJSObjectReference>("document.createElement", tag);
}

// Stand-in for the outside package Ishtar.Modals.Base (not served by NuGet): placed once in the app, it shows the
// open modals over the page and closes one on a click outside it when its CloseOnClickOutside is set.
using Ishtar.Modals.Abstractions.Interfaces;
using Ishtar.Modals.Abstractions.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Ishtar.Modals.Base;

public class ModalContainer : ComponentBase, IDisposable
{
    [Inject] private IModalService _modalService { get; set; } = null!;

    private ModalService Service => (ModalService)_modalService;

    protected override void OnInitialized() => Service.Changed += OnChanged;

    private void OnChanged() => InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<ModalService>>(0);
        builder.AddComponentParameter(1, "Value", Service);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            foreach (var modal in Service.Modals)
            {
                content.OpenElement(4, "div");
                content.SetKey(modal);
                content.AddAttribute(5, "class", "modal-backdrop");
                content.AddAttribute(6, "style", "position:fixed;inset:0;z-index:1000;background:rgba(0,0,0,0.5);display:flex;align-items:center;justify-content:center;");
                content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    if (modal.Context is InfoModalData { CloseOnClickOutside: true }) Service.Close(modal);
                }));
                content.OpenComponent(8, modal.Type);
                content.AddComponentParameter(9, "Context", modal.Context);
                content.AddComponentReferenceCapture(10, instance =>
                {
                    modal.Instance = (IComponent)instance;
                    modal.Shown.TrySetResult(modal.Instance);
                });
                content.CloseComponent();
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    public void Dispose() => Service.Changed -= OnChanged;
}

// Stand-in for the outside package Ishtar.Modals.Base (not served by NuGet): a dialog with header, body and footer.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Ishtar.Modals.Base;

public class ModalLayout : ComponentBase
{
    [Parameter] public RenderFragment? Header { get; set; }
    [Parameter] public RenderFragment? Body { get; set; }
    [Parameter] public RenderFragment? Footer { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-layout");
        builder.AddAttribute(2, "style", "background:#fff;width:80vw;height:80vh;display:flex;flex-direction:column;gap:8px;padding:12px;border-radius:6px;");
        // A click in the dialog is not a click outside it.
        builder.AddEventStopPropagationAttribute(3, "onclick", true);
        builder.OpenElement(4, "h3");
        builder.AddAttribute(5, "class", "modal-header");
        builder.AddContent(6, Header);
        builder.CloseElement();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "modal-body");
        builder.AddAttribute(9, "style", "flex:1;min-height:0;");
        builder.AddContent(10, Body);
        builder.CloseElement();
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "modal-footer");
        builder.AddContent(13, Footer);
        builder.CloseElement();
        builder.CloseElement();
    }
}

// Stand-in for the outside package Ishtar.Modals.Base (not served by NuGet): a modal component, shown by a ModalContainer.
using Microsoft.AspNetCore.Components;

namespace Ishtar.Modals.Base;

public abstract class BaseModal<TContext> : ComponentBase
{
    [CascadingParameter] private ModalService? _modalService { get; set; }

    [Parameter] public TContext? Context { get; set; }

    public void Hide() => _modalService?.Close(this);
}

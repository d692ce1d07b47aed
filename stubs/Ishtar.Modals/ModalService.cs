// Stand-in for the outside package Ishtar.Modals.Base (not served by NuGet): the open modals, shown by a ModalContainer.
using Ishtar.Modals.Abstractions.Interfaces;
using Microsoft.AspNetCore.Components;

namespace Ishtar.Modals.Base;

public class ModalService : IModalService
{
    internal record OpenModal(Type Type, object? Context)
    {
        public TaskCompletionSource<IComponent?> Shown { get; } = new();
        public IComponent? Instance { get; set; }
    }

    internal List<OpenModal> Modals { get; } = new();
    internal event Action? Changed;

    public async Task<TModal?> ShowModal<TModal, TContext>(TContext context) where TModal : IComponent
    {
        var modal = new OpenModal(typeof(TModal), context);
        Modals.Add(modal);
        Changed?.Invoke();
        return (TModal?)await modal.Shown.Task;
    }

    internal void Close(OpenModal modal)
    {
        Modals.Remove(modal);
        modal.Shown.TrySetResult(null);
        Changed?.Invoke();
    }

    internal void Close(IComponent instance)
    {
        var modal = Modals.FirstOrDefault(m => m.Instance == instance);
        if (modal != null) Close(modal);
    }
}

// Stand-in for the outside package Ishtar.Modals.Abstractions (not served by NuGet).
using BlazorModals.Models;
using Microsoft.AspNetCore.Components;

namespace Ishtar.Modals.Abstractions.Interfaces
{
    public interface IModalService
    {
        // Shows the modal component TModal with that Context and returns the rendered instance.
        Task<TModal?> ShowModal<TModal, TContext>(TContext context) where TModal : IComponent;
    }
}

namespace Ishtar.Modals.Abstractions.Models
{
    public class InfoModalData : BasicModalData
    {
        public string? ValidationButton { get; set; }
        public bool CloseOnClickOutside { get; set; }
    }
}

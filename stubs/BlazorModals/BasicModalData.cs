// Stand-in for the outside package BlazorModals (not served by NuGet): the data every modal gets.
namespace BlazorModals.Models;

public class BasicModalData
{
    public string? Title { get; set; }
}

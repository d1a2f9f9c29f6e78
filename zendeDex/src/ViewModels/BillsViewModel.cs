using zendeDex.Models;

namespace zendeDex.ViewModels;

/// <summary>
/// ViewModel for BillsPage (placeholder).
/// </summary>
public class BillsViewModel : ViewModelBase
{
    /// <summary>
    /// Keeps the company the page was opened for; it cannot change afterwards.
    /// </summary>
    public BillsViewModel(Company company)
    {
        Company = company;
    }

    public Company Company { get; }
}

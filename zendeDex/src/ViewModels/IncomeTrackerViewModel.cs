using zendeDex.Models;

namespace zendeDex.ViewModels;

/// <summary>
/// View-model for the Income Tracker page.
/// </summary>
public class IncomeTrackerViewModel : ViewModelBase
{
	public IncomeTrackerViewModel(Company company)
	{
		// Fixed at construction; this page session never switches to another company.
		Company = company;
	}

	/// <summary>
	/// Company bound to this Income Tracker page session.
	/// </summary>
	public Company Company { get; }
}

using zendeDex.Models;

namespace zendeDex.ViewModels;

/// <summary>
/// View-model for the Expense Tracker page.
/// </summary>
public class ExpenseTrackerViewModel : ViewModelBase
{
	public ExpenseTrackerViewModel(Company company)
	{
		// Fixed at construction; this page session never switches to another company.
		Company = company;
	}

	/// <summary>
	/// Company bound to this Expense Tracker page session.
	/// </summary>
	public Company Company { get; }
}

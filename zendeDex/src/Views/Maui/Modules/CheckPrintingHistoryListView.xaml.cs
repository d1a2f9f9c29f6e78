/*
 * Turns taps on check-history and pay-stub-history rows into selections on the
 * CheckPrintingViewModel by reading each tapped row's binding context.
 */
using zendeDex.Models.Payroll;

namespace zendeDex.Views.Maui.Modules;

public partial class CheckPrintingHistoryListView : ContentView
{
	public CheckPrintingHistoryListView()
	{
		InitializeComponent();
	}

	private void OnCheckHistoryRowTapped(object? sender, TappedEventArgs e)
	{
		// Taps on elements without a matching row context are ignored.
		if (sender is not BindableObject { BindingContext: CheckHistoryDisplayRow row })
			return;

		// The selection is dropped if the view's context isn't a CheckPrintingViewModel.
		if (BindingContext is zendeDex.ViewModels.Payroll.CheckPrintingViewModel vm)
			vm.SelectedHistoryRow = row;
	}

	private void OnStubHistoryRowTapped(object? sender, TappedEventArgs e)
	{
		if (sender is not BindableObject { BindingContext: PrintedPayStubHistory row })
			return;

		if (BindingContext is zendeDex.ViewModels.Payroll.CheckPrintingViewModel vm)
			vm.SelectedStubHistory = row;
	}
}

/*
 * Builds the XAML layout and passes the vendor field's completion on to the bound bill view
 * model's command.
 */
using System;
using zendeDex.ViewModels.Bills;
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

public partial class AddBillModuleView : MacSafeContentView
{
	public AddBillModuleView()
	{
		InitializeComponent();
	}

	private void OnVendorCompleted(object? sender, EventArgs e)
	{
		// If the binding context is null or another type, the event is ignored.
		if (BindingContext is AddBillViewModel viewModel)
		{
			viewModel.VendorSelectionChangedCommand.Execute(null);
		}
	}
}

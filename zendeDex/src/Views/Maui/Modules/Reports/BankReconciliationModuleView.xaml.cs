/*
 * Builds the bank reconciliation view and attaches an overlay behavior fed by its view model's
 * detail overlay.
 */
using Microsoft.Maui.Graphics;
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Banking;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class BankReconciliationModuleView : MacSafeContentView
{
	public BankReconciliationModuleView()
	{
		// Runs first so the XAML-named DetailHost exists before it is used.
		InitializeComponent();
		// Selector yields null for other contexts or when HasDetailOverlay is false.
		_ = new ReportDetailOverlayBehavior(
			DetailHost,
			this,
			(context) => context is BankReconciliationViewModel viewModel && viewModel.HasDetailOverlay
				? viewModel.DetailOverlayViewModel
				: null);
	}
}

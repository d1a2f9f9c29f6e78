/*
 * Builds the view from its XAML markup and stretches it to fill its container.
 */
using zendeDex.Ui;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

public partial class PayBillModuleView : MacSafeContentView
{
	public PayBillModuleView()
	{
		InitializeComponent();
		// Fill on both axes lets the parent layout give it all available space.
		HorizontalOptions = LayoutOptions.Fill;
		VerticalOptions = LayoutOptions.Fill;
	}
}

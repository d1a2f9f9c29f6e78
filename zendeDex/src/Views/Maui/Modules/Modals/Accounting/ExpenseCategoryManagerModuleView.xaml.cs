/*
 * Code-behind for a content view whose constructor only loads the layout defined in its XAML.
 */
namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

public partial class ExpenseCategoryManagerModuleView : global::zendeDex.Ui.MacSafeContentView
{
	public ExpenseCategoryManagerModuleView()
	{
		InitializeComponent();
	}
}

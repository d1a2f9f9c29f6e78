/*
 * Code-behind for a XAML view; the constructor loads the view's markup.
 */
namespace zendeDex.Views.Maui.Modules;

public partial class ComplianceReportModuleView : zendeDex.Ui.MacSafeContentView
{
	public ComplianceReportModuleView()
	{
		// Builds the XAML-declared elements; they're unavailable until this runs.
		InitializeComponent();
	}
}

/*
 * Code-behind for a XAML view whose constructor only builds its markup-defined layout.
 */
using zendeDex.Resources.Strings;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules;

public partial class PayrollScheduleModuleView : MacSafeContentView
{
	public PayrollScheduleModuleView()
	{
		InitializeComponent();
	}
}

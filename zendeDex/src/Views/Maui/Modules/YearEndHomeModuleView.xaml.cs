/*
 * Code-behind whose constructor only builds the view from its XAML markup.
 */
using zendeDex.Resources.Strings;
using Microsoft.Maui.Layouts;

namespace zendeDex.Views.Maui.Modules;

public partial class YearEndHomeModuleView : zendeDex.Ui.MacSafeContentView
{
	public YearEndHomeModuleView()
	{
		InitializeComponent();
	}
}

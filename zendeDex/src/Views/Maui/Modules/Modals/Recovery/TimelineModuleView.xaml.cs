/*
 * Code-behind whose constructor only builds the view's XAML-defined content.
 */
using zendeDex.Models.Timeline;
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using zendeDex.Views.Maui.Modules.Modals.Other;

namespace zendeDex.Views.Maui.Modules.Modals.Recovery;

public partial class TimelineModuleView : MacSafeContentView
{
	public TimelineModuleView()
	{
		// Loads the XAML; named elements stay null until this runs.
		InitializeComponent();
	}
}

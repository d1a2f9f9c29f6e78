/*
 * Code-behind for a content view whose XAML markup is parsed at runtime, not compiled.
 */
using zendeDex.Ui;
using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui.Modules.Modals.Other;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class TimelineEventDetailModuleView : MacSafeContentView
{
    /// <summary>
    /// Builds the controls declared in the markup; without this call the view stays empty.
    /// </summary>
    public TimelineEventDetailModuleView() => InitializeComponent();
}

/*
 * Code-behind for a view whose only logic is loading its XAML-declared layout on construction.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.YearEnd;

public partial class IRISPreviewModuleView : MacSafeContentView
{
    public IRISPreviewModuleView()
    {
        InitializeComponent();
    }
}

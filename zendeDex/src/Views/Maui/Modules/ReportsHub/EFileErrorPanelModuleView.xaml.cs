using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

/// <summary>
/// The error panel of a rejected submission in the reports hub; layout and bindings come from the XAML.
/// </summary>
public partial class EFileErrorPanelModuleView : MacSafeContentView
{
    public EFileErrorPanelModuleView()
    {
        InitializeComponent();
    }
}

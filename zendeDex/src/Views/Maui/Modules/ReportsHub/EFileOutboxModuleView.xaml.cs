using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

/// <summary>
/// The transmission outbox panel of the reports hub; layout and bindings come from the XAML.
/// </summary>
public partial class EFileOutboxModuleView : MacSafeContentView
{
    public EFileOutboxModuleView()
    {
        InitializeComponent();
    }
}

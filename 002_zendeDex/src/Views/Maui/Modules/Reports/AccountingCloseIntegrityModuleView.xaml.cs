using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui.Modules.Reports;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class AccountingCloseIntegrityModuleView : Ui.MacSafeContentView
{
    /// <summary>
    /// Loads the XAML at runtime because compilation is skipped for this view.
    /// </summary>
    public AccountingCloseIntegrityModuleView()
    {
        InitializeComponent();
    }
}

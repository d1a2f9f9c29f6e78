/*
 * Hosts the accounting close integrity report; its XAML is parsed at runtime, and the second
 * constructor binds a supplied view model.
 */
using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui.Modules.Reports;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class AccountingCloseIntegrityModuleView : Ui.MacSafeContentView
{
    public AccountingCloseIntegrityModuleView()
    {
        InitializeComponent();
    }

    public AccountingCloseIntegrityModuleView(ViewModels.Reports.AccountingCloseIntegrityViewModel viewModel)
        : this()
    {
        // Runs after InitializeComponent through this(), so the XAML bindings resolve against the
        // view model.
        BindingContext = viewModel;
    }
}

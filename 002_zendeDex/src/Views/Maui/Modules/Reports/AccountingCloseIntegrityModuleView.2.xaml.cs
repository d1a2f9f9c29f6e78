namespace zendeDex.Views.Maui.Modules.Reports;

using zendeDex.Models;
using zendeDex.Resources.Strings;
using zendeDex.Services.Reports;
using zendeDex.Ui;
using zendeDex.ViewModels.Modules.Reports;
using Microsoft.Maui.Controls;

public partial class AccountingCloseIntegrityModuleView : MacSafeContentView
{
    public AccountingCloseIntegrityModuleView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the XAML loads before the binding context is
    /// assigned.
    /// </summary>
    public AccountingCloseIntegrityModuleView(AccountingCloseIntegrityModuleViewModel viewModel)
        : this()
    {
        // Row Unlock buttons find UnlockLockCommand through PageRoot's BindingContext, so this
        // view model must be set here.
        BindingContext = viewModel;
    }
}

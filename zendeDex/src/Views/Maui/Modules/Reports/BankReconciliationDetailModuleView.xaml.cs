/*
 * Code-behind for a MAUI view whose layout comes entirely from its XAML markup.
 */
using zendeDex.Ui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class BankReconciliationDetailModuleView : MacSafeContentView
{
    public BankReconciliationDetailModuleView()
    {
        // Generated from the XAML; without this call the declared controls are never created.
        InitializeComponent();
    }
}

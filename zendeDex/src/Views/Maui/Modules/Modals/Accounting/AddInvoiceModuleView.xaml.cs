/*
 * Code-behind whose only work is loading its XAML-declared layout when constructed.
 */
using zendeDex.Ui;
using zendeDex.ViewModels.AR;
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

public partial class AddInvoiceModuleView : MacSafeContentView
{
    public AddInvoiceModuleView()
    {
        // Builds the controls declared in the paired XAML file.
        InitializeComponent();
    }
}

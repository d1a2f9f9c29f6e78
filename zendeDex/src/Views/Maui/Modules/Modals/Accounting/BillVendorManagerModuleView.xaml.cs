/*
 * Code-behind whose constructor only builds the view's layout from its paired XAML markup.
 */
using zendeDex.Models.Bills;
using zendeDex.Resources.Strings;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

public partial class BillVendorManagerModuleView : MacSafeContentView
{
    public BillVendorManagerModuleView()
    {
        // Named XAML elements stay null until this call creates them.
        InitializeComponent();
    }
}

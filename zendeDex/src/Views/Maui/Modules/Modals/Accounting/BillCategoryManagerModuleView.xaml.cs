/*
 * Code-behind whose only logic builds the XAML-declared layout when the view is constructed.
 */
using zendeDex.Models.Bills;
using zendeDex.Resources.Strings;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

public partial class BillCategoryManagerModuleView : MacSafeContentView
{
    public BillCategoryManagerModuleView()
    {
        // Loads the XAML markup; elements named in XAML stay unset until this runs.
        InitializeComponent();
    }
}

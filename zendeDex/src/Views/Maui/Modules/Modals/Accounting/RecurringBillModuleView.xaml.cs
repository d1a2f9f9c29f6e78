/*
 * Defines a MAUI view whose constructor only builds the layout declared in its paired XAML.
 */
namespace zendeDex.Views.Maui.Modules.Modals.Accounting;

public partial class RecurringBillModuleView : zendeDex.Ui.MacSafeContentView
{
    public RecurringBillModuleView()
    {
        // Creates the XAML-declared elements; named controls are null until this runs.
        InitializeComponent();
    }
}

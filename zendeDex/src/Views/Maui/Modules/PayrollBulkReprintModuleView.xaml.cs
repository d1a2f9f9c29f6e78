/*
 * Partial view class whose constructor builds the controls declared in its paired XAML markup.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules;

public partial class PayrollBulkReprintModuleView : MacSafeContentView
{
    public PayrollBulkReprintModuleView()
    {
        InitializeComponent();
    }
}

/*
 * Partial content view whose constructor only builds its XAML-declared layout and adds no logic of
 * its own.
 */
using zendeDex.Ui;
using zendeDex.Resources.Strings;
using zendeDex.ViewModels.Forms1099;

namespace zendeDex.Views.Maui.Modules.Modals.YearEnd;

public partial class Forms1099DashboardModuleView : MacSafeContentView
{
    public Forms1099DashboardModuleView()
    {
        InitializeComponent();
    }
}

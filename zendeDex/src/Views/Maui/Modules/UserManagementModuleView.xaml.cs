/*
 * Code-behind that only builds the view's XAML-declared layout when constructed.
 */
namespace zendeDex.Views.Maui.Modules;

public partial class UserManagementModuleView : zendeDex.Ui.MacSafeContentView
{
    public UserManagementModuleView()
    {
        InitializeComponent();
    }
}

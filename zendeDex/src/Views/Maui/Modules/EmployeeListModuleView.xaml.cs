namespace zendeDex.Views.Maui.Modules;

/// <summary>The employee roster module; its view model is an EmployeeListViewModel.</summary>
public partial class EmployeeListModuleView : zendeDex.Ui.MacSafeContentView
{
    public EmployeeListModuleView()
    {
        InitializeComponent();
    }
}

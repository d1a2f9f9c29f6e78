/*
 * Code-behind for a view whose XAML is compiled at build time and loaded in its constructor.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Payroll;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ExportCalendarModuleView : MacSafeContentView
{
    public ExportCalendarModuleView()
    {
        // Builds the controls declared in the XAML; without this call the view shows nothing.
        this.InitializeComponent();
    }
}

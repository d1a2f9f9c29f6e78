/*
 * Code-behind view whose constructor only loads its XAML-declared layout.
 */
namespace zendeDex.Views.Maui.Modules.Modals.Payroll
{
    public partial class WorkersCompSetupModuleView : zendeDex.Ui.MacSafeContentView
    {
        public WorkersCompSetupModuleView()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for a XAML view; its constructor only loads the markup-defined layout.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Reports;

public partial class FormCalibrationModuleView : MacSafeContentView
{
    public FormCalibrationModuleView()
    {
        // Builds the XAML layout; named elements exist only after this call.
        InitializeComponent();
    }
}

/*
 * Report module view whose code only builds its XAML-declared layout.
 */
using zendeDex.Services.Reports;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class APAgingDetailModuleView : zendeDex.Ui.MacSafeContentView
{
    public APAgingDetailModuleView()
    {
        // Without this call, the controls declared in XAML are never created.
        InitializeComponent();
    }
}

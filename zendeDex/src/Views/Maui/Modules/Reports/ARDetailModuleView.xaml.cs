/*
 * Code-behind view whose constructor builds its layout from XAML markup.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Reports;

public partial class ARDetailModuleView : MacSafeContentView
{
    public ARDetailModuleView()
    {
        // Loads the XAML-declared elements; without this call the view stays empty.
        InitializeComponent();
    }
}

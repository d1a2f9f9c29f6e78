/*
 * Module view with no code-behind logic; its layout comes from compiled XAML.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class EFileAnalyticsModuleView : MacSafeContentView
{
    public EFileAnalyticsModuleView()
    {
        // Builds the XAML-defined elements, which stay unset until this call runs.
        InitializeComponent();
    }
}

/*
 * Code-behind view whose constructor only loads its XAML-defined layout.
 */
namespace zendeDex.Views.Maui.Modules.ReportsHub;

using zendeDex.Ui;

public partial class EFileGenerationModuleView : MacSafeContentView
{
    public EFileGenerationModuleView()
    {
        InitializeComponent();
    }
}

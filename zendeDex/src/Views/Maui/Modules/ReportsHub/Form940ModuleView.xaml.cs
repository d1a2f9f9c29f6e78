/*
 * Builds a content view whose constructor only loads its XAML-defined layout.
 */
using zendeDex.Resources.Strings;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

public partial class Form940ModuleView : MacSafeContentView
{
    public Form940ModuleView()
    {
        InitializeComponent();
    }
}

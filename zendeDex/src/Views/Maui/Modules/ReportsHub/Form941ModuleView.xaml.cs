/*
 * Content view whose layout and controls come entirely from its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

public partial class Form941ModuleView : zendeDex.Ui.MacSafeContentView
{
    public Form941ModuleView()
    {
        // Builds the XAML-declared elements; without this call the view stays empty.
        InitializeComponent();
    }
}

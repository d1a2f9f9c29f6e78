/*
 * Code-behind for a compiled-XAML report view whose layout comes entirely from its markup.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Reports;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ExecutiveDetailModuleView : MacSafeContentView
{
    public ExecutiveDetailModuleView()
    {
        // Builds the markup's elements; fields for named elements stay null until this runs.
        InitializeComponent();
    }
}

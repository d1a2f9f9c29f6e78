/*
 * Code-behind for a content view whose XAML is parsed at runtime, not compiled.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class ComplianceWidgetView : MacSafeContentView
{
    public ComplianceWidgetView()
    {
        // Builds the controls declared in the paired XAML.
        InitializeComponent();
    }
}

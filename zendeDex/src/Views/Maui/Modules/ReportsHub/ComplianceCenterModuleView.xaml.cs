/*
 * Code-behind that adds no logic beyond loading its XAML-declared layout.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.ReportsHub;

public partial class ComplianceCenterModuleView : MacSafeContentView
{
    public ComplianceCenterModuleView()
    {
        // Builds the XAML-defined element tree; named elements stay null until this runs.
        InitializeComponent();
    }
}

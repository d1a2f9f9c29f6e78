/*
 * Code-behind for a view whose only logic is loading its XAML layout.
 */
namespace zendeDex.Views.Maui.Modules.Reports;

using zendeDex.Ui;

public partial class AuditTrailDetailModuleView : MacSafeContentView
{
    /// <summary>
    /// InitializeComponent builds the controls declared in the paired XAML file.
    /// </summary>
    public AuditTrailDetailModuleView() => this.InitializeComponent();
}

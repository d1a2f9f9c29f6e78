/*
 * Builds the audit trail view and attaches a detail overlay behavior that supplies the view
 * model's detail overlay only while HasDetailOverlay is true.
 */
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using zendeDex.ViewModels.Audit;

namespace zendeDex.Views.Maui.Modules.Reports
{
    public partial class AuditTrailModuleView : MacSafeContentView
    {
        public AuditTrailModuleView()
        {
            InitializeComponent();
            // Runs after InitializeComponent so DetailHost exists; the selector returns null for
            // any other binding context or when no overlay is flagged.
            new ReportDetailOverlayBehavior(DetailHost, this, ctx => (ctx as AuditTrailViewModel)?.HasDetailOverlay == true ? ((AuditTrailViewModel)ctx).DetailOverlayViewModel : null);
        }
    }
}

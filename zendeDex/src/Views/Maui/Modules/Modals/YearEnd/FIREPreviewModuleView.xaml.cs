/*
 * Code-behind for a content view whose constructor only loads its markup-defined layout.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.YearEnd {
    public partial class FIREPreviewModuleView : MacSafeContentView {
        public FIREPreviewModuleView() => InitializeComponent();
    }
}

/*
 * Code-behind for a MAUI view whose constructor only loads its XAML-defined layout.
 */
namespace zendeDex.Views.Maui.Modules.Reports {
    public partial class PricingDetailModuleView : zendeDex.Ui.MacSafeContentView
    {
        public PricingDetailModuleView()
        {
            InitializeComponent();
        }
    }
}

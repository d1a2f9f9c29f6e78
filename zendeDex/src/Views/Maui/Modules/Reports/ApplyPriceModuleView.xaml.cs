namespace zendeDex.Views.Maui.Modules.Reports {
    public partial class ApplyPriceModuleView : zendeDex.Ui.MacSafeContentView
    {
        /// <summary>
        /// View only; bindings resolve against the ApplyPriceViewModel the overlay factory sets.
        /// </summary>
        public ApplyPriceModuleView()
        {
            InitializeComponent();
        }
    }
}

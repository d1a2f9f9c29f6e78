/*
 * Code-behind for a compiled-XAML view that adds no logic of its own beyond loading its markup.
 */
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Reports
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfitAndLossDetailModuleView : MacSafeContentView
    {
        public ProfitAndLossDetailModuleView()
        {
            // Builds the layout from the XAML, so named elements are unset until this call runs.
            InitializeComponent();
        }
    }
}

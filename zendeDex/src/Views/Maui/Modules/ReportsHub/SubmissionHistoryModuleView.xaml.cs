/*
 * Builds a content view, derived from MacSafeContentView, whose layout comes from XAML compiled at
 * build time.
 */
using zendeDex.Resources.Strings;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.ReportsHub
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmissionHistoryModuleView : MacSafeContentView
    {
        public SubmissionHistoryModuleView()
        {
            // Loads the XAML-defined elements; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}

/*
 * View whose constructor only builds the controls declared in its paired XAML markup.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.YearEnd
{
    public partial class RunYearEndModuleView : MacSafeContentView
    {
        public RunYearEndModuleView()
        {
            InitializeComponent();
        }
    }
}

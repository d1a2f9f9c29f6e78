/*
 * Code-behind for a view whose content is defined entirely in its XAML.
 */
using zendeDex.Ui;
using Microsoft.Maui.Graphics;

namespace zendeDex.Views.Maui.Modules.Modals.YearEnd;

public partial class YearEndHistoryModuleView : MacSafeContentView
{
    public YearEndHistoryModuleView()
    {
        // Builds the XAML-declared layout; named child elements exist only after this.
        InitializeComponent();
    }
}

/*
 * Code-behind for a XAML view whose constructor builds its markup.
 */
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Reports;

public partial class XmlPreviewModuleView : MacSafeContentView
{
    public XmlPreviewModuleView()
    {
        // Creates the controls declared in the paired XAML file.
        InitializeComponent();
    }
}

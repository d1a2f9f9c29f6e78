/*
 * Code-behind for a XAML-defined view that only loads its markup.
 */
namespace zendeDex.Views.Maui.Modules.Modals.Other;

public partial class JsonTextPreviewModuleView : zendeDex.Ui.MacSafeContentView
{
    public JsonTextPreviewModuleView()
    {
        // Builds the controls declared in the paired XAML file.
        InitializeComponent();
    }
}

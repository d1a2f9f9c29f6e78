/*
 * Code-behind for a MAUI view whose XAML layout is compiled at build time and loaded by the
 * constructor.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using zendeDex.ViewModels.Versioning;

namespace zendeDex.Views.Maui.Modules.Modals.Recovery;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SnapshotDiffModuleView : zendeDex.Ui.MacSafeContentView
{
    public SnapshotDiffModuleView()
    {
        // Builds the controls declared in the paired XAML; without this call the view shows
        // nothing.
        InitializeComponent();
    }
}

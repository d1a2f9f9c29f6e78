using Microsoft.Maui.Controls;
using zendeDex.Models.Versioning;
using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules.Modals.Recovery;

public partial class SnapshotBrowserModuleView : MacSafeContentView
{
    /// <summary>
    /// Bindings resolve against a BindingContext assigned by the host, never set here.
    /// </summary>
    public SnapshotBrowserModuleView()
    {
        InitializeComponent();
    }
}

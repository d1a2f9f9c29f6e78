using zendeDex.Ui;

namespace zendeDex.Views.Maui.Modules;

/// <summary>
/// E-file credential setup (company menu "EFileSetup"); layout and bindings come from the XAML.
/// </summary>
public partial class CredentialManagerModuleView : MacSafeContentView
{
    public CredentialManagerModuleView()
    {
        InitializeComponent();
    }
}

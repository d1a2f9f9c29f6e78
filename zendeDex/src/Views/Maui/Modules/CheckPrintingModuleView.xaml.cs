using zendeDex.Models.Printing;

namespace zendeDex.Views.Maui.Modules;

public partial class CheckPrintingModuleView : ContentView
{
    public CheckPrintingModuleView()
    {
        InitializeComponent();
    }

    /// <summary>Shows the signature pad over the module and completes with what was drawn, deleted or cancelled.</summary>
    public Task<SignatureCaptureResult> CaptureSignatureAsync(byte[]? existingSignaturePngBytes) =>
        SignatureOverlay.ShowAsync(existingSignaturePngBytes);
}

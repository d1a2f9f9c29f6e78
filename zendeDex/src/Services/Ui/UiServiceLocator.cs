using zendeDex.Services.Ui;

namespace zendeDex.Services.Ui;

/// <summary>
/// Default UI service instances — process-scoped so every window/module resolves the same implementations.
/// </summary>
public static class UiServiceLocator
{
    /// <summary>
    /// Setters allow a different implementation to be swapped in process-wide.
    /// </summary>
    public static IDialogService Dialog { get; set; } = new MauiDialogService();

    public static IFilePickerService FilePicker { get; set; } = new MauiFilePickerService();

    public static ISecurityScopedFolderService SecurityScopedFolders { get; set; } = new SecurityScopedFolderService();

    public static IPrintService Print { get; set; } = new MauiPrintService();

    public static IAppLifecycleService Lifecycle { get; set; } = new MauiAppLifecycleService();
}

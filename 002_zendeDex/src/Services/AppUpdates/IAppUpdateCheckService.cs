namespace zendeDex.Services.AppUpdates;

/// <summary>
/// How the app was installed, which decides the update path.
/// </summary>
public enum AppDistributionKind
{
    Unpackaged,
    MicrosoftStore,
    SideloadMsix,
    MacAppStore
}

public interface IAppUpdateCheckService
{
    /// <summary>
    /// Manifest URL applies to sideloaded installs; window handle parents any update UI.
    /// </summary>
    Task<AppUpdateCheckResult> CheckForUpdatesAsync(
        string sideloadManifestUrl,
        nint ownerWindowHandle,
        TimeSpan timeout,
        CancellationToken cancellationToken = default);
}

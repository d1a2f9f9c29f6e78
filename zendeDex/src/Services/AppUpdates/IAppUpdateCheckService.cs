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
    /// Manifest URL applies to sideloaded installs; the product id names the store listing, if any.
    /// </summary>
    Task<AppUpdateCheckResult> CheckForUpdatesAsync(
        string sideloadManifestUrl,
        string? sideloadProductId,
        TimeSpan timeout,
        CancellationToken cancellationToken = default);
}

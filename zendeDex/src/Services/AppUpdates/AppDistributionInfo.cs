/*
 * Reports how the app was installed and its version. A macOS sandbox check, read from the user
 * profile path, picks Mac App Store or unpackaged.
 */
using System.Reflection;

namespace zendeDex.Services.AppUpdates;

public static class AppDistributionInfo
{
    public static AppDistributionKind ResolveKind()
    {
        if (!MacSandboxInfo.IsAppSandboxed)
            return AppDistributionKind.Unpackaged;

        // Sandboxed Mac = packaged install (Mac App Store build).
        return AppDistributionKind.MacAppStore;
    }

    public static Version CurrentAssemblyVersion =>
        Assembly.GetExecutingAssembly().GetName().Version ?? new Version(1, 0, 0, 0);
}

internal static class MacSandboxInfo
{
    /// <summary>
    /// Null means the check has not run yet.
    /// </summary>
    private static bool? _isSandboxed;

    public static bool IsAppSandboxed
    {
        get
        {
            if (_isSandboxed.HasValue)
                return _isSandboxed.Value;

            var userData = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // A sandboxed macOS app's profile folder sits under a per-app container path, and this
            // ordinal substring test looks for that path.
            _isSandboxed = userData.Contains("/Library/Containers/", StringComparison.Ordinal);
            return _isSandboxed.Value;
        }
    }
}

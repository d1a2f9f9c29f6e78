using Microsoft.Win32;

namespace zendeDex.Services.Legal;

/// <summary>
/// Reads <c>HKLM\SOFTWARE\cymeRex\zendeDex\EulaAcceptedVersion</c> written by the installer.
/// </summary>
public static class InstallerEulaAckReader
{
    private const string SubKey = @"SOFTWARE\cymeRex\zendeDex";
    private const string ValueName = "EulaAcceptedVersion";

    /// <summary>When true, the installer recorded EULA acceptance for the current EULA version.</summary>
    public static bool IsCurrentVersionAccepted()
    {
        try
        {
            // Opened read-only so a standard user can check acceptance without write access to the
            // machine hive.
            using var key = Registry.LocalMachine.OpenSubKey(SubKey, writable: false);
            var value = key?.GetValue(ValueName) as string;
            // Only this exact version, trimmed and case-insensitive, counts; any other recorded
            // version means acceptance is not current.
            return string.Equals(value?.Trim(), "2026.2", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            // Any registry failure reads as not accepted.
            return false;
        }
    }
}

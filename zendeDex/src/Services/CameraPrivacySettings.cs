/*
 * Helps the UI react to a blocked camera. It detects access-denied failures and opens the Windows
 * camera privacy settings page without throwing.
 */
namespace zendeDex.Services;

/// <summary>Helpers for the Windows camera privacy settings and access-denied detection.</summary>
public static class CameraPrivacySettings
{
    /// <summary>
    /// The unchecked cast is needed because 0x80070005 exceeds int.MaxValue, so the constant is
    /// stored as a negative int that matches Exception.HResult.
    /// </summary>
    private const int HResultAccessDenied = unchecked((int)0x80070005);

    public static void TryOpenWindowsCameraPrivacyPage()
    {
        try
        {
            // Shell execution hands the ms-settings URI to Windows, and on other platforms the
            // resulting exception is swallowed.
            _ = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "ms-settings:privacy-webcam",
                UseShellExecute = true
            });
        }
        catch
        {
            // Best-effort deep link into Camera privacy settings.
        }
    }

    /// <summary>True when the exception looks like an access-denied failure.</summary>
    public static bool MayIndicateCameraAccessBlocked(Exception ex)
    {
        if (ex is UnauthorizedAccessException)
        {
            return true;
        }

        if (HasAccessDeniedHResult(ex))
        {
            return true;
        }

        // HResult is checked on the whole chain, but text is checked only on the outer exception
        // and its first inner one. A null inner message just leaves a trailing space.
        var combined = ex.Message + " " + ex.InnerException?.Message;
        return combined.Contains("access is denied", StringComparison.OrdinalIgnoreCase)
            || combined.Contains("0x80070005", StringComparison.OrdinalIgnoreCase);
    }

    private static bool HasAccessDeniedHResult(Exception ex)
    {
        Exception? e = ex;
        while (e is not null)
        {
            if (e.HResult == HResultAccessDenied)
            {
                return true;
            }

            e = e.InnerException;
        }

        return false;
    }
}

/*
 * Reports platform capability flags; form calibration is always unavailable.
 */
namespace zendeDex.Services;

public static class PlatformFeatures
{
    public static bool SupportsFormCalibration => false;
}

/*
 * Builds a device registration request from a store id and a station type. It reuses a supplied
 * device id after trimming it, or otherwise generates a GUID in format N, which is 32 hex digits
 * without hyphens. It then attaches the machine name, the OS version and a hash of local machine
 * traits.
 */
using zendeDex.Models.Onboarding;

namespace zendeDex.Services.Onboarding;

public sealed class DeviceIdentityService
{
    public DeviceRegistrationRequest CreateDeviceRegistration(
        string storeId,
        StationType stationType,
        string? existingDeviceId = null)
    {
        var deviceId = string.IsNullOrWhiteSpace(existingDeviceId)
            ? Guid.NewGuid().ToString("N")
            : existingDeviceId.Trim();

        var machineName = Environment.MachineName;
        var osVersion = Environment.OSVersion.VersionString;
        var hardwareHash = ComputeHardwareHash(machineName, osVersion);

        return new DeviceRegistrationRequest
        {
            DeviceId = deviceId,
            MachineName = machineName,
            OsVersion = osVersion,
            HardwareHash = hardwareHash,
            StoreId = storeId,
            StationType = stationType
        };
    }

    /// <summary>
    /// Joins machine name, OS version, processor count and the 64-bit flag with '|' and hashes the
    /// result with SHA-256, giving 64 uppercase hex characters; an OS version change or a different
    /// processor count yields a different value.
    /// </summary>
    private static string ComputeHardwareHash(string machineName, string osVersion)
    {
        var raw = $"{machineName}|{osVersion}|{Environment.ProcessorCount}|{Environment.Is64BitOperatingSystem}";
        var bytes = System.Security.Cryptography.SHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes(raw));
        return Convert.ToHexString(bytes);
    }
}

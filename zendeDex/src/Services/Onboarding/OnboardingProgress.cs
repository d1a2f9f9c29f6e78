using zendeDex.Models.Onboarding;

namespace zendeDex.Services.Onboarding;

/// <summary>
/// Where this workstation stands in onboarding: account known on the server, device registered,
/// signed in. Drives the first screen and the device-activation gate.
/// </summary>
public static class OnboardingProgress
{
    /// <summary>Account exists and this device finished registration.</summary>
    public static bool IsFullyOnboarded(OnboardingState state)
        => state.Completed
           && !string.IsNullOrWhiteSpace(state.StoreId)
           && !string.IsNullOrWhiteSpace(state.DeviceId);

    /// <summary>The account is known on the server, by registration here or an earlier sign-in.</summary>
    public static bool HasKnownAccountIdentity(OnboardingState state)
        => state.AccountRegisteredOnServer || !string.IsNullOrWhiteSpace(state.LastLoginMethod);

    /// <summary>The OTP was verified but the account and device are not created yet.</summary>
    public static bool HasPendingDeviceRegistration(OnboardingState state)
        => !state.AccountRegisteredOnServer
           && !string.IsNullOrWhiteSpace(state.PendingVerificationToken);

    public static bool ShouldBlockAccountRegistration(OnboardingState state)
        => IsFullyOnboarded(state) || HasKnownAccountIdentity(state) || HasPendingDeviceRegistration(state);

    /// <summary>The signed-in token, or during registration the verification token from the OTP step.</summary>
    public static string ResolveSessionToken(OnboardingState state)
        => !string.IsNullOrWhiteSpace(state.AuthToken)
            ? state.AuthToken.Trim()
            : (state.PendingVerificationToken ?? string.Empty).Trim();

    /// <summary>Signed in to a known account, but this device is not (or no longer) active on it.</summary>
    public static bool RequiresWorkstationActivation(OnboardingState state)
        => !string.IsNullOrWhiteSpace(state.AuthToken)
           && HasKnownAccountIdentity(state)
           && !state.Completed;

    /// <summary>This device was deactivated on the server: its registration ends, the sign-in stays.</summary>
    public static void MarkWorkstationDeactivatedLocally(OnboardingState state)
    {
        state.Completed = false;
        state.DeviceToken = string.Empty;
    }

    public static void ClearSignedInSession(
        OnboardingState state,
        bool preserveDeviceRegistration = false,
        bool alsoClearDeviceIdentity = false)
    {
        state.AuthToken = string.Empty;
        state.PendingVerificationToken = string.Empty;
        state.PendingRegistrationPasscode = string.Empty;

        if (!preserveDeviceRegistration || alsoClearDeviceIdentity)
        {
            state.Completed = false;
            state.DeviceToken = string.Empty;
        }

        if (alsoClearDeviceIdentity)
        {
            state.DeviceId = string.Empty;
            state.MachineName = string.Empty;
            state.OsVersion = string.Empty;
            state.HardwareHash = string.Empty;
        }
    }

    /// <summary>
    /// True when the account can take this device: no limit, this device already listed as active, or
    /// fewer active devices than allowed. A failed lookup leaves the decision to the registration call.
    /// </summary>
    public static async Task<bool> HasAvailableDeviceSlotAsync(
        IOnboardingApiService apiService,
        string authToken,
        string deviceId,
        CancellationToken cancellationToken = default)
    {
        DeviceListResponse response;
        try
        {
            response = await apiService.GetDevicesAsync(authToken, deviceId, cancellationToken).ConfigureAwait(true);
        }
        catch
        {
            return true;
        }

        if (response.DevicesAllowed is null or <= 0)
            return true;

        var devices = response.Devices ?? [];
        if (devices.Any(d => (d.IsThisDevice || string.Equals(d.DeviceId, deviceId, StringComparison.OrdinalIgnoreCase))
                             && string.Equals(d.Status ?? "active", "active", StringComparison.OrdinalIgnoreCase)))
            return true;

        var used = response.DevicesUsed
                   ?? devices.Count(d => string.Equals(d.Status ?? "active", "active", StringComparison.OrdinalIgnoreCase));
        return used < response.DevicesAllowed.Value;
    }
}

/*
 * Declares the client calls to the onboarding back end: registration, login and OTP flows, store
 * and device setup, subscription activation and checks, device management, liability reminders and
 * SMS credit. Calls made after sign-in take an authToken string from the caller, so a token
 * obtained earlier has to be passed to each of them. SessionEndReason names the two ways a device
 * session can end.
 */
using zendeDex.Models.Onboarding;

namespace zendeDex.Services.Onboarding;

public interface IOnboardingApiService
{
    /// <summary>
    /// Account and activation calls return a plain string, not a typed response like the POS OTP
    /// and device calls.
    /// </summary>
    Task<string> RegisterAccountAsync(AccountRegistrationRequest request, CancellationToken cancellationToken = default);
    Task<string> LoginAccountAsync(AccountLoginRequest request, CancellationToken cancellationToken = default);
    Task<string> ValidateOtpLoginAsync(AccountLoginRequest request, CancellationToken cancellationToken = default);
    Task<string> RequestActivationOtpAsync(ActivationOtpRequest request, CancellationToken cancellationToken = default);
    Task<string> VerifyActivationOtpAsync(ActivationOtpVerifyRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Request and lookup take the same PosLoginOtpRequest and both return PosLoginOtpResponse;
    /// verification takes a separate PosLoginOtpVerifyRequest.
    /// </summary>
    Task<PosLoginOtpResponse> RequestPosLoginOtpAsync(PosLoginOtpRequest request, CancellationToken cancellationToken = default);
    Task<PosLoginOtpResponse> LookupPosLoginAccountsAsync(PosLoginOtpRequest request, CancellationToken cancellationToken = default);
    Task<string> VerifyPosLoginOtpAsync(PosLoginOtpVerifyRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Argument order differs across the interface: SetPasscodeAsync and the device calls take
    /// authToken first, while the setup and subscription calls take their request first and the
    /// token after it.
    /// </summary>
    Task<string> SetPasscodeAsync(string authToken, string newPasscode, CancellationToken cancellationToken = default);
    Task<string> RegisterDeviceAsync(DeviceRegistrationRequest request, string authToken, CancellationToken cancellationToken = default);
    Task<string> CreateStoreAsync(StoreSetupRequest request, string authToken, CancellationToken cancellationToken = default);
    /// <summary>
    /// Needs both the store setup request and the device registration request, and returns no
    /// value.
    /// </summary>
    Task AddStationAsync(StoreSetupRequest request, DeviceRegistrationRequest device, string authToken, CancellationToken cancellationToken = default);
    Task<string> ActivateSubscriptionAsync(SubscriptionProfile subscription, string authToken, CancellationToken cancellationToken = default);
    Task<bool> VerifySubscriptionAsync(string subscriptionId, string authToken, CancellationToken cancellationToken = default);
    /// <summary>
    /// productType defaults to "payroll", so a status check for any other product must pass it
    /// explicitly.
    /// </summary>
    Task<string> GetSubscriptionStatusAsync(string storeId, string authToken, string productType = "payroll", CancellationToken cancellationToken = default);
    Task<DeviceListResponse> GetDevicesAsync(string authToken, string thisDeviceId, CancellationToken cancellationToken = default);
    /// <summary>
    /// The five device mutations share one shape: token, target device id and a
    /// DeviceMutationResponse; only rename adds the new name.
    /// </summary>
    Task<DeviceMutationResponse> DeactivateDeviceAsync(string authToken, string deviceId, CancellationToken cancellationToken = default);
    Task<DeviceMutationResponse> BlockDeviceAsync(string authToken, string deviceId, CancellationToken cancellationToken = default);
    Task<DeviceMutationResponse> ReactivateDeviceAsync(string authToken, string deviceId, CancellationToken cancellationToken = default);
    Task<DeviceMutationResponse> DeleteDeviceAsync(string authToken, string deviceId, CancellationToken cancellationToken = default);
    Task<DeviceMutationResponse> RenameDeviceAsync(string authToken, string deviceId, string newName, CancellationToken cancellationToken = default);
    Task<DeviceHeartbeatResponse> SendDeviceHeartbeatAsync(string authToken, string deviceId, CancellationToken cancellationToken = default);
    Task<LiabilityReminderResult> SendLiabilityReminderAsync(string authToken, LiabilityReminderRequest request, CancellationToken cancellationToken = default);
    Task<SmsCreditStatus> GetSmsCreditStatusAsync(string authToken, CancellationToken cancellationToken = default);
}

/// <summary>
/// Has exactly two members, so a switch over it handles both causes documented below.
/// </summary>
public enum SessionEndReason
{
    /// <summary>This device was deactivated.</summary>
    DeviceDeactivated,
    /// <summary>The account signed in on a different device.</summary>
    SignedInElsewhere
}

namespace zendeDex.Models.Onboarding;

// Request and response bodies of the account, device, store and reminder calls (IOnboardingApiService).

public class AccountRegistrationRequest
{
    public string Username { get; set; } = string.Empty;
    public string StoreId { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public string Passcode { get; set; } = string.Empty;
}

public class AccountLoginRequest
{
    public string Username { get; set; } = string.Empty;
    public string StoreId { get; set; } = string.Empty;
    public string Passcode { get; set; } = string.Empty;
    /// <summary>
    /// Optional one-time code; null when the login carries none.
    /// </summary>
    public string? Otp { get; set; }
}

public class ActivationOtpRequest
{
    public string Username { get; set; } = string.Empty;
    public string StoreId { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
}

public class ActivationOtpVerifyRequest
{
    public string ChallengeId { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
}

/// <summary>
/// StoreId and Username can be null, as when a phone number matches several accounts and none is
/// picked yet.
/// </summary>
public class PosLoginOtpRequest
{
    public string PhoneNumber { get; set; } = string.Empty;
    public string? StoreId { get; set; }
    public string? Username { get; set; }
}

/// <summary>
/// Answer to an OTP request or a phone account lookup: either the code went out for one resolved
/// account, or the phone matches several accounts and one must be picked first.
/// </summary>
public class PosLoginOtpResponse
{
    public bool OtpSent { get; set; }
    public string? ErrorCode { get; set; }
    public string? RequiredAction { get; set; }
    public string? ResolvedStoreId { get; set; }
    public string? ResolvedUsername { get; set; }
    /// <summary>
    /// Starts as an empty list, not null.
    /// </summary>
    public List<PosLoginStoreOption> Accounts { get; set; } = new();
}

public class PosLoginOtpVerifyRequest
{
    public string StoreId { get; set; } = string.Empty;
    public string PhoneNumber { get; set; } = string.Empty;
    public string Otp { get; set; } = string.Empty;
    public string? Username { get; set; }
}

public class DeviceRegistrationRequest
{
    public string DeviceId { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public string OsVersion { get; set; } = string.Empty;
    public string HardwareHash { get; set; } = string.Empty;
    public string StoreId { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to Payroll, the same default as OnboardingState.StationType.
    /// </summary>
    public StationType StationType { get; set; } = StationType.Payroll;
}

public class StoreSetupRequest
{
    public string StoreName { get; set; } = string.Empty;
    public string StoreCode { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string StationName { get; set; } = string.Empty;
}

/// <summary>A device registered on the account; IsThisDevice marks the calling workstation.</summary>
public class DeviceInfo
{
    public string DeviceId { get; set; } = string.Empty;
    public string? MachineName { get; set; }
    public string? Status { get; set; }
    public DateTime? LastSeenUtc { get; set; }
    public DateTime? FirstSeenUtc { get; set; }
    public bool IsThisDevice { get; set; }
}

public class DeviceListResponse
{
    public List<DeviceInfo> Devices { get; set; } = new();
    /// <summary>
    /// Nullable like DevicesAllowed; null means no count was given.
    /// </summary>
    public int? DevicesUsed { get; set; }
    /// <summary>Null or zero means no device limit.</summary>
    public int? DevicesAllowed { get; set; }
}

public class DeviceMutationResponse
{
    public bool Success { get; set; }
    public string DeviceId { get; set; } = string.Empty;
    public string? MachineName { get; set; }
    public string? Status { get; set; }
    public DateTime? RevokedUtc { get; set; }
    public bool Deleted { get; set; }
}

public class NewDeviceInfo
{
    public string DeviceId { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public DateTime? FirstSeenUtc { get; set; }
}

public class DeviceHeartbeatResponse
{
    public bool Success { get; set; }
    public string? Status { get; set; }
    /// <summary>
    /// Starts empty, so having no new devices reads as an empty list rather than null.
    /// </summary>
    public List<NewDeviceInfo> NewDevicesSinceLastSeen { get; set; } = new();
}

/// <summary>
/// PhoneNumber and EmailAddress are each optional; a request may name one channel or both.
/// </summary>
public class LiabilityReminderRequest
{
    public string? PhoneNumber { get; set; }
    public string? EmailAddress { get; set; }
    public string Subject { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
}

public class LiabilityReminderResult
{
    public bool SmsSent { get; set; }
    public bool EmailSent { get; set; }
    public string? SmsError { get; set; }
    public string? SmsErrorCode { get; set; }
    public string? EmailError { get; set; }
    /// <summary>Where to buy SMS credits when the wallet ran out.</summary>
    public string? PurchaseUrl { get; set; }
    /// <summary>
    /// True when either channel went out, e.g. an SMS failure with an email success still counts.
    /// </summary>
    public bool AnySuccess => SmsSent || EmailSent;
}

public class SmsCreditStatus
{
    public int CreditsRemaining { get; set; }
    public int TotalPurchased { get; set; }
    public int TotalSent { get; set; }
    public string PurchaseUrl { get; set; } = string.Empty;
}

/// <summary>One account (store + user) that a phone number signs in to.</summary>
public class PosLoginStoreOption
{
    public string StoreId { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    /// <summary>
    /// A user "clerk" in store "S1" shows as "clerk · S1"; a null, empty or whitespace username
    /// shows only "S1".
    /// </summary>
    public string DisplayLabel => string.IsNullOrWhiteSpace(Username) ? StoreId : $"{Username} · {StoreId}";
}

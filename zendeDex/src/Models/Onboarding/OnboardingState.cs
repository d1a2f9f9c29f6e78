namespace zendeDex.Models.Onboarding;

/// <summary>
/// Account, device and subscription state of this workstation, saved inside AppSettings. Secrets
/// (tokens, passcode hash and salt) are moved to the local secrets store before settings are shared.
/// </summary>
public class OnboardingState
{
    public bool Completed { get; set; }
    public string StoreId { get; set; } = string.Empty;
    public string BusinessName { get; set; } = string.Empty;
    public StationType StationType { get; set; } = StationType.Payroll;

    public string AccountFullName { get; set; } = string.Empty;
    public string AccountEmail { get; set; } = string.Empty;
    public string AccountPhone { get; set; } = string.Empty;
    public bool AccountRegisteredOnServer { get; set; }
    /// <summary>
    /// Same names as in LocalUserSecrets, where these are kept when settings are shared.
    /// </summary>
    public string AccountPasscodeHash { get; set; } = string.Empty;
    public string AccountPasscodeSalt { get; set; } = string.Empty;
    public string PendingVerificationToken { get; set; } = string.Empty;
    public string PendingRegistrationPasscode { get; set; } = string.Empty;
    public string AuthToken { get; set; } = string.Empty;
    public string LastLoginMethod { get; set; } = string.Empty;
    public DateTime? LastLoginAtUtc { get; set; }
    public bool SuggestPasscodeReset { get; set; }

    /// <summary>
    /// These four match the same-named fields of DeviceRegistrationRequest.
    /// </summary>
    public string DeviceId { get; set; } = string.Empty;
    public string DeviceToken { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public string OsVersion { get; set; } = string.Empty;
    public string HardwareHash { get; set; } = string.Empty;

    /// <summary>
    /// The three fields record one acceptance: the flag, its UTC time and the terms version
    /// accepted.
    /// </summary>
    public bool AcceptedLandingLegalTerms { get; set; }
    public DateTime? AcceptedLandingLegalTermsUtc { get; set; }
    public string AcceptedLandingLegalTermsVersion { get; set; } = string.Empty;

    /// <summary>
    /// Never null on a new instance; Subscription and LiabilityReminders start as empty objects.
    /// </summary>
    public SubscriptionProfile Subscription { get; set; } = new();
    public string SubscriptionOfflineCredentialMarker { get; set; } = string.Empty;

    public LiabilityReminderPreferences LiabilityReminders { get; set; } = new();
}

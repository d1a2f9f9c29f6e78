namespace zendeDex.Models.Onboarding;

/// <summary>
/// Account, device, legal and subscription progress of this workstation, kept in
/// <see cref="AppSettings.Onboarding"/>. Tokens and passcode hashes move to the local secrets store on save.
/// </summary>
public class OnboardingState
{
    public bool Completed { get; set; }
    public string StoreId { get; set; } = string.Empty;
    public string BusinessName { get; set; } = string.Empty;
    public string AccountFullName { get; set; } = string.Empty;
    public string AccountEmail { get; set; } = string.Empty;
    public string AccountPhone { get; set; } = string.Empty;
    public bool AccountRegisteredOnServer { get; set; }
    public string AuthToken { get; set; } = string.Empty;
    public string PendingVerificationToken { get; set; } = string.Empty;
    public string PendingRegistrationPasscode { get; set; } = string.Empty;
    public string AccountPasscodeHash { get; set; } = string.Empty;
    public string AccountPasscodeSalt { get; set; } = string.Empty;
    public string LastLoginMethod { get; set; } = string.Empty;
    public DateTime? LastLoginAtUtc { get; set; }
    public bool SuggestPasscodeReset { get; set; }
    public string DeviceId { get; set; } = string.Empty;
    public string DeviceToken { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public string OsVersion { get; set; } = string.Empty;
    public string HardwareHash { get; set; } = string.Empty;
    public StationType StationType { get; set; } = StationType.Payroll;
    /// <summary>Set when the device was deactivated remotely; the next sign-in must activate it again.</summary>
    public bool WorkstationDeactivated { get; set; }
    public bool AcceptedLandingLegalTerms { get; set; }
    public DateTime? AcceptedLandingLegalTermsUtc { get; set; }
    public string AcceptedLandingLegalTermsVersion { get; set; } = string.Empty;
    public string SubscriptionOfflineCredentialMarker { get; set; } = string.Empty;
    public SubscriptionProfile Subscription { get; set; } = new();
    public LiabilityReminderPreferences LiabilityReminders { get; set; } = new();
}

/// <summary>SMS / e-mail reminders for upcoming payroll tax liabilities.</summary>
public class LiabilityReminderPreferences
{
    public bool Enabled { get; set; }
    public bool SmsEnabled { get; set; }
    public bool EmailEnabled { get; set; }
    public string Phone { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public int LeadDays { get; set; } = 5;
    public DateTime? LastDispatchAtUtc { get; set; }
    /// <summary>Reminder alert id → time its reminder went out.</summary>
    public Dictionary<Guid, DateTime> SentAlerts { get; set; } = new();
}

namespace zendeDex.Models.Onboarding;

/// <summary>
/// SMS/email liability reminder settings. SentAlerts maps each sent alert id to when it was sent,
/// so an alert goes out once.
/// </summary>
public class LiabilityReminderPreferences
{
    public bool Enabled { get; set; }
    public bool SmsEnabled { get; set; }
    public bool EmailEnabled { get; set; }
    public string Phone { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public int LeadDays { get; set; }
    public DateTime? LastDispatchAtUtc { get; set; }
    public Dictionary<Guid, DateTime> SentAlerts { get; set; } = new();
}

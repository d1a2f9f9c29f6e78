namespace zendeDex.Models.Reminders;

/// <summary>When a reminder fires for a kind of liability.</summary>
public sealed class ReminderRule
{
    public string RuleId { get; set; } = string.Empty;
    public ReminderJurisdictionType JurisdictionType { get; set; }
    public string JurisdictionCode { get; set; } = string.Empty;
    public string LiabilityType { get; set; } = string.Empty;
    public ReminderTriggerType TriggerType { get; set; }
    /// <summary>
    /// Whole days counted back from the liability's due date.
    /// </summary>
    public int DaysBeforeDue { get; set; }
    /// <summary>
    /// Defaults to false, so a new rule must set it explicitly.
    /// </summary>
    public bool Enabled { get; set; }
}

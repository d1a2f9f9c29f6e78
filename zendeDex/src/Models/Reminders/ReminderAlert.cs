namespace zendeDex.Models.Reminders;

public class ReminderAlert
{
    public Guid AlertId { get; set; }
    public string AlertType { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Null until the alert is dismissed.
    /// </summary>
    public DateTime? DismissedAt { get; set; }
    public DateTime? DueDate { get; set; }
    public string Jurisdiction { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Liability ids are strings while payment ids are Guids, so the two are not interchangeable.
    /// </summary>
    public string? RelatedLiabilityId { get; set; }
    public Guid? RelatedPaymentId { get; set; }
    public ReminderSeverity Severity { get; set; }
    public string Title { get; set; } = string.Empty;
}

namespace zendeDex.Models.Banking;

public class AuditTrailLog
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public string ActionType { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// Set when the object is constructed, in UTC, and not when it is saved.
    /// </summary>
    public DateTime LoggedAt { get; set; } = DateTime.UtcNow;
}

namespace zendeDex.Models;

public class EmployeeAuditLog
{
    public Guid Id { get; set; }
    public string Action { get; set; } = string.Empty;
    public string ChangedBy { get; set; } = string.Empty;
    public string Details { get; set; } = string.Empty;
    public Guid EmployeeId { get; set; }
    /// <summary>
    /// Set to the UTC time the object is created unless overwritten.
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
}

namespace zendeDex.Models.Banking;

public class ReconciliationAuditTrail
{
    public Guid Id { get; set; }
    public string ActionType { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so an entry can exist without a reconciliation. EntityType and EntityId still name
    /// its subject.
    /// </summary>
    public Guid? ReconciliationId { get; set; }
}

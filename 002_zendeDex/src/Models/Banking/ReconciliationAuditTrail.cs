using System.ComponentModel.DataAnnotations.Schema;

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
    public Guid? ReconciliationId { get; set; }

    [NotMapped]
    public string Actor { get => CreatedBy; set => CreatedBy = value; }
    [NotMapped]
    public Guid StatementId { get; set; }
    [NotMapped]
    public string BeforeState { get; set; } = string.Empty;
    [NotMapped]
    public string AfterState { get; set; } = string.Empty;
}

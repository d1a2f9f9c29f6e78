namespace zendeDex.Models.Liabilities;

/// <summary>
/// Stored adjustment with audit fields; GlTransactionBatchId is optional and null when no GL batch
/// is linked.
/// </summary>
public class PayrollLiabilityAdjustment
{
    public Guid Id { get; set; }
    public decimal AdjustmentAmount { get; set; }
    public Guid CompanyId { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime CreatedUtc { get; set; }
    public Guid? GlTransactionBatchId { get; set; }
    public string LiabilityId { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
}

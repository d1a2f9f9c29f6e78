namespace zendeDex.Models.Banking;

public class BankReconciliationRecord
{
    public Guid Id { get; set; }
    public decimal AdjustedBookBalance { get; set; }
    public decimal BankEndingBalance { get; set; }
    public decimal BeginningBookBalance { get; set; }
    public decimal ClearedBalance { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    public decimal DepositsInTransit { get; set; }
    public decimal Difference { get; set; }
    public DateTime? FinalizedAt { get; set; }
    public string FinalizedBy { get; set; } = string.Empty;
    public bool IsFinalized { get; set; }
    public string Notes { get; set; } = string.Empty;
    public decimal OutstandingChecks { get; set; }
    public DateTime PeriodEnd { get; set; }
    /// <summary>
    /// Plain DateTime, so any time part is kept exactly as it was set.
    /// </summary>
    public DateTime PeriodStart { get; set; }
    /// <summary>
    /// Id of the BankStatementImport that this reconciliation was done against.
    /// </summary>
    public Guid StatementId { get; set; }
}

namespace zendeDex.Models.Banking;

public class BankTransactionEntry
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string Description { get; set; } = string.Empty;
    public string ExternalReference { get; set; } = string.Empty;
    /// <summary>
    /// Stored apart from ReviewStatus.Ignored, and nothing here keeps the two in step.
    /// </summary>
    public bool IsIgnored { get; set; }
    public decimal MatchConfidence { get; set; }
    /// <summary>
    /// Null while the line has no matched ledger transaction.
    /// </summary>
    public Guid? MatchedLedgerTransactionId { get; set; }
    public BankTransactionReviewStatus ReviewStatus { get; set; }
    public Guid StatementId { get; set; }
    public DateTime TransactionDate { get; set; }
    public string TransactionType { get; set; } = string.Empty;
    public DateTime UpdatedAt { get; set; }
}

namespace zendeDex.Models.Accounting;

/// <summary>
/// One journal line of a payroll batch: the amount moves from the credit account to the debit
/// account. Amounts are never negative; the builder swaps the accounts instead.
/// </summary>
public sealed class PayrollJournalEntry
{
    public Guid CompanyId { get; set; }
    public Guid PayrollBatchId { get; set; }
    public DateTime Date { get; set; }
    public string DebitAccount { get; set; } = string.Empty;
    public string CreditAccount { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string Description { get; set; } = string.Empty;
    public string StoreId { get; set; } = string.Empty;
    public bool IsCorrection { get; set; }
}

namespace zendeDex.Models.Banking;

/// <summary>
/// One imported statement. Its lines are BankTransactionEntry rows whose StatementId equals this
/// Id.
/// </summary>
public class BankStatementImport
{
    public Guid Id { get; set; }
    public string BankAccountName { get; set; } = string.Empty;
    public decimal BeginningBalance { get; set; }
    public Guid CompanyId { get; set; }
    public decimal EndingBalance { get; set; }
    public DateTime ImportedAt { get; set; }
    public DateTime PeriodEnd { get; set; }
    public DateTime PeriodStart { get; set; }
    public string SourceFileName { get; set; } = string.Empty;
    public DateTime StatementDate { get; set; }
    public string StatementName { get; set; } = string.Empty;
}

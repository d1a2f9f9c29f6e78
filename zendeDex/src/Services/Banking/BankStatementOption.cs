namespace zendeDex.Services.Banking;

/// <summary>An imported statement offered in the statement picker.</summary>
public sealed class BankStatementOption
{
    /// <summary>
    /// The parameterless constructor leaves StatementId as Guid.Empty and Label empty. Neither
    /// constructor sets the period or the balances.
    /// </summary>
    public BankStatementOption()
    {
    }

    public BankStatementOption(Guid statementId, string label)
    {
        StatementId = statementId;
        Label = label;
    }

    public Guid StatementId { get; set; }
    public string Label { get; set; } = string.Empty;
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public decimal BeginningBalance { get; set; }
    public decimal EndingBalance { get; set; }
}

namespace zendeDex.Models.Banking;

public class BankFeedSyncRun
{
    public Guid Id { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    /// <summary>
    /// Null until a completion time is set. StartedAtUtc is always present.
    /// </summary>
    public DateTime? CompletedAtUtc { get; set; }
    public Guid ConnectionProfileId { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
    /// <summary>
    /// Null when no statement import is linked to the run.
    /// </summary>
    public Guid? ImportedStatementId { get; set; }
    public int ImportedTransactionCount { get; set; }
    public string ProviderName { get; set; } = string.Empty;
    public DateTime StartedAtUtc { get; set; }
    public string Status { get; set; } = string.Empty;
    public string TriggeredBy { get; set; } = string.Empty;
}

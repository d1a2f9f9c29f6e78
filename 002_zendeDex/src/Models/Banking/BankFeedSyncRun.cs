using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Banking;

public class BankFeedSyncRun
{
    public Guid Id { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    public Guid ConnectionProfileId { get; set; }
    public string ErrorMessage { get; set; } = string.Empty;
    public Guid? ImportedStatementId { get; set; }
    public int ImportedTransactionCount { get; set; }
    public string ProviderName { get; set; } = string.Empty;
    public DateTime StartedAtUtc { get; set; }
    public string Status { get; set; } = string.Empty;
    public string TriggeredBy { get; set; } = string.Empty;

    [NotMapped]
    public Guid BankFeedConnectionId { get => ConnectionProfileId; set => ConnectionProfileId = value; }
    [NotMapped]
    public Guid BankFeedConnectionProfileId { get => ConnectionProfileId; set => ConnectionProfileId = value; }
    [NotMapped]
    public DateTime RequestedAt { get => StartedAtUtc; set => StartedAtUtc = value; }
    [NotMapped]
    public DateTime CreatedAtUtc { get => StartedAtUtc; set => StartedAtUtc = value; }
    [NotMapped]
    public DateTime RunStartedAtUtc { get => StartedAtUtc; set => StartedAtUtc = value; }
    [NotMapped]
    public DateTime? CompletedAt { get => CompletedAtUtc; set => CompletedAtUtc = value; }
    [NotMapped]
    public DateTime? RunCompletedAtUtc { get => CompletedAtUtc; set => CompletedAtUtc = value; }
    [NotMapped]
    public DateTime? SyncCompletedAtUtc { get => CompletedAtUtc; set => CompletedAtUtc = value; }
    [NotMapped]
    public string FailureReason { get => ErrorMessage; set => ErrorMessage = value; }
    [NotMapped]
    public string? SyncTrigger { get => TriggeredBy; set => TriggeredBy = value ?? string.Empty; }
    [NotMapped]
    public bool Success { get; set; }
    [NotMapped]
    public string Message { get; set; } = string.Empty;
    [NotMapped]
    public string StatementName { get; set; } = string.Empty;
    [NotMapped]
    public string BankAccountNo { get; set; } = string.Empty;
    [NotMapped]
    public DateTime? FromDateUtc { get; set; }
    [NotMapped]
    public DateTime? ToDateUtc { get; set; }
}

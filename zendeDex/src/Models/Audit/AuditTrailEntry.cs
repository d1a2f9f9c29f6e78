namespace zendeDex.Models.Audit;

/// <summary>
/// One audited action as a flat row; every text column defaults to empty rather than null.
/// </summary>
public class AuditTrailEntry
{
    public Guid Id { get; set; }
    public string ActionType { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public string DeviceId { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    /// <summary>
    /// JSON list of AuditFieldChange items. A new entry holds an empty string rather than "[]", so
    /// readers must accept both.
    /// </summary>
    public string FieldChangesJson { get; set; } = string.Empty;
    public string IpAddress { get; set; } = string.Empty;
    public string Module { get; set; } = string.Empty;
    public string NewValuesJson { get; set; } = string.Empty;
    public string OldValuesJson { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public string RiskLevel { get; set; } = string.Empty;
    public decimal RiskScore { get; set; }
    public string SessionId { get; set; } = string.Empty;
    public string SourceLedgerEntryId { get; set; } = string.Empty;
    public string SourceTransactionId { get; set; } = string.Empty;
    public string StoreLocation { get; set; } = string.Empty;
    /// <summary>
    /// Meant to hold UTC, but DateTime does not enforce the kind.
    /// </summary>
    public DateTime TimestampUtc { get; set; }
    public string UserId { get; set; } = string.Empty;
    public string UserName { get; set; } = string.Empty;
    public string UserRole { get; set; } = string.Empty;
}

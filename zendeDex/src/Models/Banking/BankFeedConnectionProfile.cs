namespace zendeDex.Models.Banking;

public class BankFeedConnectionProfile
{
    public Guid Id { get; set; }
    public string AccountName { get; set; } = string.Empty;
    public string ApiToken { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public string ExternalAccountId { get; set; } = string.Empty;
    public string FeedEndpointUrl { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to false, so a new profile stays inactive until it is set.
    /// </summary>
    public bool IsActive { get; set; }
    /// <summary>
    /// Nullable, so a profile with no recorded sync is distinct from one with a sync time.
    /// </summary>
    public DateTime? LastSyncAtUtc { get; set; }
    public string LastSyncStatus { get; set; } = string.Empty;
    public string ProviderName { get; set; } = string.Empty;
    public DateTime UpdatedAtUtc { get; set; }
}

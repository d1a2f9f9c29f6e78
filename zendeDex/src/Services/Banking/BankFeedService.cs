/*
 * Plain data holders for bank-feed work: a connection profile with provider, account, endpoint and
 * token settings plus last-sync state, a record of one sync run with its timing, outcome and
 * import counts, and the column header names to read from an imported statement file. They carry
 * no logic of their own. Defaults such as "Manual", "Never", "Running" and "System" are what a
 * fresh instance reports before anything assigns it.
 */
using zendeDex.Models.Banking;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using System.Text.Json;

namespace zendeDex.Services.Banking;

public sealed class BankFeedConnectionDto
{
    public Guid Id { get; set; }
    public string ProviderName { get; set; } = "Manual";
    public string AccountName { get; set; } = "Primary";
    public string ExternalAccountId { get; set; } = string.Empty;
    public string FeedEndpointUrl { get; set; } = string.Empty;
    public string ApiToken { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// Null here goes with the "Never" default status below, before any sync has been recorded.
    /// </summary>
    public DateTime? LastSyncAtUtc { get; set; }
    public string LastSyncStatus { get; set; } = "Never";
}

public sealed class BankFeedSyncRunDto
{
    public Guid Id { get; set; }
    public Guid ConnectionProfileId { get; set; }
    public string ProviderName { get; set; } = string.Empty;
    public string AccountName { get; set; } = string.Empty;
    public DateTime StartedAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    public string Status { get; set; } = "Running";
    public string ErrorMessage { get; set; } = string.Empty;
    public string TriggeredBy { get; set; } = "System";
    public Guid? ImportedStatementId { get; set; }
    public int ImportedTransactionCount { get; set; }
}

public sealed class BankImportColumnMapping
{
    /// <summary>
    /// Each property holds a header name, not a column index.
    /// </summary>
    public string DateColumn { get; set; } = "Date";
    public string DescriptionColumn { get; set; } = "Description";
    public string AmountColumn { get; set; } = "Amount";
    public string TypeColumn { get; set; } = "Type";
}

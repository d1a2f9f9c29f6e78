/*
 * Plain data rows for the tax table management screen: installed table versions by year, per-state
 * source locations, and import audit entries. Every property except Year is a preformatted string
 * that defaults to empty, so bindings see empty text rather than null unless a caller assigns
 * null.
 */
namespace zendeDex.ViewModels.Settings;

public sealed class TaxTableVersionRow
{
    /// <summary>
    /// Year is the only non-string field and is 0 until assigned.
    /// </summary>
    public int Year { get; set; }
    public string VersionTag { get; set; } = string.Empty;
    public string LastSyncedDisplay { get; set; } = string.Empty;
    public string BundledStatus { get; set; } = string.Empty;
    public string InstallStatus { get; set; } = string.Empty;
}

public sealed class StateTaxSourceRow
{
    public string StateCode { get; set; } = string.Empty;
    public string SourceUrl { get; set; } = string.Empty;
    public string DownloadPathHint { get; set; } = string.Empty;
    public string BundleStatus { get; set; } = string.Empty;
}

public sealed class TaxTableAuditRow
{
    public string OccurredAt { get; set; } = string.Empty;
    public string StateYear { get; set; } = string.Empty;
    public string VersionTag { get; set; } = string.Empty;
    public string ImportedBy { get; set; } = string.Empty;
    public string PreparedReviewedBy { get; set; } = string.Empty;
    public string DualApproval { get; set; } = string.Empty;
    public string Signature { get; set; } = string.Empty;
    public string SignatureStatus { get; set; } = string.Empty;
}

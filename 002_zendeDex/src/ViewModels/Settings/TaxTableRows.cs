namespace zendeDex.ViewModels.Settings;

/// <summary>One tax year of the tax-table screen: its installed version and bundled file status.</summary>
public sealed class TaxTableVersionRow
{
    public int Year { get; set; }
    public string VersionTag { get; set; } = string.Empty;
    public string LastSyncedDisplay { get; set; } = string.Empty;
    public string BundledStatus { get; set; } = string.Empty;
    public string InstallStatus { get; set; } = string.Empty;
}

/// <summary>One signed tax-table import of the audit log.</summary>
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

/// <summary>Where a jurisdiction's official withholding tables are published, and whether the year is bundled.</summary>
public sealed class StateTaxSourceRow
{
    public string StateCode { get; set; } = string.Empty;
    public string SourceUrl { get; set; } = string.Empty;
    public string DownloadPathHint { get; set; } = string.Empty;
    public string BundleStatus { get; set; } = string.Empty;
}

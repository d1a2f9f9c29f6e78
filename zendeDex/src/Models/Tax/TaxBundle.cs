using System.Text.Json;

namespace zendeDex.Models.Tax;

/// <summary>
/// A downloadable set of tax tables: file name ("NC_2026.json") to table JSON, with the SHA-256
/// that TaxBundleService computes over them.
/// </summary>
public class TaxBundle
{
    public string Version { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
    public Dictionary<string, JsonElement> Files { get; set; } = new();
}

/// <summary>Where the tax bundle is published (Config/TaxBundleCdn.json).</summary>
public class TaxBundleCdnConfig
{
    public string BaseUrl { get; set; } = string.Empty;
    public string Channel { get; set; } = string.Empty;
    public string BundleFileName { get; set; } = string.Empty;
}

/// <summary>One applied tax-table import, as TaxTableImportAuditService logs it.</summary>
public class TaxTableImportAuditEntry
{
    public DateTime OccurredAtUtc { get; set; }
    public string StateCode { get; set; } = string.Empty;
    public int Year { get; set; }
    public string SourceFilePath { get; set; } = string.Empty;
    public string SourceFileSha256 { get; set; } = string.Empty;
    public string ImportedJsonVersionTag { get; set; } = string.Empty;
    public string ImportedBy { get; set; } = string.Empty;
    public string MachineName { get; set; } = string.Empty;
    public string DiffSummary { get; set; } = string.Empty;
    public bool DualApprovalRequired { get; set; }
    public string PreparedBy { get; set; } = string.Empty;
    public string ReviewedBy { get; set; } = string.Empty;
}

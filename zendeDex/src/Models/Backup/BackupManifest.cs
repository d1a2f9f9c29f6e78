namespace zendeDex.Models.Backup;

/// <summary>
/// What a backup archive holds, written as manifest.json inside it (safety_manifest.json for the
/// safety snapshots taken before a restore). Nullable flags read as unknown.
/// </summary>
public class BackupManifest
{
    public Guid BackupId { get; set; }
    public string Version { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public string? SourceMachineName { get; set; }
    public bool IsEncrypted { get; set; }
    public string? EncryptionAlgorithm { get; set; }
    public bool? CompanyPasscodeProtected { get; set; }
    public bool? IncludesAppDatabase { get; set; }
    public bool? IncludesCompanyDatabase { get; set; }
    public bool? IncludesDocuments { get; set; }
    public bool? IncludesTaxFormExports { get; set; }
    public bool? IncludesSettings { get; set; }
    /// <summary>
    /// int? so an unknown count stays distinct from a count of zero.
    /// </summary>
    public int? CompanyDocumentFileCount { get; set; }
    public int? YearEndDocumentFileCount { get; set; }
    /// <summary>
    /// Kept as a separate list from IncludedCompanies, so nothing here keeps the ids and the
    /// id-name pairs in step.
    /// </summary>
    public List<Guid> IncludedCompanyIds { get; set; } = new();
    public List<BackupManifestCompany> IncludedCompanies { get; set; } = new();
    public List<string> IncludedStores { get; set; } = new();
}

/// <summary>
/// One id-name pair listed in IncludedCompanies.
/// </summary>
public class BackupManifestCompany
{
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
}

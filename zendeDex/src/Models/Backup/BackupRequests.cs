namespace zendeDex.Models.Backup;

/// <summary>
/// One encrypted local backup. IncludeDocuments stands for the company documents as well, so either
/// flag brings them in.
/// </summary>
public class BackupCreateRequest
{
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string CreatedBy { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public string EncryptionPasscode { get; set; } = string.Empty;
    /// <summary>Blank means the default folder Documents/zendeDex/Backups/{company}.</summary>
    public string? OutputDirectory { get; set; }
    public string? OutputDirectoryBookmark { get; set; }
    public bool IncludeAllCompanyDatabases { get; set; }
    public bool IncludeAppDatabase { get; set; }
    public bool IncludeCompanyDatabase { get; set; } = true;
    public bool IncludeCompanyDocuments { get; set; }
    public bool IncludeYearEndDocuments { get; set; }
    public bool IncludeTaxFormExports { get; set; }
    public bool IncludeSettings { get; set; }
    public bool IncludeDocuments { get; set; }
}

/// <summary>
/// A backup asked for from the backup screen: a blank passcode falls back to the saved backup
/// passphrase, and the copy may also go to the cloud.
/// </summary>
public class BackupCreateOptions
{
    public Guid CompanyId { get; set; }
    public string? Notes { get; set; }
    public string? Passcode { get; set; }
    /// <summary>How many local backups of the company are kept in its backup folder.</summary>
    public int RetentionCount { get; set; }
    public int CompanyCloudRetentionCount { get; set; }
    public bool IncludeAppDatabase { get; set; }
    public bool IncludeCompanyDatabase { get; set; }
    public bool IncludeCompanyDocuments { get; set; }
    public bool IncludeYearEndDocuments { get; set; }
    public bool IncludeTaxFormExports { get; set; }
    public bool IncludeSettings { get; set; }
    public bool UploadToCloud { get; set; }
}

public class BackupCreateResult
{
    public bool Success { get; set; }
    public string BackupFilePath { get; set; } = string.Empty;
    public bool CloudAttempted { get; set; }
    public bool CloudUploaded { get; set; }
    /// <summary>The cloud failure text, or the reason the backup failed when Success is false.</summary>
    public string? CloudMessage { get; set; }
}

public class BackupRestoreRequest
{
    public string BackupFilePath { get; set; } = string.Empty;
    /// <summary>The company the backup's company is restored into; empty keeps the backup's own id.</summary>
    public Guid CompanyId { get; set; }
    /// <summary>The passcode the backup was encrypted with.</summary>
    public string CompanyPasscode { get; set; } = string.Empty;
    public bool RestoreSettings { get; set; }
    public bool RestoreDocuments { get; set; } = true;
    public bool RestartAfterRestore { get; set; }
    public bool CreateSafetyBackupBeforeRestore { get; set; } = true;
    public bool RestoreAllCompanies { get; set; }
    public List<Guid> SelectedCompanyIds { get; set; } = new();
}

/// <summary>
/// A restore from the backup screen, decrypted with the saved backup passphrase. Without
/// SkipOwnershipPrecheck the archive must hold this company.
/// </summary>
public class BackupRestoreContext
{
    public string BackupFilePath { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public bool SkipOwnershipPrecheck { get; set; }
}

public class BackupRestoreResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
}

public class BackupVerifyResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public BackupManifest? Manifest { get; set; }
    public int EntryCount { get; set; }
    public long TotalUncompressedBytes { get; set; }
}

namespace zendeDex.Services.Maintenance;

/// <summary>Retention per table group, in days.</summary>
public sealed class DataMaintenanceRetentionPolicy
{
    public int AuditTrailRetentionDays { get; set; }
    public int EmployeeAuditRetentionDays { get; set; }
    public int PrintedHistoryRetentionDays { get; set; }
    public int TaxSnapshotRetentionDays { get; set; }
    public int TaxRulesetRetentionDays { get; set; }
}

/// <summary>One table's rows older than its cutoff: to delete (preview) or deleted (cleanup).</summary>
public sealed class DataMaintenancePreviewItem
{
    public string TableName { get; set; } = string.Empty;
    public int RetentionDays { get; set; }
    /// <summary>
    /// Only rows older than this UTC instant count toward the item.
    /// </summary>
    public DateTime CutoffUtc { get; set; }
    public int RowsToDelete { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// Cleanup preview: one item per table, plus the grand total of rows that would be deleted.
/// </summary>
public sealed class DataMaintenancePreviewResult
{
    public List<DataMaintenancePreviewItem> Items { get; set; } = new();
    public int TotalRowsToDelete { get; set; }
}

/// <summary>
/// Outcome of a cleanup run; the two byte sizes let the caller report how much space was freed.
/// </summary>
public sealed class DataMaintenanceRunResult
{
    public List<DataMaintenancePreviewItem> DeletedByTable { get; set; } = new();
    public int TotalRowsDeleted { get; set; }
    /// <summary>
    /// True only when the database was compacted after the deletes.
    /// </summary>
    public bool VacuumApplied { get; set; }
    public long DatabaseBytesBefore { get; set; }
    public long DatabaseBytesAfter { get; set; }
}

public sealed class ManualBackupResult
{
    public string BackupFilePath { get; set; } = string.Empty;
    public DateTime CreatedAtUtc { get; set; }
    public long FileSizeBytes { get; set; }
}

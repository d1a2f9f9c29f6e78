using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Backup;

public class BackupMetadata
{
    public Guid BackupId { get; set; }
    public BackupType BackupType { get; set; }
    public Guid CompanyId { get; set; }
    public string? CompanyName { get; set; }
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public long FileSize { get; set; }
    public string? Notes { get; set; }
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// Alias of BackupId for code that expects an Id. NotMapped keeps it out of the stored columns.
    /// </summary>
    [NotMapped]
    public Guid Id { get => BackupId; set => BackupId = value; }
}

namespace zendeDex.Services.Backup;

public static class ApplicationConstants
{
    /// <summary>Local backups kept per company when a backup is made from the backup screen.</summary>
    public const int BackupDefaultRetentionCount = 10;
}

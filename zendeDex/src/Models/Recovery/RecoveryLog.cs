namespace zendeDex.Models.Recovery;

/// <summary>
/// One recovery action and its outcome; whether a backup was used and whether data was repaired are
/// recorded separately.
/// </summary>
public class RecoveryLog
{
    public Guid LogId { get; set; }
    public string Action { get; set; } = string.Empty;
    public bool BackupUsed { get; set; }
    public string Details { get; set; } = string.Empty;
    public bool Repaired { get; set; }
    public RecoverySeverity Severity { get; set; }
    public DateTime Timestamp { get; set; }
}

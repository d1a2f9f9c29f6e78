namespace zendeDex.Models.Sync;

/// <summary>An edit lock on a record or one of its fields, held by one user on one device until it expires.</summary>
public class RecordLock
{
    public Guid LockId { get; set; }
    public string EntityName { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;
    public string? FieldName { get; set; }
    public RecordLockType LockType { get; set; } = RecordLockType.Record;
    public string LockedByUserId { get; set; } = string.Empty;
    public string LockedByDeviceId { get; set; } = string.Empty;
    public DateTime LockedAtUtc { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
    public RecordLockStatus Status { get; set; } = RecordLockStatus.Active;
}

public class LockAcquireResult
{
    public bool Granted { get; set; }
    /// <summary>The lock is only known to this device because the lock server could not be reached.</summary>
    public bool IsOfflineMode { get; set; }
    public RecordLock? Lock { get; set; }
    public string? Message { get; set; }
}

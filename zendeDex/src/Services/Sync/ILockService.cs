using zendeDex.Models.Sync;

namespace zendeDex.Services.Sync;

/// <summary>
/// Acquire / renew / release / status / UI lock cache for Record and Field level locks.
/// </summary>
public interface ILockService
{
    /// <summary>Stable per-install device identifier stored in app data.</summary>
    string DeviceId { get; }

    /// <summary>Current user id (from session). Empty when unauthenticated.</summary>
    string CurrentUserId { get; }

    /// <summary>Raised when the cached lock state for a target changes.</summary>
    event EventHandler<RecordLockChangedEventArgs>? LockChanged;

    /// <summary>
    /// Try to acquire a Record (entityId != null, fieldName == null) or Field
    /// (fieldName != null) lock. Returns a result describing success, holder,
    /// override, or error.
    /// </summary>
    /// <param name="companyId">Company tenant id.</param>
    /// <param name="entityName">Entity name, e.g., "Employee".</param>
    /// <param name="entityId">Entity id of the record to lock.</param>
    /// <param name="lockType">Record or Field.</param>
    /// <param name="fieldName">Field name, required for Field locks; null for Record locks.</param>
    /// <param name="requestOverrideIfExpired">If true, an expired lock held by someone else may be taken over.</param>
    /// <param name="cancellationToken">Cancellation.</param>
    /// <returns>Lock acquire outcome.</returns>
    Task<LockAcquireResult> AcquireLockAsync(
        Guid companyId,
        string entityName,
        string entityId,
        RecordLockType lockType = RecordLockType.Record,
        string? fieldName = null,
        bool requestOverrideIfExpired = false,
        CancellationToken cancellationToken = default);

    /// <summary>Renew a previously acquired lock.</summary>
    Task<bool> RenewLockAsync(Guid companyId, Guid lockId, CancellationToken cancellationToken = default);

    /// <summary>Release a previously acquired lock.</summary>
    Task ReleaseLockAsync(Guid companyId, Guid lockId, CancellationToken cancellationToken = default);

    /// <summary>Status query; returns the lock row or null if none exists.</summary>
    Task<RecordLock?> GetStatusAsync(
        Guid companyId,
        string entityName,
        string entityId,
        RecordLockType lockType = RecordLockType.Record,
        string? fieldName = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Quick UI query: true if the current device/user may edit the target without
    /// touching the database (lock acquired by self OR no lock present).
    /// </summary>
    bool CanEdit(Guid companyId, string entityName, string entityId, string? fieldName = null);

    /// <summary>Renew every lock currently held by this device/user.</summary>
    Task RenewAllActiveLocksAsync(CancellationToken cancellationToken = default);

    /// <summary>Release every lock currently held by this device/user.</summary>
    Task ReleaseAllActiveLocksAsync(CancellationToken cancellationToken = default);

    /// <summary>Drop expired entries from the local cache.</summary>
    void PruneExpiredLocalLocks();
}

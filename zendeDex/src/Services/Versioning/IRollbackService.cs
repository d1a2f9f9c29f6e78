using zendeDex.Models.Versioning;

namespace zendeDex.Services.Versioning;

/// <summary>Subset of data replayed by a rollback.</summary>
public enum RollbackScope
{
    /// <summary>
    /// Only Employee needs a target entity id; the other scopes act on the whole company or on a
    /// category.
    /// </summary>
    EntireCompany,
    Employee,
    PayrollBatch,
    SettingsOnly,
}

/// <summary>Scoped rollback of company data to a chosen snapshot.</summary>
public interface IRollbackService
{
    /// <summary>Return warnings for data written after the snapshot that rollback would overwrite.</summary>
    Task<IReadOnlyList<string>> GetPreRollbackSafetyIssuesAsync(
        Guid companyId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Roll back to the chosen snapshot. <paramref name="scope"/> decides which subset of
    /// entities is replayed. <paramref name="targetEntityId"/> is required only for
    /// <see cref="RollbackScope.Employee"/>.
    /// </summary>
    Task<RollbackResult> RollbackAsync(
        Guid companyId,
        Guid snapshotId,
        RollbackScope scope,
        Guid? targetEntityId,
        string userId,
        string deviceId,
        CancellationToken cancellationToken = default);
}

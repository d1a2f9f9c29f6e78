/*
 * Declares creation, listing and payload access for company data snapshots. The six create calls
 * differ only in scope: full company, company, all employees, one employee, one payroll batch, or
 * settings. Each takes a description, a version tag and a creator id. Reading a payload back
 * requires an already-loaded Snapshot.
 */
using zendeDex.Models.Versioning;

namespace zendeDex.Services.Versioning;

public interface ISnapshotService
{
    Task<Snapshot> CreateFullCompanySnapshotAsync(Guid companyId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default);
    Task<Snapshot> CreateCompanySnapshotAsync(Guid companyId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default);
    Task<Snapshot> CreateEmployeesSnapshotAsync(Guid companyId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default);
    Task<Snapshot> CreateEmployeeSnapshotAsync(Guid companyId, Guid employeeId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default);
    Task<Snapshot> CreatePayrollBatchSnapshotAsync(Guid companyId, Guid payrollBatchId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default);
    Task<Snapshot> CreateSettingsSnapshotAsync(Guid companyId, string description, string versionTag, string createdByUserId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<Snapshot>> ListSnapshotsAsync(Guid companyId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Looks up by snapshot id alone, with no companyId, and may return null, so callers check
    /// before passing it to the payload methods.
    /// </summary>
    Task<Snapshot?> GetSnapshotAsync(Guid snapshotId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the snapshot's stored payload as decrypted JSON, as opposed to
    /// BuildCurrentPayloadJsonAsync below.
    /// </summary>
    Task<string> GetDecryptedPayloadJsonAsync(Snapshot snapshot, CancellationToken cancellationToken = default);
    Task<string> BuildCurrentPayloadJsonAsync(Snapshot snapshot, CancellationToken cancellationToken = default);
}

/*
 * Repository contract for e-file submission records: add, update, fetch by id, and list all
 * records or only production ones. Two package queries return how many attempts a package has and
 * whether it already has a production submission, which lets a caller check before sending again.
 */
using zendeDex.Models;

namespace zendeDex.Services.EFile;

public interface IEFileSubmissionRepository
{
    Task AddAsync(EFileSubmissionRecord record, CancellationToken cancellationToken = default);
    Task UpdateAsync(EFileSubmissionRecord record, CancellationToken cancellationToken = default);
    Task<EFileSubmissionRecord?> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<EFileSubmissionRecord>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<EFileSubmissionRecord>> GetProductionAsync(CancellationToken cancellationToken = default);
    Task<int> GetAttemptCountAsync(Guid packageId, CancellationToken cancellationToken = default);
    Task<bool> HasProductionSubmissionForPackageAsync(Guid packageId, CancellationToken cancellationToken = default);
}

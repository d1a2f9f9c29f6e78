/*
 * Append-and-list repository contract for e-file transmission records; it declares no update or
 * lookup by id.
 */
using zendeDex.Models;

namespace zendeDex.Services.EFile;

public interface IEFileTransmissionRepository
{
    Task AddAsync(EFileTransmissionRecord record, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<EFileTransmissionRecord>> GetAllAsync(CancellationToken cancellationToken = default);
}

/*
 * Declares repair of a company from an integrity check result, and creation of a salvaged company
 * from a damaged one, which returns a Guid.
 */
using zendeDex.Models.Recovery;

namespace zendeDex.Services.Recovery;

public interface IAutoRepairService
{
    Task<AutoRepairResult> RepairAsync(Guid companyId, IntegrityCheckResult checkResult, CancellationToken cancellationToken = default);
    Task<Guid> CreateSalvagedCompanyAsync(Guid damagedCompanyId, CancellationToken cancellationToken = default);
}

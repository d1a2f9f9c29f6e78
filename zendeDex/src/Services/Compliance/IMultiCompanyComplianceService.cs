/*
 * Contract for compliance summaries across all companies: one method gets them, the other
 * refreshes and then returns them.
 */
using zendeDex.Models.Compliance;

namespace zendeDex.Services.Compliance;

public interface IMultiCompanyComplianceService
{
    Task<List<MultiCompanyComplianceSummary>> GetAllCompanySummariesAsync(CancellationToken cancellationToken = default);
    Task<List<MultiCompanyComplianceSummary>> RefreshAllCompanySummariesAsync(CancellationToken cancellationToken = default);
}

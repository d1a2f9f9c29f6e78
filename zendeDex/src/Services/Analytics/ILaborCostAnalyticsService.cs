using zendeDex.Models.Analytics;

namespace zendeDex.Services.Analytics;

/// <summary>
/// Labor cost and headcount analytics from posted payroll batches and ledger transactions.
/// </summary>
public interface ILaborCostAnalyticsService
{
    /// <summary>
    /// Filter narrows the company's posted payroll data used for the snapshot.
    /// </summary>
    Task<LaborCostSnapshot> BuildSnapshotAsync(
        Guid companyId,
        LaborCostFilter filter,
        CancellationToken cancellationToken = default);
}

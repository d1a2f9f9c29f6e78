using zendeDex.Models.Liabilities;

namespace zendeDex.Services;

/// <summary>
/// All queries are scoped by company and most by a date range.
/// </summary>
public interface IPayrollLiabilityService
{
    /// <summary>
    /// Loads posted payroll data and calculates the upcoming/overdue liability obligations.
    /// </summary>
    Task<List<PayrollLiabilitySummary>> GetLiabilitiesAsync(Guid companyId, DateRange range, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a read-only list, while GetLiabilitiesAsync returns a mutable List.
    /// </summary>
    Task<IReadOnlyList<PayrollLiabilitySummary>> GetLiabilitySummaryAsync(Guid companyId, DateRange range, CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads the detailed metadata needed for the Review/Detail portion of the modal.
    /// </summary>
    Task<PayrollLiabilityDetail> GetLiabilityDetailAsync(Guid companyId, PayrollLiabilitySummary summary, CancellationToken cancellationToken = default);

    /// <summary>
    /// Loads the Form 941 federal payroll tax liability summary for the given quarter.
    /// </summary>
    Task<PayrollLiabilitySummary> GetForm941QuarterLiabilitySummaryAsync(Guid companyId, int year, int quarter, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the id of the new payment record.
    /// </summary>
    Task<Guid> RecordLiabilityPaymentAsync(
        Guid companyId,
        PayrollLiabilityManualPaymentRecord record,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Records a liability adjustment such as an IRS notice or penalty posting.
    /// </summary>
    Task<Guid> RecordLiabilityAdjustmentAsync(
        Guid companyId,
        PayrollLiabilityAdjustmentRecord record,
        CancellationToken cancellationToken = default);
}

namespace zendeDex.Services;
using zendeDex.Models;

/// <summary>
/// Every query is scoped to one company.
/// </summary>
public interface IPaycheckService
{
    /// <summary>
    /// Returns every paycheck stored for the employee.
    /// </summary>
    Task<IReadOnlyList<Paycheck>> GetByEmployeeAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the checks that belong to one payroll batch.
    /// </summary>
    Task<IReadOnlyList<Paycheck>> GetByBatchAsync(Guid companyId, Guid payrollBatchId, CancellationToken cancellationToken = default);
    /// <summary>Posted checks with <c>PayDate</c> in range (utc dates), calendar inclusive both ends. Optionally include void rows.</summary>
    Task<IReadOnlyList<Paycheck>> GetPostedByPayDateRangeAsync(
        Guid companyId,
        DateTime payDateFromInclusive,
        DateTime payDateToInclusive,
        bool includeVoid,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Adds a paycheck to the given company's data.
    /// </summary>
    Task AddAsync(Guid companyId, Paycheck paycheck, CancellationToken cancellationToken = default);
    /// <summary>
    /// Adds a whole batch in one call.
    /// </summary>
    Task AddRangeAsync(Guid companyId, IReadOnlyList<Paycheck> paychecks, CancellationToken cancellationToken = default);
    /// <summary>
    /// Use ApplyPostedPaycheckDateCorrectionAsync for date changes, because it also recomputes
    /// taxes.
    /// </summary>
    Task UpdateAsync(Guid companyId, Paycheck paycheck, CancellationToken cancellationToken = default);
    /// <summary>
    /// A plain delete; it does not perform the balance and tax adjustments done by the correction
    /// path.
    /// </summary>
    Task DeleteAsync(Guid companyId, Guid paycheckId, CancellationToken cancellationToken = default);

    /// <summary>
    /// taxYear limits the sum to one year and payDate marks the cutoff inside it.
    /// </summary>
    Task<decimal> GetGrossYtdAsync(Guid companyId, Guid employeeId, int taxYear,
        DateTime payDate, CancellationToken cancellationToken = default);

    /// <summary>
    /// YTD taxable wages, federal income tax withheld, and supplemental-paycheck count for the given
    /// employee and tax year, summed against posted paychecks dated <em>before</em> <paramref name="payDate"/>.
    /// These figures feed the Pub 15-T annualizer.
    /// </summary>
    Task<(decimal FederalTaxableWagesYtd, decimal FicaTaxableWagesYtd, int PriorPaycheckCount)>
        GetTaxableWagesYtdSnapshotAsync(Guid companyId, Guid employeeId, int taxYear, DateTime payDate,
            CancellationToken cancellationToken = default);

    /// <summary>
    /// YTD federal supplemental-wages-paid amounts for the given employee, tax year, before
    /// <paramref name="payDate"/>. Used for Pub 15-T "Additional Tax" flat-rate cap: total
    /// supplemental wages should not exceed $1,000,000, otherwise the paycheck should use the
    /// aggregate supplemental method.
    /// </summary>
    Task<decimal> GetSupplementalWagesYtdAsync(Guid companyId, Guid employeeId, int taxYear, DateTime payDate,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Outstanding (unapplied) third-party sick pay amounts for the company, keyed by tax type.
    /// Used to populate the deferral banner on the calculator, run-preview, and review screens.
    /// </summary>
    Task<(decimal Federal, decimal State, decimal SocialSecurity, decimal Medicare)>
        GetOutstandingTaxDeferralTotalsAsync(
            Guid companyId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Outstanding (unapplied) third-party sick pay amounts for multiple employees, keyed by employee ID.
    /// Returns a dictionary mapping each employee ID to a tuple of their outstanding amounts by tax type.
    /// Used to populate batch preview banners with per-employee deferral detail.
    /// </summary>
    Task<Dictionary<Guid, (decimal Federal, decimal State, decimal SocialSecurity, decimal Medicare)>> GetOutstandingTaxDeferralsByEmployeesAsync(
        Guid companyId, IReadOnlyCollection<Guid> employeeIds, CancellationToken cancellationToken = default);

    /// <summary>YTD withholding-paid minus FIT calculated. Can be positive (over-withheld) or negative.</summary>
    Task<decimal> GetFederalIncomeTaxCarryforwardTotalAsync(
        Guid companyId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Amounts by employee matching GetFederalIncomeTaxCarryforwardTotalAsync; a value can be
    /// negative when tax was under-withheld.
    /// </summary>
    Task<Dictionary<Guid, decimal>> GetFederalIncomeTaxCarryforwardByEmployeesAsync(
        Guid companyId, IReadOnlyCollection<Guid> employeeIds,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// QuickBooks-style correction: updates paycheck <c>PayDate</c> and stub <c>PayPeriodStart</c>/<c>PayPeriodEnd</c>,
    /// recomputes federal tax for the new date (with YTD excluding this row), re-syncs employer payroll taxes,
    /// adjusts checking balance when net pay changes, and writes an audit line. The working date range is required
    /// for display int stubs; pass the paycheck’s original period endpoints when only pay date changes.
    /// With <paramref name="applyToEntirePayrollBatch"/>, updates every check sharing <paramref name="paycheckId"/>’s
    /// payroll batch using the same dates (<c>PayPeriodStart</c>/<c>PayPeriodEnd</c>/<c>PayDate</c>); non-regular batch
    /// types (bonus, raise, manual, etc.) synchronize dates only—gross edits stay single-paycheck.
    /// </summary>
    Task<PaycheckDateCorrectionResult> ApplyPostedPaycheckDateCorrectionAsync(
        Guid companyId,
        Guid paycheckId,
        DateTime periodStart,
        DateTime periodEnd,
        DateTime payDate,
        bool applyToEntirePayrollBatch,
        CancellationToken cancellationToken = default);
}

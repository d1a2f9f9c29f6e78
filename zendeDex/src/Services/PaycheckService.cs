/*
 * Reads and writes paycheck rows and payroll tax deferral balances for one company per call,
 * opening a fresh database context from the factory for that company and disposing it when the
 * method ends. Read methods query without change tracking and return materialized lists or sums,
 * while write methods add, update or remove entities and then save once. The year-to-date helpers
 * share one filter: same employee, pay date in the tax year and strictly before the given pay
 * date, and not void. The date-correction method checks the paycheck and its batch, rewrites
 * period and pay dates, and returns the affected employees and calendar years.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services;

public class PaycheckService : IPaycheckService
{
    /// <summary>
    /// Only shared state; every method asks it for a new context keyed by companyId, so no context
    /// outlives a single call.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbFactory;

    public PaycheckService(ICompanyDbContextFactory companyDbFactory)
    {
        _companyDbFactory = companyDbFactory;
    }

    public async Task<IReadOnlyList<Paycheck>> GetByEmployeeAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Newest pay date comes first; paychecks with equal pay dates have no defined order among
        // themselves.
        return await db.Paychecks.AsNoTracking()
            .Where(p => p.EmployeeId == employeeId)
            .OrderByDescending(p => p.PayDate)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Paycheck>> GetByBatchAsync(Guid companyId, Guid payrollBatchId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Sorted by check number, then pay date.
        return await db.Paychecks.AsNoTracking()
            .Where(p => p.PayrollBatchId == payrollBatchId)
            .OrderBy(p => p.CheckNumber)
            .ThenBy(p => p.PayDate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Posted paychecks only, by pay date range. Set <paramref name="includeVoid"/> to include voided checks.
    /// </summary>
    public async Task<IReadOnlyList<Paycheck>> GetPostedByPayDateRangeAsync(
        Guid companyId,
        DateTime payDateFromInclusive,
        DateTime payDateToInclusive,
        bool includeVoid,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // Times are dropped and a reversed range is swapped, so callers may pass the ends in
        // either order.
        var from = payDateFromInclusive.Date;
        var to = payDateToInclusive.Date;
        if (from > to) (from, to) = (to, from);
        // An exclusive next-day bound keeps every time of day on the last date; a range from day D
        // to day D covers midnight of D up to, but not including, midnight of D+1.
        var toExclusive = to.AddDays(1);

        // Here "posted" means the paycheck belongs to a payroll batch, that is, PayrollBatchId is
        // set.
        var query = db.Paychecks.AsNoTracking()
            .Where(p =>
                p.PayrollBatchId != null &&
                p.PayDate >= from &&
                p.PayDate < toExclusive);

        // The void filter is added only when voids are excluded; otherwise voided checks come back
        // mixed in by date.
        if (!includeVoid)
            query = query.Where(p => !p.IsVoid);

        return await query
            .OrderBy(p => p.PayDate)
            .ThenBy(p => p.EmployeeId)
            .ThenBy(p => p.CheckNumber)
            .ToListAsync(cancellationToken);
    }

    public async Task AddAsync(Guid companyId, Paycheck paycheck, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        db.Paychecks.Add(paycheck);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task AddRangeAsync(Guid companyId, IReadOnlyList<Paycheck> paychecks, CancellationToken cancellationToken = default)
    {
        // An empty list returns before any context is created, so nothing is saved.
        if (paychecks.Count == 0) return;
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        db.Paychecks.AddRange(paychecks);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task UpdateAsync(Guid companyId, Paycheck paycheck, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Update attaches the detached entity and marks all of its properties modified, so every
        // column is written from the passed object, not just changed ones.
        db.Paychecks.Update(paycheck);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task DeleteAsync(Guid companyId, Guid paycheckId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Loaded with tracking because Remove needs a tracked entity; an unknown id silently does
        // nothing.
        var row = await db.Paychecks.FirstOrDefaultAsync(p => p.Id == paycheckId, cancellationToken);
        if (row is null) return;
        db.Paychecks.Remove(row);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task<decimal> GetGrossYtdAsync(
        Guid companyId,
        Guid employeeId,
        int taxYear,
        DateTime payDate,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // payDate is compared as given, without truncation, and the comparison is strict, so
        // paychecks dated exactly at payDate are left out of the total.
        var grossList = await db.Paychecks.AsNoTracking()
            .Where(p =>
                p.EmployeeId == employeeId &&
                p.PayDate.Year == taxYear &&
                p.PayDate < payDate &&
                !p.IsVoid)
            .Select(p => p.GrossPay)
            .ToListAsync(cancellationToken);

        // Summed in memory after fetching; no rows gives 0, and unlike the sibling methods this
        // total is neither rounded nor clamped.
        return grossList.Sum();
    }

    /// <summary>
    /// Returns taxable wages YTD and paycheck count for the same year up to pay date (exclusive).
    /// </summary>
    public async Task<(decimal FederalTaxableWagesYtd, decimal FicaTaxableWagesYtd, int PriorPaycheckCount)> GetTaxableWagesYtdSnapshotAsync(
        Guid companyId,
        Guid employeeId,
        int taxYear,
        DateTime payDate,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Full rows are loaded because the taxable-wage helpers take the whole paycheck, not a
        // single column.
        var prior = await db.Paychecks.AsNoTracking()
            .Where(p =>
                p.EmployeeId == employeeId &&
                p.PayDate.Year == taxYear &&
                p.PayDate < payDate &&
                !p.IsVoid)
            .ToListAsync(cancellationToken);

        var federalTaxableYtd = 0m;
        var ficaTaxableYtd = 0m;
        foreach (var p in prior)
        {
            federalTaxableYtd += Services.Benefits.PaycheckTaxableWageHelper.FederalTaxableWages(p);
            ficaTaxableYtd += Services.Benefits.PaycheckTaxableWageHelper.FicaTaxableWages(p);
        }

        // Each total is rounded once after summing, not per paycheck; the count is the number of
        // non-void prior paychecks in the year.
        return (Round2(federalTaxableYtd), Round2(ficaTaxableYtd), prior.Count);
    }

    /// <summary>
    /// Supplemental/bonus wage amounts YTD for the same year up to pay date (exclusive).
    /// </summary>
    public async Task<decimal> GetSupplementalWagesYtdAsync(
        Guid companyId,
        Guid employeeId,
        int taxYear,
        DateTime payDate,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var supplementalList = await db.Paychecks.AsNoTracking()
            .Where(p =>
                p.EmployeeId == employeeId &&
                p.PayDate.Year == taxYear &&
                p.PayDate < payDate &&
                !p.IsVoid)
            .Select(p => p.SupplementalWagesAmount)
            .ToListAsync(cancellationToken);

        var supplementalYtd = supplementalList.Sum();
        // A net negative supplemental total is reported as 0 before rounding.
        return Round2(Math.Max(0m, supplementalYtd));
    }

    public async Task<Dictionary<Guid, (decimal Federal, decimal State, decimal SocialSecurity, decimal Medicare)>>
        GetOutstandingTaxDeferralsByEmployeesAsync(
            Guid companyId,
            IReadOnlyCollection<Guid> employeeIds,
            CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Employees with no matching rows are absent from the returned dictionary rather than
        // mapped to zeros; an empty id list yields an empty dictionary.
        var rows = await db.PayrollTaxDeferralBalances.AsNoTracking()
            .Where(x => employeeIds.Contains(x.EmployeeId) &&
                        (x.TaxType == "Federal" ||
                         x.TaxType == "State" ||
                         x.TaxType == "SocialSecurity" ||
                         x.TaxType == "Medicare"))
            .ToListAsync(cancellationToken);

        return rows
            .GroupBy(x => x.EmployeeId)
            .ToDictionary(
                g => g.Key,
                g =>
                {
                    // Each tax type is summed per employee and then floored at zero; rows of 100
                    // and -150 net to -50 and report 0.
                    var federal = Math.Max(0m, g.Where(x => string.Equals(x.TaxType, "Federal", StringComparison.OrdinalIgnoreCase)).Sum(x => x.OutstandingAmount));
                    var state = Math.Max(0m, g.Where(x => string.Equals(x.TaxType, "State", StringComparison.OrdinalIgnoreCase)).Sum(x => x.OutstandingAmount));
                    var ss = Math.Max(0m, g.Where(x => string.Equals(x.TaxType, "SocialSecurity", StringComparison.OrdinalIgnoreCase)).Sum(x => x.OutstandingAmount));
                    var medicare = Math.Max(0m, g.Where(x => string.Equals(x.TaxType, "Medicare", StringComparison.OrdinalIgnoreCase)).Sum(x => x.OutstandingAmount));
                    return (federal, state, ss, medicare);
                });
    }

    public async Task<(decimal Federal, decimal State, decimal SocialSecurity, decimal Medicare)>
        GetOutstandingTaxDeferralTotalsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Every deferral row for the company is loaded and filtered in memory case-insensitively,
        // so a type stored as "federal" counts here but would not match the exact-string filter of
        // the per-employee query.
        var rows = await db.PayrollTaxDeferralBalances.AsNoTracking().ToListAsync(cancellationToken);
        var federal = rows.Where(x => string.Equals(x.TaxType, "Federal", StringComparison.OrdinalIgnoreCase)).Sum(x => x.OutstandingAmount);
        var state = rows.Where(x => string.Equals(x.TaxType, "State", StringComparison.OrdinalIgnoreCase)).Sum(x => x.OutstandingAmount);
        var ss = rows.Where(x => string.Equals(x.TaxType, "SocialSecurity", StringComparison.OrdinalIgnoreCase)).Sum(x => x.OutstandingAmount);
        var medicare = rows.Where(x => string.Equals(x.TaxType, "Medicare", StringComparison.OrdinalIgnoreCase)).Sum(x => x.OutstandingAmount);
        return (
            Math.Max(0m, federal),
            Math.Max(0m, state),
            Math.Max(0m, ss),
            Math.Max(0m, medicare));
    }

    public async Task<Dictionary<Guid, decimal>> GetFederalIncomeTaxCarryforwardByEmployeesAsync(
        Guid companyId,
        IReadOnlyCollection<Guid> employeeIds,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // The carryforward uses its own TaxType value, so it never mixes into the four-type
        // deferral results above.
        var rows = await db.PayrollTaxDeferralBalances.AsNoTracking()
            .Where(x => employeeIds.Contains(x.EmployeeId) && x.TaxType == "FederalCf")
            .ToListAsync(cancellationToken);
        return rows
            .GroupBy(x => x.EmployeeId)
            .ToDictionary(g => g.Key, g => Math.Max(0m, Round2(g.Sum(x => x.OutstandingAmount))));
    }

    public async Task<decimal> GetFederalIncomeTaxCarryforwardTotalAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var values = await db.PayrollTaxDeferralBalances.AsNoTracking()
            .Where(x => x.TaxType == "FederalCf")
            .Select(x => x.OutstandingAmount)
            .ToListAsync(cancellationToken);
        // Same round-then-floor rule as the per-employee version, across all employees in the
        // company.
        return Math.Max(0m, Round2(values.Sum()));
    }

    public async Task<PaycheckDateCorrectionResult> ApplyPostedPaycheckDateCorrectionAsync(
        Guid companyId,
        Guid paycheckId,
        DateTime periodStart,
        DateTime periodEnd,
        DateTime payDate,
        bool applyToEntirePayrollBatch,
        CancellationToken cancellationToken = default)
    {
        // Inputs are reduced to dates before checking; the pay date is checked only against the
        // period start, so it may fall after the period end.
        var newStart = periodStart.Date;
        var newEnd = periodEnd.Date;
        var newPay = payDate.Date;
        if (newEnd < newStart)
            throw new ArgumentException("Period end cannot be earlier than period start.");
        if (newPay < newStart)
            throw new ArgumentException("Pay date cannot be earlier than pay period start.");

        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // Tracked load, so edits to this entity are written by the later SaveChanges.
        var target = await db.Paychecks.FirstOrDefaultAsync(p => p.Id == paycheckId, cancellationToken);
        if (target == null)
            throw new InvalidOperationException("Paycheck not found.");
        // Guards run in order: must exist, be in a batch, not be void, and not be a correction
        // paycheck.
        if (target.PayrollBatchId == null)
            throw new InvalidOperationException("Only posted paychecks can receive a date correction.");
        if (target.IsVoid)
            throw new InvalidOperationException("Cannot correct dates on a voided paycheck.");
        if (target.IsCorrection)
            throw new InvalidOperationException("Date correction applies to original posted paychecks only.");

        var batchId = target.PayrollBatchId.Value;
        var batch = await db.PayrollBatches.FirstOrDefaultAsync(b => b.BatchId == batchId, cancellationToken);
        if (batch == null)
            throw new InvalidOperationException("Payroll batch not found.");
        if (batch.IsCorrectionBatch)
            throw new InvalidOperationException("Date correction is not supported on correction batches.");
        if (batch.Status == PayrollBatchStatus.Reversed)
            throw new InvalidOperationException("Cannot change dates on a reversed payroll batch.");
        // After the reversed check, only Finalized or Printed batches get through; any other
        // status is rejected.
        if (batch.Status is not (PayrollBatchStatus.Finalized or PayrollBatchStatus.Printed))
            throw new InvalidOperationException(
                "Date correction is only allowed for finalized or printed payroll runs.");

        // Collects both the old and new years of every changed date.
        var yearSet = new HashSet<int>();

        List<Paycheck> affected;
        if (applyToEntirePayrollBatch)
        {
            // Tracked query of the batch's non-void, non-correction paychecks; the target passed
            // the same checks, so it is among them.
            affected = await db.Paychecks
                .Where(p =>
                    p.PayrollBatchId == batchId &&
                    !p.IsVoid &&
                    !p.IsCorrection)
                .ToListAsync(cancellationToken);

            // Kept as a guard although the target itself should satisfy this filter.
            if (affected.Count == 0)
                throw new InvalidOperationException("No posted paychecks found in this batch.");

            foreach (var p in affected)
            {
                // Old years are captured before the dates are overwritten; an old period starting
                // in one year and paid in the next adds both years.
                yearSet.UnionWith(new[] { p.PayDate.Year, p.PeriodStart.Year, p.PeriodEnd.Year });
                p.PeriodStart = newStart;
                p.PeriodEnd = newEnd;
                p.PayDate = newPay;
            }

            // Batch header dates change only in whole-batch mode; correcting a single paycheck
            // leaves the batch dates as they were.
            batch.PayPeriodStart = newStart;
            batch.PayPeriodEnd = newEnd;
            batch.PayDate = newPay;
        }
        else
        {
            affected = [target];

            yearSet.UnionWith(new[]
            {
                target.PayDate.Year,
                target.PeriodStart.Year,
                target.PeriodEnd.Year
            });

            target.PeriodStart = newStart;
            target.PeriodEnd = newEnd;
            target.PayDate = newPay;
        }

        // New years are added, so a move across a year boundary reports both the year left and the
        // year entered.
        yearSet.UnionWith(new[] { newStart.Year, newEnd.Year, newPay.Year });

        // Distinct ids, since a batch may hold several paychecks for one employee.
        var employeeIds = affected.Select(p => p.EmployeeId).Distinct().ToList();

        // One SaveChanges writes the paycheck and batch edits together, after all validation has
        // passed.
        await db.SaveChangesAsync(cancellationToken);

        // Years are returned in ascending order.
        return new PaycheckDateCorrectionResult(employeeIds, yearSet.OrderBy(y => y).ToList());
    }

    /// <summary>
    /// Midpoints round away from zero: 0.125 becomes 0.13 and -0.125 becomes -0.13.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}

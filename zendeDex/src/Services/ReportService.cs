/*
 * Builds payroll tax report figures from one company's paychecks: quarterly federal (941-style),
 * annual FUTA (940-style), and state period and annual totals (NC-5 and NC-3 style). Each public
 * method opens its own context from the factory, loads paychecks that are not void and belong to a
 * payroll batch within a pay-date range, and sums them into a report object. The quarterly report
 * also fetches the year's Social Security wage base, caps SS wages using each employee's
 * year-to-date paychecks, and then may add monthly lines from accrual rows. Money figures are
 * rounded half away from zero to cents; no mutable state is shared between calls.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Models.Reports;
using zendeDex.Services.Benefits;
using zendeDex.Services.Payroll;

namespace zendeDex.Services;

public class ReportService : IReportService
{
    /// <summary>
    /// Yields a context bound to one company id; every method disposes its context through await
    /// using.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbFactory;
    /// <summary>
    /// Read only by GenerateForm941Async, to get the Social Security wage base for the report year.
    /// </summary>
    private readonly ITaxTableReader _taxTableReader;

    public ReportService(ICompanyDbContextFactory companyDbFactory, ITaxTableReader taxTableReader)
    {
        _companyDbFactory = companyDbFactory;
        _taxTableReader = taxTableReader;
    }

    /// <summary>
    /// Returns distinct pay-date years, newest first, so paychecks spread over two years list the
    /// later year before the earlier one.
    /// </summary>
    public async Task<IReadOnlyList<int>> GetAvailableReportYearsAsync(
        Guid companyId, CancellationToken cancellationToken = default)
    {
        // Pull distinct years from paychecks that have been posted (non-void).
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // The PayrollBatchId != null test keeps only paychecks attached to a batch; every report
        // in this class applies the same filter.
        var years = await db.Paychecks.AsNoTracking()
            .Where(p => !p.IsVoid && p.PayrollBatchId != null)
            .Select(p => p.PayDate.Year)
            .Distinct()
            .OrderByDescending(y => y)
            .ToListAsync(cancellationToken);

        // Always return at least the current year so the picker isn't empty.
        return years.Count > 0 ? years : new[] { DateTime.Today.Year };
    }

    public async Task<Form941Report> GenerateForm941Async(
        Guid companyId, int year, int quarter, CancellationToken cancellationToken = default)
    {
        // Checked before building the range, since quarter 5 would yield month 13 and fail inside
        // the DateTime constructor with a less specific message.
        if (quarter < 1 || quarter > 4)
            throw new ArgumentOutOfRangeException(nameof(quarter), "Quarter must be 1–4.");

        var (qStart, qEnd) = GetCalendarQuarterRange(year, quarter);

        var config = await _taxTableReader.GetFederalConfigAsync(year, cancellationToken);
        // When the reader returns no config, the fallback constant below is used as the cap.
        var ssWageBase = config?.SocialSecurityWageBase ?? DefaultSsWageBase;

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Both bounds are inclusive and compared against PayDate.Date, so paychecks at any time on
        // the quarter's last day are counted.
        var paychecks = await db.Paychecks.AsNoTracking()
            .Where(p => !p.IsVoid
                     && p.PayrollBatchId != null
                     && p.PayDate.Date >= qStart
                     && p.PayDate.Date <= qEnd)
            .ToListAsync(cancellationToken);

        var totalWages = PayrollFicaWageTotals.SumFederalTaxableWages(paychecks);
        var federalWithholding = paychecks.Sum(p => p.FederalWithholding);
        // Counts each employee once no matter how many paychecks they received in the quarter.
        var employeeCount = paychecks.Select(p => p.EmployeeId).Distinct().Count();

        // SS wages: sum capped SS taxable wages for paychecks paid in this quarter.
        var ssWages = await SumQuarterSocialSecurityWagesAsync(db, year, qStart, qEnd, ssWageBase, cancellationToken);
        // The rate covers both employee and employer shares, so 1,000.00 of capped wages gives
        // 124.00.
        var ssTax = Round2(ssWages * Form941SocialSecurityCombinedRate);

        // Medicare wages have no cap: per-paycheck amounts are summed and rounded, so 1,000.00
        // gives 29.00 of tax.
        var mediWages = Round2(paychecks.Sum(PaycheckTaxableWageHelper.FicaTaxableWages));
        var mediTax = Round2(mediWages * Form941MedicareCombinedRate);

        // Withholding is still unrounded here while both FICA taxes are already rounded; the sum
        // is rounded once when stored.
        var totalLiability = federalWithholding + ssTax + mediTax + 0m;

        var report = new Form941Report
        {
            Quarter = quarter,
            Year = year,
            NumberOfEmployees = employeeCount,
            TotalWages = Round2(totalWages),
            FederalWithholding = Round2(federalWithholding),
            SocialSecurityWages = Round2(ssWages),
            SocialSecurityTax = ssTax,
            MedicareWages = mediWages,
            MedicareTax = mediTax,
            Adjustments = 0m,
            TotalTaxLiability = Round2(totalLiability)
        };

        // Runs after the report is built and only sets the monthly fields, leaving the quarter
        // totals as computed above.
        await TryPopulateMonthly941FromAccrualsAsync(db, companyId, year, quarter, report, cancellationToken);

        return report;
    }

    /// <summary>
    /// When <see cref="PayrollTaxLiabilityAccrual"/> rows exist for this quarter, fills monthly 941-style
    /// lines (calendar month order within the quarter). No-op if the company never posted with accrual INSERTs.
    /// </summary>
    private static async Task TryPopulateMonthly941FromAccrualsAsync(
        CompanyDbContext db,
        Guid companyId,
        int year,
        int quarter,
        Form941Report report,
        CancellationToken cancellationToken)
    {
        try
        {
            var rows = await db.PayrollTaxLiabilityAccruals.AsNoTracking()
                .Where(a => a.CompanyId == companyId && a.TaxYear == year && a.TaxQuarter == quarter)
                .ToListAsync(cancellationToken);
            if (rows.Count == 0)
                return;

            // Quarter 3 gives start month 7, so the loop covers months 7, 8 and 9.
            var startMonth = (quarter - 1) * 3 + 1;
            // Set only after at least one accrual row is found for the quarter.
            report.HasAccrualBasedMonthly941 = true;
            for (var j = 0; j < 3; j++)
            {
                var month = startMonth + j;
                // Rows whose LiabilityMonth lies outside the quarter's three months fall in no
                // bucket and are ignored.
                var bucket = rows.Where(a => a.LiabilityMonth == month).ToList();
                // The total rounds the combined sum, so it can differ by a cent from the two
                // parts: withholding 0.005 and FICA 0.005 round to 0.01 each, but the total rounds
                // to 0.01.
                var lineTotal = Round2(bucket.Sum(a => a.FederalWithholding + a.Form941SocialSecurityTax + a.Form941MedicareTax));
                var lineWithholding = Round2(bucket.Sum(a => a.FederalWithholding));
                var lineForm941Fica = Round2(bucket.Sum(a => a.Form941SocialSecurityTax + a.Form941MedicareTax));
                // The month name depends on the current culture of the running thread.
                var monthLabel = new DateTime(year, month, 1).ToString("MMMM yyyy", System.Globalization.CultureInfo.CurrentCulture);
                // Index j maps to the first, second or third month field set in calendar order.
                switch (j)
                {
                    case 0:
                        report.Form941AccrualMonth1Label = monthLabel;
                        report.Form941AccrualMonth1Amount = lineTotal;
                        report.Form941AccrualMonth1FederalWithholding = lineWithholding;
                        report.Form941AccrualMonth1Form941Fica = lineForm941Fica;
                        break;
                    case 1:
                        report.Form941AccrualMonth2Label = monthLabel;
                        report.Form941AccrualMonth2Amount = lineTotal;
                        report.Form941AccrualMonth2FederalWithholding = lineWithholding;
                        report.Form941AccrualMonth2Form941Fica = lineForm941Fica;
                        break;
                    case 2:
                        report.Form941AccrualMonth3Label = monthLabel;
                        report.Form941AccrualMonth3Amount = lineTotal;
                        report.Form941AccrualMonth3FederalWithholding = lineWithholding;
                        report.Form941AccrualMonth3Form941Fica = lineForm941Fica;
                        break;
                }
            }
        }
        catch
        {
            // Older company databases may not have the accrual table until migrated / new post.
        }
    }

    /// <summary>
    /// Loads every paycheck from the start of the year up to the quarter end, not just the quarter,
    /// so each employee's earlier wages are available to the capping helper along with the
    /// quarter's own paychecks.
    /// </summary>
    private static async Task<decimal> SumQuarterSocialSecurityWagesAsync(
        CompanyDbContext db, int year, DateTime quarterStart, DateTime quarterEnd,
        decimal ssWageBase, CancellationToken cancellationToken)
    {
        var paychecks = await db.Paychecks.AsNoTracking()
            .Where(p => !p.IsVoid
                     && p.PayrollBatchId != null
                     && p.PayDate.Year == year
                     && p.PayDate.Date <= quarterEnd)
            .OrderBy(p => p.PayDate).ThenBy(p => p.Id)
            .ToListAsync(cancellationToken);

        decimal total = 0m;
        foreach (var group in paychecks.GroupBy(p => p.EmployeeId))
        {
            // GroupBy keeps source order, so this repeats the query's pay date then id order
            // within each employee.
            var sorted = group.OrderBy(p => p.PayDate).ThenBy(p => p.Id).ToList();
            total += PayrollFicaWageTotals.SumCappedSocialSecurityWagesInPayDateRange(
                sorted, quarterStart, quarterEnd, ssWageBase);
        }
        return total;
    }

    public async Task<Form940Report> GenerateForm940Async(
        Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var yearStart = new DateTime(year, 1, 1);
        var yearEnd = new DateTime(year, 12, 31);

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var paychecks = await db.Paychecks.AsNoTracking()
            .Where(p => !p.IsVoid
                     && p.PayrollBatchId != null
                     && p.PayDate.Date >= yearStart
                     && p.PayDate.Date <= yearEnd)
            .OrderBy(p => p.PayDate).ThenBy(p => p.Id)
            .ToListAsync(cancellationToken);

        // Per-employee FUTA cap: 0.6% of $7,000 = $42 per employee for the year.
        var yearlyTaxedPerEmployee = new Dictionary<Guid, decimal>();
        decimal totalFutaWages = 0m;
        // Paychecks run in pay date then id order, so the earliest ones use up the cap: gross
        // 5,000 then 4,000 gives 5,000 plus min(4,000, 2,000), totalling 7,000 and 42.00 of tax.
        foreach (var p in paychecks)
        {
            var alreadyTaxed = yearlyTaxedPerEmployee.GetValueOrDefault(p.EmployeeId);
            // Math.Max keeps the remaining cap at zero once an employee has reached the base.
            var remainingCap = Math.Max(0m, FutaWageBasePerEmployee - alreadyTaxed);
            var thisTaxable = Math.Min(p.GrossPay, remainingCap);
            yearlyTaxedPerEmployee[p.EmployeeId] = alreadyTaxed + thisTaxable;
            totalFutaWages += thisTaxable;
        }

        var futaTax = Round2(totalFutaWages * FutaRate);
        // Credit reduction only applies to multistate employers in nonparticipating states
        // or employers with delinquent state unemployment taxes. Most employers get $0.
        var creditReduction = 0m;
        // With the reduction fixed at zero, the total due equals the FUTA tax.
        var totalDue = Round2(futaTax - creditReduction);

        return new Form940Report
        {
            Year = year,
            TotalFUTAWages = Round2(totalFutaWages),
            FUTATaxRate = FutaRate,
            FUTATax = futaTax,
            CreditReduction = creditReduction,
            TotalDue = totalDue
        };
    }

    /// <summary>
    /// Sums gross pay and state withholding over a month or quarter chosen by the period; the
    /// ordering does not affect the sums.
    /// </summary>
    public async Task<Nc5Report> GenerateNc5Async(
        Guid companyId, int year, Nc5Period period, CancellationToken cancellationToken = default)
    {
        var (start, end, label) = ResolveNc5Range(year, period);

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var paychecks = await db.Paychecks.AsNoTracking()
            .Where(p => !p.IsVoid
                     && p.PayrollBatchId != null
                     && p.PayDate.Date >= start
                     && p.PayDate.Date <= end)
            .OrderBy(p => p.PayDate).ThenBy(p => p.Id)
            .ToListAsync(cancellationToken);

        var totalWages = paychecks.Sum(p => p.GrossPay);
        var totalWh = paychecks.Sum(p => p.StateWithholding);
        var empCount = paychecks.Select(p => p.EmployeeId).Distinct().Count();

        return new Nc5Report
        {
            PeriodLabel = label,
            StartDate = start,
            EndDate = end,
            TotalWages = Round2(totalWages),
            TotalStateWithholding = Round2(totalWh),
            EmployeeCount = empCount
        };
    }

    /// <summary>
    /// Annual counterpart of the state period report, summing the same fields over the whole
    /// calendar year.
    /// </summary>
    public async Task<Nc3Report> GenerateNc3Async(
        Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var yearStart = new DateTime(year, 1, 1);
        var yearEnd = new DateTime(year, 12, 31);

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var paychecks = await db.Paychecks.AsNoTracking()
            .Where(p => !p.IsVoid
                     && p.PayrollBatchId != null
                     && p.PayDate.Date >= yearStart
                     && p.PayDate.Date <= yearEnd)
            .ToListAsync(cancellationToken);

        return new Nc3Report
        {
            Year = year,
            TotalStateWithholding = Round2(paychecks.Sum(p => p.StateWithholding)),
            TotalWages = Round2(paychecks.Sum(p => p.GrossPay)),
            EmployeeCount = paychecks.Select(p => p.EmployeeId).Distinct().Count()
        };
    }

    // ── Period helpers ──
    private static (DateTime start, DateTime end) GetCalendarQuarterRange(int year, int quarter)
    {
        // Quarter 2 gives start month 4; adding three months and subtracting a day lands on the
        // last day of month 6 whatever its length.
        var startMonth = (quarter - 1) * 3 + 1;
        var start = new DateTime(year, startMonth, 1);
        var end = start.AddMonths(3).AddDays(-1);
        return (start, end);
    }

    /// <summary>
    /// Any kind other than Month, including unknown values, is handled as a quarter.
    /// </summary>
    private static (DateTime start, DateTime end, string label) ResolveNc5Range(int year, Nc5Period period)
    {
        switch (period.Kind)
        {
            case Nc5PeriodKind.Month:
            {
                // The index is validated before the DateTime constructor sees it, so an
                // out-of-range month fails with this message.
                if (period.Index is < 1 or > 12)
                    throw new ArgumentOutOfRangeException(nameof(period), "Month index must be 1–12.");
                var start = new DateTime(year, period.Index, 1);
                var end = start.AddMonths(1).AddDays(-1);
                return (start, end, $"{start:MMMM} {year}");
            }
            case Nc5PeriodKind.Quarter:
            default:
            {
                if (period.Index is < 1 or > 4)
                    throw new ArgumentOutOfRangeException(nameof(period), "Quarter index must be 1–4.");
                var (qs, qe) = GetCalendarQuarterRange(year, period.Index);
                // The label looks like "Q2 <year> (Apr–Jun)", with month abbreviations in the
                // current culture.
                return (qs, qe, $"Q{period.Index} {year} ({qs:MMM}–{qe:MMM})");
            }
        }
    }

    // ── Rounding ──
    private static decimal Round2(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    // ── Rates ──
    private const decimal FutaRate = 0.006m;
    /// <summary>
    /// The per-employee yearly FUTA wage base; with the rate above an employee's tax tops out at
    /// 42.00.
    /// </summary>
    private const decimal FutaWageBasePerEmployee = 7000m;
    /// <summary>
    /// Used only when the tax table reader returns no federal config for the year.
    /// </summary>
    private static readonly decimal DefaultSsWageBase = 168600m;
    /// <summary>
    /// Twice 0.062, the employee and employer shares together.
    /// </summary>
    private const decimal Form941SocialSecurityCombinedRate = 0.124m;
    /// <summary>
    /// Twice 0.0145, the employee and employer Medicare shares together.
    /// </summary>
    private const decimal Form941MedicareCombinedRate = 0.029m;
}

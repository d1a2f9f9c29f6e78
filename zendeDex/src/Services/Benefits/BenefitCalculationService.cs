/*
 * Stores a company's benefit plans and employee enrollments in that company's database, writes an
 * audit entry after each save or delete, and works out per-paycheck benefit deductions. For a
 * calculation it loads the active plans and the enrollments in force on the pay date, and sums
 * each enrollment's employee contributions for the calendar year so far. It then prices the
 * employee and employer amounts as a percent of gross or a fixed amount, and caps the employee
 * amount by an annual limit. Recording a payroll batch replaces that batch's stored transactions
 * with freshly calculated ones, leaving the batch's own earlier rows out of the year-to-date
 * totals. Limits of the Irs kind come from a JSON file read once, on first use, per instance.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Benefits;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace zendeDex.Services.Benefits;

/// <summary>
/// Service for calculating benefit deductions (pre-tax and post-tax)
/// during payroll processing.
/// </summary>
public sealed class BenefitCalculationService : IBenefitCalculationService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ICompanyService _companyService;
    private readonly IEmployeeService _employeeService;
    /// <summary>
    /// Built lazily with the default thread-safe mode, so the file is read at most once per
    /// instance and the resulting dictionary is shared by every later calculation.
    /// </summary>
    private readonly Lazy<Dictionary<string, decimal>> _irsLimits;

    public BenefitCalculationService(
        ICompanyDbContextFactory companyDbFactory,
        ICompanyService companyService,
        IEmployeeService employeeService)
    {
        _companyDbFactory = companyDbFactory;
        _companyService = companyService;
        _employeeService = employeeService;
        // Nothing is read here; LoadIrsLimits runs only when a plan whose limit type is Irs is
        // first resolved.
        _irsLimits = new Lazy<Dictionary<string, decimal>>(LoadIrsLimits);
    }

    // ═════════════════════════════════════════════
    // Plan Management
    // ═════════════════════════════════════════════

    public async Task<IReadOnlyList<BenefitPlan>> GetPlansAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        // Each method opens and disposes its own context for the given company, so no entity
        // tracking carries over between calls.
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.BenefitPlans
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderBy(x => x.Name)
            .ToListAsync(cancellationToken);
    }

    public async Task SavePlanAsync(Guid companyId, BenefitPlan plan, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // The lookup is by plan id alone; an id that is not found causes the incoming object to be
        // inserted as a new plan.
        var existing = await db.BenefitPlans.FirstOrDefaultAsync(x => x.BenefitPlanId == plan.BenefitPlanId, cancellationToken);
        if (existing == null)
        {
            // The company id always comes from the argument, not from the incoming plan.
            plan.CompanyId = companyId;
            db.BenefitPlans.Add(plan);
        }
        else
        {
            // SetValues copies the incoming plan's property values onto the tracked row, including
            // its CompanyId, so the next line sets it back to the argument before saving.
            db.Entry(existing).CurrentValues.SetValues(plan);
            existing.CompanyId = companyId;
        }

        await db.SaveChangesAsync(cancellationToken);
        // Runs only after the save succeeds; if SaveChangesAsync throws, no audit entry is
        // written.
        await _companyService.AddAuditLogAsync(new()
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            Action = "BenefitPlanSaved",
            ChangedBy = Environment.UserName,
            Details = $"{plan.Name} ({plan.Type}) saved. Pretax={plan.IsPreTax}, PostTax={plan.IsPostTax}, Active={plan.Active}, AnnualLimitType={plan.AnnualLimitType}, AnnualLimitAmount={plan.AnnualLimitAmount?.ToString("N2") ?? "None"}."
        }, cancellationToken);
    }

    public async Task DeletePlanAsync(Guid companyId, Guid benefitPlanId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var plan = await db.BenefitPlans.FirstOrDefaultAsync(x => x.BenefitPlanId == benefitPlanId, cancellationToken);
        // Deleting an unknown id does nothing and logs nothing.
        if (plan is null)
            return;

        db.BenefitPlans.Remove(plan);
        await db.SaveChangesAsync(cancellationToken);
        await _companyService.AddAuditLogAsync(new()
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            Action = "BenefitPlanDeleted",
            ChangedBy = Environment.UserName,
            Details = $"{plan.Name} deleted."
        }, cancellationToken);
    }

    // ═════════════════════════════════════════════
    // Enrollment Management
    // ═════════════════════════════════════════════

    public async Task<IReadOnlyList<EmployeeBenefitEnrollment>> GetEnrollmentsAsync(
        Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Returns every status, including ended enrollments, newest effective date first.
        return await db.EmployeeBenefitEnrollments
            .AsNoTracking()
            .Where(x => x.EmployeeId == employeeId)
            .OrderByDescending(x => x.EffectiveDate)
            .ToListAsync(cancellationToken);
    }

    public async Task SaveEnrollmentAsync(Guid companyId, EmployeeBenefitEnrollment enrollment, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var existing = await db.EmployeeBenefitEnrollments.FirstOrDefaultAsync(
            x => x.EnrollmentId == enrollment.EnrollmentId, cancellationToken);

        if (existing == null)
        {
            // The enrollment is stored exactly as given; unlike plans, no field is set from
            // companyId here.
            db.EmployeeBenefitEnrollments.Add(enrollment);
        }
        else
        {
            db.Entry(existing).CurrentValues.SetValues(enrollment);
        }

        await db.SaveChangesAsync(cancellationToken);
        // The audit text uses the incoming enrollment's values, not the row as it was before the
        // update.
        await _employeeService.AddAuditLogAsync(companyId, new()
        {
            Id = Guid.NewGuid(),
            EmployeeId = enrollment.EmployeeId,
            Action = "BenefitEnrollmentSaved",
            ChangedBy = Environment.UserName,
            Details = $"Enrollment saved for plan {enrollment.BenefitPlanId}. Status={enrollment.Status}."
        }, cancellationToken);
    }

    public async Task DeleteEnrollmentAsync(Guid companyId, Guid enrollmentId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var enrollment = await db.EmployeeBenefitEnrollments.FirstOrDefaultAsync(
            x => x.EnrollmentId == enrollmentId, cancellationToken);

        // An unknown id is a silent no-op with no audit entry.
        if (enrollment is not null)
        {
            db.EmployeeBenefitEnrollments.Remove(enrollment);
            await db.SaveChangesAsync(cancellationToken);
            await _employeeService.AddAuditLogAsync(companyId, new()
            {
                Id = Guid.NewGuid(),
                EmployeeId = enrollment.EmployeeId,
                Action = "BenefitEnrollmentDeleted",
                ChangedBy = Environment.UserName,
                Details = $"Enrollment {enrollmentId} deleted."
            }, cancellationToken);
        }
    }

    // ═════════════════════════════════════════════
    // Payroll Calculation
    // ═════════════════════════════════════════════

    public Task<BenefitCalculationResult> CalculateForEmployeeAsync(
        Guid companyId, Guid employeeId, decimal grossPay, DateTime payDate,
        CancellationToken cancellationToken = default)
        => CalculateForEmployeeCoreAsync(companyId, employeeId, grossPay, payDate, null, cancellationToken);

    /// <summary>
    /// excludedBatchId removes one payroll batch's stored transactions from the year-to-date sums;
    /// null counts every transaction.
    /// </summary>
    private async Task<BenefitCalculationResult> CalculateForEmployeeCoreAsync(
        Guid companyId, Guid employeeId, decimal grossPay, DateTime payDate,
        Guid? excludedBatchId, CancellationToken cancellationToken)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // Only active plans are loaded, so enrollments in inactive plans are skipped at the lookup
        // in the loop.
        var plans = await db.BenefitPlans
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.Active)
            .ToDictionaryAsync(x => x.BenefitPlanId, cancellationToken);

        // Both date bounds are inclusive and compare dates only, so an enrollment that starts or
        // ends on the pay date itself still applies.
        var enrollments = await db.EmployeeBenefitEnrollments
            .AsNoTracking()
            .Where(x => x.EmployeeId == employeeId && x.Status == EnrollmentStatus.Active
                && x.EffectiveDate.Date <= payDate.Date
                && (!x.EndDate.HasValue || x.EndDate.Value.Date >= payDate.Date))
            .ToListAsync(cancellationToken);

        if (enrollments.Count == 0 || plans.Count == 0)
        {
            return new BenefitCalculationResult { Lines = Array.Empty<BenefitDeductionLine>() };
        }

        // The year-to-date window runs from January 1 of the pay date's year through the pay date,
        // inclusive; transactions dated later in the same year are not counted.
        var yearStart = new DateTime(payDate.Year, 1, 1);
        // Transactions carry only an enrollment id, so they are joined to enrollments to filter by
        // employee.
        var ytdAmounts = await db.BenefitContributionTransactions
            .AsNoTracking()
            .Where(t => t.PayDate.Date >= yearStart && t.PayDate.Date <= payDate.Date)
            .Where(t => excludedBatchId == null || t.PayrollBatchId != excludedBatchId)
            .Join(db.EmployeeBenefitEnrollments.AsNoTracking(),
                t => t.EnrollmentId,
                e => e.EnrollmentId,
                (t, e) => new { t.EnrollmentId, e.EmployeeId, t.EmployeeContributionAmount })
            .Where(x => x.EmployeeId == employeeId)
            .ToListAsync(cancellationToken);
        // Enrollments with no transactions get no key here, and GetValueOrDefault then yields 0.
        var ytdByEnrollment = ytdAmounts
            .GroupBy(x => x.EnrollmentId)
            .ToDictionary(g => g.Key, g => g.Sum(x => x.EmployeeContributionAmount));

        var lines = new List<BenefitDeductionLine>();

        foreach (var enrollment in enrollments)
        {
            if (!plans.TryGetValue(enrollment.BenefitPlanId, out var plan))
                continue;

            // The employee type and value and the employer value can each be overridden per
            // enrollment; the employer contribution type always comes from the plan.
            var employeeType = enrollment.EmployeeContributionOverrideType ?? plan.EmployeeContributionType;
            var employeeValue = enrollment.EmployeeContributionOverrideValue ?? plan.EmployeeContributionValue;
            var employerValue = enrollment.EmployerContributionOverrideValue ?? plan.EmployerContributionValue;
            // Example: PercentOfGross with value 5 and gross 2000 gives NormalizePercent(5) =
            // 0.05, so 2000 × 0.05 = 100.00.
            var employeeAmount = Round2(CalculateContribution(employeeType, employeeValue, grossPay));
            var employerAmount = Round2(CalculateContribution(plan.EmployerContributionType, employerValue, grossPay));
            var ytdEmployeeAmount = ytdByEnrollment.GetValueOrDefault(enrollment.EnrollmentId);

            var annualLimit = ResolveAnnualLimit(plan);
            if (annualLimit.HasValue)
            {
                // Example: limit 3000, year-to-date 2950, computed 100 gives remaining 50, so the
                // employee amount becomes 50; year-to-date above the limit gives 0. The employer
                // amount is never capped.
                var cappedRemaining = Math.Max(0m, annualLimit.Value - ytdEmployeeAmount);
                employeeAmount = Math.Min(employeeAmount, Round2(cappedRemaining));
            }

            // Limit left after this paycheck: with the numbers above, 3000 − 2950 − 50 = 0.
            var remainingLimit = annualLimit.HasValue
                ? Math.Max(0m, annualLimit.Value - ytdEmployeeAmount - employeeAmount)
                : (decimal?)null;
            // A line is dropped only when both amounts are zero, so an enrollment that has reached
            // its cap still yields a line while the employer contributes.
            if (employeeAmount == 0 && employerAmount == 0)
                continue;

            // IsPostTax is set as the opposite of IsPreTax, not from the plan's own IsPostTax.
            // RemainingLimit is 0 both when there is no limit and when the limit is used up.
            lines.Add(new BenefitDeductionLine
            {
                BenefitPlanId = plan.BenefitPlanId,
                EnrollmentId = enrollment.EnrollmentId,
                PlanName = plan.Name,
                Type = plan.Type,
                EmployeeAmount = employeeAmount,
                EmployerAmount = employerAmount,
                IsPreTax = plan.IsPreTax,
                IsPostTax = !plan.IsPreTax,
                YtdEmployeeAmount = ytdEmployeeAmount,
                RemainingLimit = remainingLimit == null ? 0m : Round2(remainingLimit.Value)
            });
        }

        return new BenefitCalculationResult { Lines = lines };
    }

    public async Task RecordBatchTransactionsAsync(
        Guid companyId, Guid payrollBatchId,
        IReadOnlyList<Paycheck> paychecks, CancellationToken cancellationToken = default)
    {
        // An empty list returns at once, leaving any stored transactions for this batch in place.
        if (paychecks.Count == 0)
            return;

        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // Loaded with tracking so the rows can be removed; the removals are only saved together
        // with the new rows at the end.
        var existingTxns = await db.BenefitContributionTransactions
            .Where(x => x.PayrollBatchId == payrollBatchId)
            .ToListAsync(cancellationToken);
        if (existingTxns.Count > 0)
            db.BenefitContributionTransactions.RemoveRange(existingTxns);

        foreach (var paycheck in paychecks)
        {
            // Each paycheck is calculated from transactions already in the database. Rows added
            // earlier in this loop are not saved yet, and rows of this batch are left out of the
            // year-to-date totals because their removals are still pending.
            var calcResult = await CalculateForEmployeeCoreAsync(
                companyId, paycheck.EmployeeId, paycheck.GrossPay, paycheck.PayDate, payrollBatchId, cancellationToken);

            // One transaction per deduction line, dated with the paycheck's pay date.
            foreach (var line in calcResult.Lines)
            {
                db.BenefitContributionTransactions.Add(new BenefitContributionTransaction
                {
                    TransactionId = Guid.NewGuid(),
                    EnrollmentId = line.EnrollmentId,
                    PayrollBatchId = payrollBatchId,
                    PayDate = paycheck.PayDate,
                    EmployeeContributionAmount = line.EmployeeAmount,
                    EmployerContributionAmount = line.EmployerAmount,
                    IsPreTax = line.IsPreTax,
                    IsPostTax = line.IsPostTax,
                    CreatedAt = DateTime.UtcNow
                });
            }
        }

        // Removals of the batch's old rows and all new rows are saved in this single call, so
        // nothing is written if the calculation loop throws first.
        await db.SaveChangesAsync(cancellationToken);
    }

    // ═════════════════════════════════════════════
    // Helpers
    // ═════════════════════════════════════════════

    private static decimal CalculateContribution(BenefitContributionType type, decimal value, decimal grossPay)
    {
        // Negative results are clamped to 0, and any contribution type not listed yields 0.
        return type switch
        {
            BenefitContributionType.PercentOfGross => Math.Max(0, grossPay * NormalizePercent(value)),
            BenefitContributionType.FixedAmount => Math.Max(0, value),
            _ => 0
        };
    }

    private decimal? ResolveAnnualLimit(BenefitPlan plan)
    {
        // Irs limits are looked up by the enum name of the plan type, ignoring case; a missing
        // key, or any other limit type without an amount, means no cap.
        return plan.AnnualLimitType switch
        {
            AnnualLimitType.Irs => _irsLimits.Value.TryGetValue(plan.Type.ToString(), out var limit) ? limit : null,
            AnnualLimitType.Custom => plan.AnnualLimitAmount,
            _ => null
        };
    }

    private static decimal NormalizePercent(decimal value)
    {
        if (value <= 0)
            return 0;

        // Values up to 1 are read as fractions and larger values as whole percents, capped at
        // 100%. So 0.5 means 50%, 5 means 5%, 150 means 100%, and 1 means 100%, not 1%.
        return value <= 1 ? Math.Min(value, 1m) : Math.Min(value / 100m, 1m);
    }

    /// <summary>
    /// Midpoints round away from zero: 2.345 becomes 2.35 and −2.345 becomes −2.35.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// A missing file, JSON null or any exception while reading or parsing yields an empty
    /// dictionary, which leaves every Irs-limited plan uncapped. Because the Lazy caches that
    /// result, a failed load is not retried for this instance.
    /// </summary>
    private static Dictionary<string, decimal> LoadIrsLimits()
    {
        try
        {
            // The path is relative to the application's base directory, not the working directory.
            var path = Path.Combine(AppContext.BaseDirectory, "Config", "BenefitLimits.json");
            if (!File.Exists(path))
                return new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);

            // The file is expected to be a single JSON object of names to numbers. The result is
            // copied into a case-insensitive dictionary because the deserialized one compares keys
            // exactly.
            var value = JsonSerializer.Deserialize<Dictionary<string, decimal>>(File.ReadAllText(path));
            return value == null
                ? new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, decimal>(value, StringComparer.OrdinalIgnoreCase);
        }
        catch
        {
            return new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        }
    }
}

using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Deposits;

namespace zendeDex.Services;

/// <summary>
/// Works out the deposit cadence from posted paychecks: the Form 941 lookback rule (more than
/// $50,000 of 941 taxes from July 1 two years back to June 30 last year makes a semiweekly
/// depositor), the $100,000 next-day rule, and the company's state filing frequency.
/// </summary>
public sealed class DepositFrequencyEngine : IDepositFrequencyEngine
{
    /// <summary>
    /// The comparison is "greater than", so a lookback total of exactly 50,000.00 stays monthly.
    /// </summary>
    internal const decimal LookbackThreshold = 50_000m;
    /// <summary>
    /// The comparison is "at least", so a payday total of exactly 100,000.00 needs a next-day
    /// deposit.
    /// </summary>
    internal const decimal NextDayThreshold = 100_000m;

    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ICompanyService _companyService;

    public DepositFrequencyEngine(ICompanyDbContextFactory companyDbFactory, ICompanyService companyService)
    {
        _companyDbFactory = companyDbFactory;
        _companyService = companyService;
    }

    /// <summary>
    /// Form 941 taxes on one paycheck: income tax withheld plus the employee and the matching
    /// employer share of Social Security and Medicare.
    /// </summary>
    internal static decimal Form941Tax(Paycheck p) => p.FederalWithholding + 2m * (p.SocialSecurityTax + p.MedicareTax);

    public async Task<DepositSchedule> GetFederal941DepositScheduleAsync(Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        // For year Y the lookback runs from July 1 of Y-2 to June 30 of Y-1, and both days are
        // included.
        var lookbackStart = new DateTime(year - 2, 7, 1);
        var lookbackEnd = new DateTime(year - 1, 6, 30);
        var paychecks = await LoadPostedPaychecksAsync(companyId, lookbackStart, lookbackEnd, cancellationToken);
        var schedule = new DepositSchedule
        {
            JurisdictionCode = "FED",
            LiabilityType = "941",
            EffectiveFrom = new DateTime(year, 1, 1)
        };

        // A missing company also lands here and gets Monthly.
        if (paychecks.Count == 0)
        {
            // No payroll in the lookback period: the company's own setting applies.
            var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
            schedule.Frequency = company?.DepositFrequency == CompanyDepositFrequency.Semiweekly
                ? DepositFrequencyType.Semiweekly
                : DepositFrequencyType.Monthly;
            schedule.Notes = $"No payroll in the lookback period {lookbackStart:d}-{lookbackEnd:d}; the company's {schedule.Frequency} deposit setting applies. {DescribeDueDates(schedule.Frequency)}";
            return schedule;
        }

        // Each paycheck counts withholding plus twice its Social Security and Medicare, taking the
        // employer share as equal to the employee's. For example, 500 withheld, 100 Social
        // Security and 20 Medicare add 740. The total is rounded to cents before it is compared.
        var lookbackTax = decimal.Round(paychecks.Sum(Form941Tax), 2, MidpointRounding.AwayFromZero);
        schedule.Frequency = lookbackTax > LookbackThreshold ? DepositFrequencyType.Semiweekly : DepositFrequencyType.Monthly;
        schedule.Notes = $"Lookback period {lookbackStart:d}-{lookbackEnd:d}: {lookbackTax:C} of Form 941 taxes " +
                         $"({(lookbackTax > LookbackThreshold ? "over" : "not over")} {LookbackThreshold:C}), so {schedule.Frequency} depositor. {DescribeDueDates(schedule.Frequency)}";
        return schedule;
    }

    public async Task<List<DepositSchedule>> GetStateDepositSchedulesAsync(Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
        var schedules = new List<DepositSchedule>();
        if (company is null)
            return schedules;

        var withholdingState = NormalizeState(company.State);
        // Any other filing frequency, quarterly included, maps to Quarterly.
        var withholdingFrequency = company.FilingFrequency switch
        {
            CompanyFilingFrequency.Monthly => DepositFrequencyType.Monthly,
            CompanyFilingFrequency.Annual => DepositFrequencyType.Annual,
            _ => DepositFrequencyType.Quarterly
        };
        schedules.Add(new DepositSchedule
        {
            JurisdictionCode = withholdingState,
            LiabilityType = "StateWithholding",
            Frequency = withholdingFrequency,
            EffectiveFrom = new DateTime(year, 1, 1),
            Notes = $"{withholdingState} withholding is filed {withholdingFrequency.ToString().ToLowerInvariant()} as set on the company."
        });

        // A blank SUTA state falls back to the withholding state, which in turn falls back to NC.
        var sutaState = string.IsNullOrWhiteSpace(company.SUTAState) ? withholdingState : NormalizeState(company.SUTAState);
        schedules.Add(new DepositSchedule
        {
            JurisdictionCode = sutaState,
            LiabilityType = "Suta",
            Frequency = DepositFrequencyType.Quarterly,
            EffectiveFrom = new DateTime(year, 1, 1),
            Notes = $"{sutaState} unemployment tax is reported and paid quarterly, by the last day of the month after each quarter."
        });
        return schedules;
    }

    public async Task<bool> IsNextDayDepositRequiredAsync(Guid companyId, DateTime payrollDate, CancellationToken cancellationToken = default)
    {
        var day = payrollDate.Date;
        // Only paychecks on this one pay date are summed; other paydays in the same deposit period
        // are not added in.
        var paychecks = await LoadPostedPaychecksAsync(companyId, day, day, cancellationToken);
        return paychecks.Sum(Form941Tax) >= NextDayThreshold;
    }

    /// <summary>Non-void paychecks of a payroll batch paid between the two dates, inclusive.</summary>
    internal static async Task<List<Paycheck>> LoadPostedPaychecksAsync(
        ICompanyDbContextFactory factory, Guid companyId, DateTime from, DateTime to, CancellationToken cancellationToken)
    {
        await using var db = factory.CreateDbContext(companyId);
        // Paychecks without a payroll batch are left out. Both ends are compared by date only, so
        // time of day never excludes a paycheck.
        return await db.Paychecks.AsNoTracking()
            .Where(p => !p.IsVoid && p.PayrollBatchId != null && p.PayDate.Date >= from.Date && p.PayDate.Date <= to.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>The deposit due date for one payday under the given cadence.</summary>
    public static DateTime DepositDueDate(DateTime payDate, DepositFrequencyType frequency)
    {
        var day = payDate.Date;
        // Every non-semiweekly cadence, quarterly and annual included, gives the 15th of the next
        // month. December rolls into January of the next year.
        if (frequency != DepositFrequencyType.Semiweekly)
            return new DateTime(day.Year, day.Month, 15).AddMonths(1);

        // Wednesday to Friday paydays deposit by the next Wednesday; Saturday to Tuesday by the
        // next Friday.
        var target = day.DayOfWeek is DayOfWeek.Wednesday or DayOfWeek.Thursday or DayOfWeek.Friday
            ? DayOfWeek.Wednesday
            : DayOfWeek.Friday;
        // For example, a Friday payday with a Wednesday target gives (3 - 5 + 7) % 7 = 5 days. A
        // zero difference, such as a Wednesday payday, becomes 7, meaning the following week.
        var days = ((int)target - (int)day.DayOfWeek + 7) % 7;
        return day.AddDays(days == 0 ? 7 : days);
    }

    /// <summary>
    /// Blank becomes NC. Any other text passes through unchecked, even when StateComplianceCatalog
    /// doesn't support it.
    /// </summary>
    internal static string NormalizeState(string? state) =>
        string.IsNullOrWhiteSpace(state) ? "NC" : state.Trim().ToUpperInvariant();

    private Task<List<Paycheck>> LoadPostedPaychecksAsync(Guid companyId, DateTime from, DateTime to, CancellationToken cancellationToken)
        => LoadPostedPaychecksAsync(_companyDbFactory, companyId, from, to, cancellationToken);

    private static string DescribeDueDates(DepositFrequencyType frequency) => frequency == DepositFrequencyType.Semiweekly
        ? "Wednesday-Friday paydays are deposited by the next Wednesday, Saturday-Tuesday paydays by the next Friday."
        : "Each month's taxes are deposited by the 15th of the next month.";
}

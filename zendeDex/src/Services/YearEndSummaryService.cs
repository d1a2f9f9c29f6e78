/*
 * Builds year-end W-2 and W-3 summaries from paychecks stored in per-company databases. Each
 * public method resolves the Social Security wage base for the year, opens a company database
 * through the factory and loads that year's non-void paychecks. BuildW2 turns one employee's
 * paychecks into a W-2, and GenerateW3Async aggregates the same per-employee totals across a
 * company. Capped Social Security wages are computed per employee on paychecks sorted by pay date
 * then Id, while withholding and tax amounts are plain sums. Money values are rounded to cents
 * only after summing.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.YearEnd;
using zendeDex.Services.Payroll;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services;

public partial class YearEndSummaryService : IYearEndSummaryService
{
    /// <summary>
    /// Fallback wage base, used when no tax table reader was injected or the reader gives no config
    /// or a non-positive base for the year.
    /// </summary>
    private const decimal DefaultSocialSecurityWageBase = 168600m;

    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ICompanyService _companyService;
    /// <summary>
    /// May be null because the constructor parameter defaults to null, in which case
    /// ResolveSocialSecurityWageBaseAsync returns the default base.
    /// </summary>
    private readonly ITaxTableReader _taxTableReader;

    public YearEndSummaryService(ICompanyDbContextFactory companyDbFactory, ICompanyService companyService, ITaxTableReader taxTableReader = null)
    {
        _companyDbFactory = companyDbFactory;
        _companyService = companyService;
        _taxTableReader = taxTableReader;
    }

    public async Task<W2Model> GenerateW2Async(Guid employeeId, int year, CancellationToken cancellationToken = default)
    {
        var ssBase = await ResolveSocialSecurityWageBaseAsync(year, cancellationToken);
        var companies = await _companyService.GetAllAsync(cancellationToken);
        // Companies are scanned in the order GetAllAsync returns them, and the search stops at the
        // first database holding the employee, so an Id present in two databases yields only the
        // first one's W-2.
        foreach (var co in companies)
        {
            await using var db = _companyDbFactory.CreateDbContext(co.Id);
            var emp = await db.Employees.AsNoTracking().FirstOrDefaultAsync(e => e.Id == employeeId, cancellationToken);
            if (emp is not null)
            {
                // Only paychecks whose PayDate falls in the requested calendar year and that are
                // not voided count toward the form.
                var checks = await db.Paychecks
                    .AsNoTracking()
                    .Where(p => p.EmployeeId == employeeId && p.PayDate.Year == year && !p.IsVoid)
                    .ToListAsync(cancellationToken);

                return BuildW2(emp, co, checks, year, ssBase);
            }
        }

        // Reached when no company database has the employee, including when the company list is
        // empty.
        throw new InvalidOperationException("Employee not found in any company database.");
    }

    public async Task<W3Model> GenerateW3Async(Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");

        var ssBase = await ResolveSocialSecurityWageBaseAsync(year, cancellationToken);

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var paychecks = await db.Paychecks
            .AsNoTracking()
            .Where(p => p.PayDate.Year == year && !p.IsVoid)
            .ToListAsync(cancellationToken);

        decimal totalWages = 0m;
        decimal totalSsWages = 0m;
        decimal totalMedicareWages = 0m;
        // Grouping by employee applies the wage cap per person: with a 100,000 base, two employees
        // earning 120,000 each add 200,000 of Social Security wages, not one capped 100,000.
        foreach (var group in paychecks.GroupBy(p => p.EmployeeId))
        {
            // Pay date then Id gives a fixed order, so which paychecks reach the cap first does
            // not depend on database order.
            var ordered = group.OrderBy(p => p.PayDate).ThenBy(p => p.Id).ToList();
            totalWages += PayrollFicaWageTotals.SumFederalTaxableWages(ordered);
            totalSsWages += PayrollFicaWageTotals.TotalCappedSocialSecurityWagesYtd(ordered, ssBase);
            totalMedicareWages += PayrollFicaWageTotals.SumMedicareWages(ordered);
        }

        // Withholding and tax totals are summed over all paychecks at once, state wages reuse the
        // federal taxable total, and EmployeeCount counts only employees with at least one
        // qualifying paycheck.
        return new W3Model
        {
            EmployerName = company.Name,
            EmployerEIN = company.EIN ?? string.Empty,
            EmployerAddress = company.Address ?? string.Empty,
            TotalWages = Round2(totalWages),
            TotalFederalWithholding = Round2(paychecks.Sum(p => p.FederalWithholding)),
            TotalSocialSecurityWages = Round2(totalSsWages),
            TotalSocialSecurityTax = Round2(paychecks.Sum(p => p.SocialSecurityTax)),
            TotalMedicareWages = Round2(totalMedicareWages),
            TotalMedicareTax = Round2(paychecks.Sum(p => p.MedicareTax)),
            TotalStateWages = Round2(totalWages),
            TotalStateTax = Round2(paychecks.Sum(p => p.StateWithholding)),
            EmployeeCount = paychecks.Select(p => p.EmployeeId).Distinct().Count(),
            Year = year
        };
    }

    public async Task<List<W2Model>> GenerateAllW2sAsync(Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");

        var ssBase = await ResolveSocialSecurityWageBaseAsync(year, cancellationToken);

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Every employee is included, sorted by name, so employees without qualifying paychecks
        // still get a W-2 with zero amounts.
        var employees = await db.Employees.AsNoTracking().OrderBy(e => e.FullName).ToListAsync(cancellationToken);
        var paychecksByEmployee = (await db.Paychecks
                .AsNoTracking()
                .Where(p => p.PayDate.Year == year && !p.IsVoid)
                .ToListAsync(cancellationToken))
            .GroupBy(p => p.EmployeeId)
            .ToDictionary(g => g.Key, g => g.ToList());

        var result = new List<W2Model>(employees.Count);
        foreach (var e in employees)
        {
            // TryGetValue leaves ck null for an employee with no paychecks that year, and the
            // empty list stands in for it.
            paychecksByEmployee.TryGetValue(e.Id, out var ck);
            result.Add(BuildW2(e, company, ck ?? new List<Paycheck>(), year, ssBase));
        }

        return result;
    }

    private async Task<decimal> ResolveSocialSecurityWageBaseAsync(int year, CancellationToken cancellationToken)
    {
        if (_taxTableReader is null)
        {
            return DefaultSocialSecurityWageBase;
        }

        var config = await _taxTableReader.GetFederalConfigAsync(year, cancellationToken);
        // A missing config or one with a base of 0 yields the default, while any positive
        // configured base replaces it.
        return config is not null && config.SocialSecurityWageBase > 0m
            ? config.SocialSecurityWageBase
            : DefaultSocialSecurityWageBase;
    }

    private static W2Model BuildW2(Employee employee, Company company, IReadOnlyCollection<Paycheck> checks, int year, decimal socialSecurityWageBase)
    {
        // Sorting matters only for the capped Social Security figure, so the plain tax sums below
        // can use the unsorted collection.
        var ordered = checks.OrderBy(p => p.PayDate).ThenBy(p => p.Id).ToList();
        var wages = PayrollFicaWageTotals.SumFederalTaxableWages(ordered);
        var fedWh = checks.Sum(p => p.FederalWithholding);
        var ssTax = checks.Sum(p => p.SocialSecurityTax);
        var medTax = checks.Sum(p => p.MedicareTax);
        var stateWh = checks.Sum(p => p.StateWithholding);
        var ssWages = PayrollFicaWageTotals.TotalCappedSocialSecurityWagesYtd(ordered, socialSecurityWageBase);
        var medWages = PayrollFicaWageTotals.SumMedicareWages(ordered);

        // State wages copy federal taxable wages, and local amounts and the retirement, statutory
        // and sick-pay flags are fixed at zero or false.
        return new W2Model
        {
            EmployeeName = employee.FullName,
            SSNMasked = MaskSsn(employee.Ssn),
            Address = employee.Address ?? string.Empty,
            EmployerName = company.Name,
            EmployerEIN = company.EIN ?? string.Empty,
            EmployerAddress = company.Address ?? string.Empty,
            Wages = Round2(wages),
            FederalWithholding = Round2(fedWh),
            SocialSecurityWages = Round2(ssWages),
            SocialSecurityTax = Round2(ssTax),
            MedicareWages = Round2(medWages),
            MedicareTax = Round2(medTax),
            StateWages = Round2(wages),
            StateTax = Round2(stateWh),
            LocalWages = 0,
            LocalTax = 0,
            RetirementPlan = false,
            StatutoryEmployee = false,
            ThirdPartySickPay = false,
            OtherCodes = string.Empty,
            Year = year
        };
    }

    /// <summary>
    /// Away-from-zero rounding sends 2.345 to 2.35, where Math.Round's default to-even rounding
    /// would give 2.34.
    /// </summary>
    private static decimal Round2(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Puts a stored SSN in the form's ###-##-#### mask ("123456789" gives "123-45-6789"); the
    /// W-2 filed with SSA and the EFW2 built from it need all nine digits. Anything that is not
    /// nine digits is returned trimmed.
    /// </summary>
    private static string MaskSsn(string? ssn)
    {
        var digits = TinDisplayHelper.DigitsOnly(ssn);
        return digits.Length == 9 ? $"{digits[..3]}-{digits[3..5]}-{digits[5..]}" : (ssn ?? string.Empty).Trim();
    }
}

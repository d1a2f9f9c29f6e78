using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.TimeTracking;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly IDbContextFactory<AppDbContext> _appDbFactory;
    private readonly ICompanyService _companyService;

    public ReportDataService(
        ICompanyDbContextFactory companyDbFactory,
        IDbContextFactory<AppDbContext> appDbFactory,
        ICompanyService companyService)
    {
        _companyDbFactory = companyDbFactory;
        _appDbFactory = appDbFactory;
        _companyService = companyService;
    }

    public async Task<IReadOnlyList<string>> GetStoresAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // Distinct runs in the database query, so it compares by the database's collation. The
        // later in-memory pass removes duplicates that differ only in case.
        var fromTime = await db.TimeEntries
            .AsNoTracking()
            .Select(t => t.StoreId)
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Distinct()
            .ToListAsync(cancellationToken);

        var fromEmployees = await db.Employees
            .AsNoTracking()
            .Select(e => e.StoreAssignment)
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Distinct()
            .ToListAsync(cancellationToken);

        // Both sources are merged case-insensitively, so "North" and "north" become one entry.
        // Which casing survives depends on the order the items arrive in, and time-entry values
        // come first.
        return fromTime.Concat(fromEmployees.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();
    }

    public async Task<string> GetCompanyDisplayNameAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
        // When the company is not found, the name falls back to the id in 32-digit "N" format
        // rather than returning null.
        return company?.Name ?? $"Company {companyId:N}";
    }

    public async Task<IReadOnlyList<Employee>> GetEmployeesAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.Employees
            .AsNoTracking()
            .OrderBy(e => e.FullName)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<string>> GetDepartmentsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // The null check runs before Cast<string>, so the cast never yields null. Sorting happens
        // in the database, so it follows the database's collation.
        return await db.Employees
            .AsNoTracking()
            .Select(e => e.Department)
            .Where(d => !string.IsNullOrWhiteSpace(d))
            .Distinct()
            .OrderBy(d => d)
            .Cast<string>()
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<PayrollSummaryRowDto>> GetPayrollSummaryAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        // Paychecks whose employee is not in the lookup, or who has no department, are grouped
        // under "Unassigned". The tax total adds the four withheld amounts: federal, state, Social
        // Security and Medicare.
        return context.Paychecks
            .GroupBy(p => context.EmployeesById.GetValueOrDefault(p.EmployeeId)?.Department ?? "Unassigned")
            .Select(g => new PayrollSummaryRowDto(
                g.Key,
                g.Select(x => x.EmployeeId).Distinct().Count(),
                Round2(g.Sum(x => x.GrossPay)),
                Round2(g.Sum(x => x.NetPay)),
                Round2(g.Sum(x => x.FederalWithholding + x.StateWithholding + x.SocialSecurityTax + x.MedicareTax))))
            .OrderBy(x => x.Department)
            .ToList();
    }

    public async Task<IReadOnlyList<PayrollDetailRowDto>> GetPayrollDetailAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        // Rows are newest first. An unknown employee is shown by their id in N format and listed
        // under "Unassigned".
        return context.Paychecks
            .OrderByDescending(p => p.PayDate)
            .Select(p =>
            {
                var employee = context.EmployeesById.GetValueOrDefault(p.EmployeeId);
                return new PayrollDetailRowDto(
                    p.PayDate.Date,
                    employee?.FullName ?? p.EmployeeId.ToString("N"),
                    ResolveMaskedSsn(employee),
                    employee?.Department ?? "Unassigned",
                    p.HoursWorked,
                    p.OvertimeHours,
                    p.GrossPay,
                    p.NetPay);
            })
            .ToList();
    }

    public async Task<IReadOnlyList<EmployerTaxesRowDto>> GetEmployerTaxesAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        // Periods are keyed "yyyy-MM" so that ordinal string sorting gives chronological order.
        return context.Paychecks
            .GroupBy(p => $"{p.PayDate:yyyy-MM}")
            .Select(g => new EmployerTaxesRowDto(
                g.Key,
                Round2(g.Sum(x => x.FederalWithholding)),
                Round2(g.Sum(x => x.SocialSecurityTax)),
                Round2(g.Sum(x => x.MedicareTax)),
                Round2(g.Sum(x => x.StateWithholding))))
            .OrderBy(x => x.Period)
            .ToList();
    }

    public async Task<IReadOnlyList<EmployeeTaxesRowDto>> GetEmployeeTaxesAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        return context.Paychecks
            .GroupBy(p => p.EmployeeId)
            .Select(g =>
            {
                var employee = context.EmployeesById.GetValueOrDefault(g.Key);
                return new EmployeeTaxesRowDto(
                    employee?.FullName ?? g.Key.ToString("N"),
                    Round2(g.Sum(x => x.FederalWithholding)),
                    Round2(g.Sum(x => x.StateWithholding)),
                    Round2(g.Sum(x => x.SocialSecurityTax)),
                    Round2(g.Sum(x => x.MedicareTax)));
            })
            .OrderBy(x => x.Employee)
            .ToList();
    }

    /// <summary>
    /// Year-to-date always starts on January 1 of the filter's end-date year and ignores the
    /// caller's StartDate. The store, employee and department filters still apply. A range that
    /// spans two years reports only the later year.
    /// </summary>
    public async Task<IReadOnlyList<YtdTotalsRowDto>> GetYtdTotalsAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var yearStart = new DateTime(filter.EndDate.Year, 1, 1);
        var ytdFilter = new ReportFilter
        {
            StartDate = yearStart,
            EndDate = filter.EndDate,
            Store = filter.Store,
            EmployeeId = filter.EmployeeId,
            Department = filter.Department
        };
        var context = await LoadPayrollContextAsync(companyId, ytdFilter, cancellationToken);

        return context.Paychecks
            .GroupBy(p => p.EmployeeId)
            .Select(g =>
            {
                var employee = context.EmployeesById.GetValueOrDefault(g.Key);
                return new YtdTotalsRowDto(
                    employee?.FullName ?? g.Key.ToString("N"),
                    Round2(g.Sum(x => x.GrossPay)),
                    Round2(g.Sum(x => x.NetPay)),
                    Round2(g.Sum(x => x.FederalWithholding + x.StateWithholding + x.SocialSecurityTax + x.MedicareTax)));
            })
            .OrderBy(x => x.Employee)
            .ToList();
    }

    /// <summary>
    /// Each paycheck becomes three lines: gross pay as a debit to expense, and taxes plus net pay
    /// as credits. These lines balance only when gross equals net plus the four taxes; no other
    /// deductions are posted. Amounts are not rounded here.
    /// </summary>
    public async Task<IReadOnlyList<GlExportRowDto>> GetGlExportAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        var rows = new List<GlExportRowDto>();

        foreach (var p in context.Paychecks.OrderBy(x => x.PayDate))
        {
            var employee = context.EmployeesById.GetValueOrDefault(p.EmployeeId);
            // When the employee is not found, the description ends with an empty name, such as
            // "Payroll gross - ".
            rows.Add(new GlExportRowDto(p.PayDate, "6000-Payroll Expense", p.GrossPay, 0m, $"Payroll gross - {employee?.FullName}"));
            rows.Add(new GlExportRowDto(p.PayDate, "2100-Payroll Liabilities", 0m, p.FederalWithholding + p.StateWithholding + p.SocialSecurityTax + p.MedicareTax, $"Payroll taxes - {employee?.FullName}"));
            rows.Add(new GlExportRowDto(p.PayDate, "1000-Cash", 0m, p.NetPay, $"Net pay - {employee?.FullName}"));
        }

        return rows;
    }

    /// <summary>
    /// Quarter keys come from (Month - 1) / 3 + 1, so March is Q1 and April is Q2. Keys look like
    /// "2024-Q3" and sort correctly as strings within a year and across years. The third total is
    /// gross pay times 0.006, rounded after the multiplication; for example, 12,345.67 gross gives
    /// 74.07.
    /// </summary>
    public async Task<IReadOnlyList<QuarterlyTaxLiabilityRowDto>> GetQuarterlyTaxLiabilityAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        return context.Paychecks
            .GroupBy(p => $"{p.PayDate.Year}-Q{((p.PayDate.Month - 1) / 3) + 1}")
            .Select(g => new QuarterlyTaxLiabilityRowDto(
                g.Key,
                Round2(g.Sum(x => x.FederalWithholding + x.SocialSecurityTax + x.MedicareTax)),
                Round2(g.Sum(x => x.StateWithholding)),
                Round2(g.Sum(x => x.GrossPay) * 0.006m)))
            .OrderBy(x => x.Quarter)
            .ToList();
    }

    /// <summary>
    /// Hours add regular and overtime hours together. The employee count is distinct within each
    /// quarter, so one person paid in several months counts once.
    /// </summary>
    public async Task<IReadOnlyList<QuarterlyWageSummaryRowDto>> GetQuarterlyWageSummaryAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        return context.Paychecks
            .GroupBy(p => $"{p.PayDate.Year}-Q{((p.PayDate.Month - 1) / 3) + 1}")
            .Select(g => new QuarterlyWageSummaryRowDto(
                g.Key,
                Round2(g.Sum(x => x.GrossPay)),
                Round2(g.Sum(x => x.HoursWorked + x.OvertimeHours)),
                g.Select(x => x.EmployeeId).Distinct().Count()))
            .OrderBy(x => x.Quarter)
            .ToList();
    }
}

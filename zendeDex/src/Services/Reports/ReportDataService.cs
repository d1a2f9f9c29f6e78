/*
 * Builds the row lists behind one company's payroll, tax, benefit, audit and filing reports,
 * reading either that company's own database or the shared host database. Most payroll reports go
 * through LoadPayrollContextAsync, which loads every employee and the non-void paychecks in the
 * filter's date range, narrows the paychecks by employee, department and store in memory, and
 * returns both so each report can group paychecks and look up names by id. The other reports query
 * their own tables, mostly applying only the filter's dates, and resolve related records through
 * dictionaries filled by follow-up queries. Methods that read a database open and dispose their
 * own context, so no state is shared between calls. Grouped money totals are rounded once, after
 * summing, and small JSON and text helpers turn stored traces and messages into numbers, summaries
 * and routing labels.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Models.TimeTracking;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    /// <summary>
    /// Opens a context on one company's own database from its id; each method creates and disposes
    /// its own context, so no context outlives a call.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbFactory;
    /// <summary>
    /// Creates contexts on the shared host database, whose tables hold rows for many companies, so
    /// each query against it narrows by CompanyId or by the company's EINs itself.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _appDbFactory;
    /// <summary>
    /// Supplies the company record for its display name, state and EINs; every caller here handles
    /// a null company without throwing.
    /// </summary>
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

    /// <summary>
    /// Merges store ids seen on time entries with stores assigned to employees, so a store with
    /// staff but no punches, or punches but no assigned staff, still appears.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetStoresAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // This Distinct runs in the database, whose collation decides whether values that differ
        // only in case are merged; the case-insensitive Distinct below settles it either way.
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

        // Time-entry values come first, so when two spellings differ only in case, the time-entry
        // spelling is kept: "north" from punches and "North" from employees give one entry,
        // "north". Sorting uses the current culture's default string comparison.
        return fromTime.Concat(fromEmployees.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();
    }

    public async Task<string> GetCompanyDisplayNameAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
        // With no company record, or a null name, the label is "Company " followed by the id as 32
        // hex digits without hyphens.
        return company?.Name ?? $"Company {companyId:N}";
    }

    public async Task<IReadOnlyList<Employee>> GetEmployeesAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Returns every employee with no filtering, sorted by the database on FullName.
        return await db.Employees
            .AsNoTracking()
            .OrderBy(e => e.FullName)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<string>> GetDepartmentsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Null and blank departments are dropped before Distinct; Cast only changes the element
        // type from nullable to string, and the sorting happens in the database.
        return await db.Employees
            .AsNoTracking()
            .Select(e => e.Department)
            .Where(d => !string.IsNullOrWhiteSpace(d))
            .Distinct()
            .OrderBy(d => d)
            .Cast<string>()
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Totals one row per department. For example, two paychecks of one employee with gross
    /// 1000.004 and 500.003 sum to 1500.007, which rounds to 1500.01 with an employee count of 1.
    /// </summary>
    public async Task<IReadOnlyList<PayrollSummaryRowDto>> GetPayrollSummaryAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        // Paychecks whose employee id matches no employee, and employees with a null department,
        // both fall into the "Unassigned" group.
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
        // Lists one row per paycheck, newest first, with amounts left unrounded. When no employee
        // matches, the name becomes the id in 32-hex form, the SSN column is empty and the
        // department is "Unassigned".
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
        // Groups by a zero-padded "yyyy-MM" key, so sorting the keys as text puts the months in
        // calendar order.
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
        // Gives one row per employee id; a paycheck whose employee is missing still gets its own
        // row, named by the 32-hex id.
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

    public async Task<IReadOnlyList<YtdTotalsRowDto>> GetYtdTotalsAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        // The window always starts on January 1 of the end date's year, and the caller's StartDate
        // is dropped. An end date in August therefore covers every paycheck from the first of that
        // year up to the end date, with the store, employee and department filters kept.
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

    public async Task<IReadOnlyList<GlExportRowDto>> GetGlExportAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        // Emits three ledger rows per paycheck in pay-date order: gross pay in the first amount
        // field, then the tax total and the net pay in the second. Amounts are not rounded.
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        var rows = new List<GlExportRowDto>();

        foreach (var p in context.Paychecks.OrderBy(x => x.PayDate))
        {
            var employee = context.EmployeesById.GetValueOrDefault(p.EmployeeId);
            // A missing employee interpolates as an empty string, leaving a memo such as "Payroll
            // gross - ".
            rows.Add(new GlExportRowDto(p.PayDate, "6000-Payroll Expense", p.GrossPay, 0m, $"Payroll gross - {employee?.FullName}"));
            // The liability amount is the sum of federal, state, Social Security and Medicare
            // withholding for this paycheck.
            rows.Add(new GlExportRowDto(p.PayDate, "2100-Payroll Liabilities", 0m, p.FederalWithholding + p.StateWithholding + p.SocialSecurityTax + p.MedicareTax, $"Payroll taxes - {employee?.FullName}"));
            rows.Add(new GlExportRowDto(p.PayDate, "1000-Cash", 0m, p.NetPay, $"Net pay - {employee?.FullName}"));
        }

        return rows;
    }

    public async Task<IReadOnlyList<QuarterlyTaxLiabilityRowDto>> GetQuarterlyTaxLiabilityAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        // Quarter keys use integer division on the month: August gives (8 - 1) / 3 = 2, plus 1, so
        // "-Q3"; December gives 11 / 3 = 3, so "-Q4". The third figure is the quarter's summed
        // gross times 0.006, rounded after multiplying, so a gross of 10,000 gives 60.00.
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

    public async Task<IReadOnlyList<QuarterlyWageSummaryRowDto>> GetQuarterlyWageSummaryAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        // Hours add regular and overtime hours. The employee count is taken within each quarter,
        // so someone paid in two quarters is counted in both.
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

    public async Task<IReadOnlyList<EmployeeEarningsRecordRowDto>> GetEmployeeEarningsRecordAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);

        // One record per employee; tips add cash, check and paid tips, and regular and overtime
        // hours are each rounded separately.
        return context.Paychecks
            .GroupBy(p => p.EmployeeId)
            .Select(g =>
            {
                var employee = context.EmployeesById.GetValueOrDefault(g.Key);
                return new EmployeeEarningsRecordRowDto(
                    Employee: employee?.FullName ?? g.Key.ToString("N"),
                    Department: employee?.Department ?? "Unassigned",
                    GrossPay: Round2(g.Sum(x => x.GrossPay)),
                    NetPay: Round2(g.Sum(x => x.NetPay)),
                    Hours: Round2(g.Sum(x => x.HoursWorked)),
                    OvertimeHours: Round2(g.Sum(x => x.OvertimeHours)),
                    Tips: Round2(g.Sum(x => x.TipCash + x.TipCheck + x.TipPay)),
                    PieceWork: Round2(g.Sum(x => x.PieceWork)));
            })
            .OrderBy(x => x.Employee)
            .ToList();
    }

    public async Task<IReadOnlyList<StateWithholdingSummaryRowDto>> GetStateWithholdingSummaryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
        // Every row carries the same state: the company's State, or "NC" when the company or its
        // State is null.
        var state = company?.State ?? "NC";

        // Months are grouped and ordered the same way as in GetEmployerTaxesAsync.
        return context.Paychecks
            .GroupBy(p => $"{p.PayDate:yyyy-MM}")
            .Select(g => new StateWithholdingSummaryRowDto(
                State: state,
                Period: g.Key,
                Amount: Round2(g.Sum(x => x.StateWithholding))))
            .OrderBy(x => x.Period)
            .ToList();
    }

    public async Task<IReadOnlyList<FutaSutaSummaryRowDto>> GetFutaSutaSummaryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        // Uses the unrounded gross of every filtered paycheck. A gross of 12,345.678 shows as
        // 12,345.68, FUTA 74.074068 rounds to 74.07, and SUTA 333.333306 rounds to 333.33. With no
        // paychecks, both rows hold zeros.
        var gross = context.Paychecks.Sum(x => x.GrossPay);
        var futa = Round2(gross * 0.006m);
        var suta = Round2(gross * 0.027m);

        return
        [
            new FutaSutaSummaryRowDto("FUTA", Round2(gross), futa),
            new FutaSutaSummaryRowDto("SUTA", Round2(gross), suta)
        ];
    }

    public async Task<IReadOnlyList<W2W3PreviewRowDto>> GetW2W3PreviewAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);

        // One row per employee, sorted by name, with each amount rounded after its sum.
        var rows = context.Paychecks
            .GroupBy(p => p.EmployeeId)
            .Select(g =>
            {
                var employee = context.EmployeesById.GetValueOrDefault(g.Key);
                return new W2W3PreviewRowDto(
                    EmployeeOrTotal: employee?.FullName ?? g.Key.ToString("N"),
                    Wages: Round2(g.Sum(x => x.GrossPay)),
                    FederalWithholding: Round2(g.Sum(x => x.FederalWithholding)),
                    StateWithholding: Round2(g.Sum(x => x.StateWithholding)),
                    SocialSecurityTax: Round2(g.Sum(x => x.SocialSecurityTax)),
                    MedicareTax: Round2(g.Sum(x => x.MedicareTax)));
            })
            .OrderBy(x => x.EmployeeOrTotal)
            .ToList();

        // Appended after sorting, so the total row is always last. It sums the already rounded
        // employee rows, so it matches the figures shown above it. With no paychecks the list
        // holds only this zero row.
        rows.Add(new W2W3PreviewRowDto(
            EmployeeOrTotal: "W-3 TOTAL",
            Wages: Round2(rows.Sum(x => x.Wages)),
            FederalWithholding: Round2(rows.Sum(x => x.FederalWithholding)),
            StateWithholding: Round2(rows.Sum(x => x.StateWithholding)),
            SocialSecurityTax: Round2(rows.Sum(x => x.SocialSecurityTax)),
            MedicareTax: Round2(rows.Sum(x => x.MedicareTax))));

        return rows;
    }

    public async Task<IReadOnlyList<PayrollRegisterByCheckDateRowDto>> GetPayrollRegisterByCheckDateAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);

        // One row per paycheck in ascending pay-date order; OrderBy is stable, so checks on the
        // same date keep their load order. Taxes add four withholding fields, deductions add five
        // deduction fields, and nothing is rounded.
        return context.Paychecks
            .OrderBy(p => p.PayDate)
            .Select(p =>
            {
                var employee = context.EmployeesById.GetValueOrDefault(p.EmployeeId);
                var taxes = p.FederalWithholding + p.StateWithholding + p.SocialSecurityTax + p.MedicareTax;
                var deductions = p.BenefitPreTaxDeductions + p.BenefitPostTaxDeductions + p.GarnishmentWithholding + p.OtherDeductions + p.AdditionalDeductions;

                return new PayrollRegisterByCheckDateRowDto(
                    CheckDate: p.PayDate,
                    Employee: employee?.FullName ?? p.EmployeeId.ToString("N"),
                    GrossPay: p.GrossPay,
                    Taxes: taxes,
                    Deductions: deductions,
                    NetPay: p.NetPay);
            })
            .ToList();
    }

    public async Task<IReadOnlyList<PtoLiabilityRowDto>> GetPtoLiabilityAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // Reads current leave balances and employees directly; the filter's dates play no part in
        // this report.
        var employees = await db.Employees.AsNoTracking().ToListAsync(cancellationToken);
        // Keyed by employee, so this expects one balance row per employee, because
        // ToDictionaryAsync throws on a repeated key.
        var leave = await db.EmployeeLeaveBalances.AsNoTracking()
            .ToDictionaryAsync(x => x.EmployeeId, cancellationToken);

        // Applies the employee filter when it is set, and the department filter unless it is
        // exactly "All". An employee without a balance row gets 0 PTO hours and so a zero
        // liability.
        return employees.Where(e => !filter.EmployeeId.HasValue || e.Id == filter.EmployeeId.Value)
            .Where(e => filter.Department == "All" || string.Equals(e.Department, filter.Department, StringComparison.OrdinalIgnoreCase))
            .Select(e =>
            {
                var ptoHours = leave.GetValueOrDefault(e.Id)?.PTORemaining ?? 0m;
                // PayRate wins when it is positive and HourlyRate is used otherwise; 12.5 hours at
                // a rate of 18 gives a liability of 225.00.
                var rate = e.PayRate > 0m ? e.PayRate : e.HourlyRate;
                return new PtoLiabilityRowDto(
                    Employee: e.FullName,
                    PtoHours: Round2(ptoHours),
                    PayRate: Round2(rate),
                    LiabilityAmount: Round2(ptoHours * rate));
            })
            .OrderBy(x => x.Employee)
            .ToList();
    }

    private static IEnumerable<string> CandidateEins(Company company)
    {
        // Yields up to two digit-only strings, EIN first and FederalEIN second, with dashes and
        // spaces removed; a value that is blank or has no digits is skipped. Both may be equal,
        // and callers put them into a HashSet.
        var federal = OnlyDigits(company.EIN);
        if (!string.IsNullOrWhiteSpace(federal)) yield return federal;

        var secondary = OnlyDigits(company.FederalEIN);
        if (!string.IsNullOrWhiteSpace(secondary)) yield return secondary;
    }

    /// <summary>
    /// Shows only the last four SSN digits, e.g. "***-**-6789". An unknown employee, or one with
    /// fewer than four digits on file, gives an empty string.
    /// </summary>
    private static string ResolveMaskedSsn(Employee? employee)
    {
        // SSNLast4 is preferred when it is not blank, otherwise the full Ssn is used. A blank
        // SSNLast4 with an Ssn of "987 65 4321" gives the digits 987654321 and so "***-**-4321".
        var digits = OnlyDigits(string.IsNullOrWhiteSpace(employee?.SSNLast4) ? employee?.Ssn : employee.SSNLast4);
        return digits.Length < 4 ? string.Empty : $"***-**-{digits[^4..]}";
    }

    /// <summary>
    /// A null input gives an empty string; char.IsDigit also keeps decimal digits from other
    /// Unicode scripts.
    /// </summary>
    private static string OnlyDigits(string? value) => new((value ?? string.Empty).Where(char.IsDigit).ToArray());

    /// <summary>
    /// Carries the result of LoadPayrollContextAsync: the filtered paychecks, plus every employee
    /// keyed by id whatever the filters, so name and department lookups succeed for any paycheck.
    /// </summary>
    private sealed class PayrollContext
    {
        public List<Paycheck> Paychecks { get; set; } = [];
        public Dictionary<Guid, Employee> EmployeesById { get; set; } = new();
    }

    /// <summary>
    /// Rounds half away from zero rather than to even: 2.345 becomes 2.35 and -2.345 becomes -2.35,
    /// where the default banker's rounding would give 2.34.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    private static bool TryParseDecimal(string value, out decimal number)
    {
        // Strips dollar signs, commas and surrounding spaces, so "$1,234.50" becomes "1234.50"; a
        // null input is treated as empty.
        var cleaned = (value ?? string.Empty)
            .Replace("$", string.Empty)
            .Replace(",", string.Empty)
            .Trim();

        // Only the trailing percent sign is removed and the number is not scaled, so "7.5%" parses
        // as 7.5.
        if (cleaned.EndsWith("%", StringComparison.Ordinal))
            cleaned = cleaned.TrimEnd('%');

        // Tries the invariant culture first and the current culture second. NumberStyles.Any also
        // allows parentheses for negatives, so "(12.50)" parses as -12.50. On failure the result
        // is false and number is 0.
        return decimal.TryParse(cleaned, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out number)
            || decimal.TryParse(cleaned, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out number);
    }

    /// <summary>
    /// Checks are ordered, so High wins first: two or more items needing review, or an average
    /// below 80, is "High". Then one item or an average from 80 up to just below 90 is "Medium".
    /// For example, 0 items with 85 is Medium, 1 item with 95 is Medium, and 0 items with exactly
    /// 90 is Low.
    /// </summary>
    private static string ResolveRiskBand(int needsReviewCount, decimal averageScore)
    {
        if (needsReviewCount >= 2 || averageScore < 80m)
            return "High";

        if (needsReviewCount > 0 || averageScore < 90m)
            return "Medium";

        return "Low";
    }

    /// <summary>
    /// Any label other than "High" or "Medium", including an unexpected one, gets the Low colour.
    /// </summary>
    private static string ResolveRiskBandBackgroundHex(string riskBand)
    {
        return riskBand switch
        {
            "High" => "#FDECEC",
            "Medium" => "#FFF8E1",
            _ => "#E8F5E9"
        };
    }

    /// <summary>
    /// Uses the same fallback as the background mapping, so an unknown label is shown in the Low
    /// foreground colour.
    /// </summary>
    private static string ResolveRiskBandForegroundHex(string riskBand)
    {
        return riskBand switch
        {
            "High" => "#991B1B",
            "Medium" => "#92400E",
            _ => "#14532D"
        };
    }

    /// <summary>
    /// TaxTotal is filled with the sum of federal, state, Social Security and Medicare withholding
    /// for the department.
    /// </summary>
    public sealed record PayrollSummaryRowDto(string Department, int EmployeeCount, decimal GrossPay, decimal NetPay, decimal TaxTotal);

    /// <summary>
    /// EmployeeSsnMasked holds the output of ResolveMaskedSsn and is empty when no usable SSN is on
    /// file.
    /// </summary>
    public sealed record PayrollDetailRowDto(DateTime PayDate, string Employee, string EmployeeSsnMasked, string Department, decimal Hours, decimal OvertimeHours, decimal GrossPay, decimal NetPay);

    public sealed partial record EmployerTaxesRowDto(string Period, decimal FederalWithholding, decimal SocialSecurityTax, decimal MedicareTax, decimal StateWithholding);

    /// <summary>
    /// Routes a free-text error message to a correction area by keyword. The first match wins and
    /// the checks are ordinal substring tests, so "State withholding for the year" hits "year" and
    /// gives FilingPeriod before withholding is checked, and a word such as "being" matches "ein"
    /// and gives EmployerInfo. A null message, or one with no keyword, gives CompanyInfo.
    /// </summary>
    private static string ResolveCorrectionTarget(string message)
    {
        var text = (message ?? string.Empty).ToLowerInvariant();
        if (text.Contains("ein") || text.Contains("employer"))
            return "EmployerInfo";
        if (text.Contains("period") || text.Contains("quarter") || text.Contains("year"))
            return "FilingPeriod";
        if (text.Contains("signature") || text.Contains("pin"))
            return "SignatureSettings";
        if (text.Contains("withholding") || text.Contains("tax") || text.Contains("wage") || text.Contains("variance"))
            return "PayrollTotals";
        return "CompanyInfo";
    }

    /// <summary>
    /// Turns a JSON object, or its nested "certificateDetails" object, into case-insensitive
    /// key/value text. Null or blank input, a non-object, or malformed JSON all give an empty
    /// dictionary.
    /// </summary>
    private static Dictionary<string, string> ParseCertificateDetails(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new(StringComparer.OrdinalIgnoreCase);
        }

        try
        {
            using var document = JsonDocument.Parse(json);
            // When the root is not an object, TryGetProperty throws InvalidOperationException, and
            // the catch below turns that into an empty result.
            var details = document.RootElement.TryGetProperty("certificateDetails", out var nested)
                ? nested
                : document.RootElement;

            if (details.ValueKind != JsonValueKind.Object)
            {
                return new(StringComparer.OrdinalIgnoreCase);
            }

            var parsed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in details.EnumerateObject())
            {
                // Numbers keep their raw JSON text, so 12.50 stays "12.50". Arrays join each
                // element's text with " | ". Null, nested objects and any other kind become an
                // empty string.
                var value = property.Value.ValueKind switch
                {
                    JsonValueKind.String => property.Value.GetString() ?? string.Empty,
                    JsonValueKind.Number => property.Value.GetRawText(),
                    JsonValueKind.True => "true",
                    JsonValueKind.False => "false",
                    JsonValueKind.Array => string.Join(" | ", property.Value.EnumerateArray().Select(x => x.ToString())),
                    _ => string.Empty
                };

                // Keys are case-insensitive, so "Name" and "name" share one entry and the later
                // value wins.
                parsed[property.Name] = value;
            }

            return parsed;
        }
        catch
        {
            return new(StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Flattens the "bracketTrace" array of a trace into one line. Each object becomes a bracketed
    /// summary and the summaries are joined with " | ". Missing or malformed input, a missing
    /// array, or an array with no objects gives an empty string.
    /// </summary>
    private static string ParseBracketBreakdown(string? traceJson)
    {
        if (string.IsNullOrWhiteSpace(traceJson))
        {
            return string.Empty;
        }

        try
        {
            using var document = JsonDocument.Parse(traceJson);
            var root = document.RootElement;
            if (!root.TryGetProperty("bracketTrace", out var bracketTrace) || bracketTrace.ValueKind is not JsonValueKind.Array)
            {
                return string.Empty;
            }

            // Non-object entries are skipped, and missing fields fall back to "Unknown", "Bracket"
            // or 0. A field that is present but of the wrong type, such as a string
            // "taxableAmount", makes GetDecimal throw, and the catch then returns an empty string
            // for the whole trace.
            var lines = bracketTrace.EnumerateArray()
                .Where(x => x.ValueKind == JsonValueKind.Object)
                .Select(x => new
                {
                    Source = x.TryGetProperty("source", out var sourceEl) ? sourceEl.GetString() : "Unknown",
                    Label = x.TryGetProperty("label", out var labelEl) ? labelEl.GetString() : "Bracket",
                    Taxable = x.TryGetProperty("taxableAmount", out var taxableEl) ? taxableEl.GetDecimal() : 0m,
                    Rate = x.TryGetProperty("ratePercent", out var rateEl) ? rateEl.GetDecimal() : 0m,
                    Tax = x.TryGetProperty("taxBeforeCredit", out var taxBeforeCreditEl) ? taxBeforeCreditEl.GetDecimal() : 0m,
                    Credit = x.TryGetProperty("creditHourlyApplied", out var creditEl) ? creditEl.GetDecimal() : 0m,
                    Net = x.TryGetProperty("netAfterCredit", out var netEl) ? netEl.GetDecimal() : 0m
                })
                .ToArray();

            if (lines.Length == 0)
            {
                return string.Empty;
            }

            // N2 and N3 format with the current culture: a taxable amount of 1000 at a rate of
            // 5.25 with no other fields gives "[Unknown] Bracket base=1,000.00 rate=5.250
            // gross=0.00 credit=0.00 net=0.00" under an English culture.
            var compactLines = lines.Select(x =>
                $"[{x.Source}] {x.Label} base={x.Taxable:N2} rate={x.Rate:N3} gross={x.Tax:N2} credit={x.Credit:N2} net={x.Net:N2}");

            return string.Join(" | ", compactLines);
        }
        catch
        {
            return string.Empty;
        }
    }

    public async Task<IReadOnlyList<Summary1099RowDto>> GetSummary1099Async(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;
        // Only the filter's date range applies here; the store, employee and department filters
        // are not used.
        var payments = await db.Vendor1099Payments
            .AsNoTracking()
            .Where(x => x.PayDate >= startDate && x.PayDate <= endDate)
            .ToListAsync(cancellationToken);

        // EF translates Contains over the in-memory id list into an IN query; a payment whose
        // vendor row is missing is labelled by its vendor id in 32-hex form.
        var vendors = await db.Vendors
            .AsNoTracking()
            .Where(v => payments.Select(p => p.VendorId).Distinct().Contains(v.Id))
            .ToDictionaryAsync(v => v.Id, cancellationToken);

        // The second figure adds rent, royalties and other income, apart from nonemployee
        // compensation.
        return payments
            .GroupBy(p => p.VendorId)
            .Select(g =>
            {
                var vendorName = vendors.GetValueOrDefault(g.Key)?.Name ?? g.Key.ToString("N");
                return new Summary1099RowDto(
                    vendorName,
                    Round2(g.Sum(x => x.NonEmployeeCompensation)),
                    Round2(g.Sum(x => x.Rent + x.Royalties + x.OtherIncome)),
                    Round2(g.Sum(x => x.FederalWithholding)),
                    Round2(g.Sum(x => x.StateTax)));
            })
            .OrderBy(x => x.Vendor)
            .ToList();
    }

    public async Task<IReadOnlyList<GarnishmentSummaryRowDto>> GetGarnishmentSummaryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;

        // One row per garnishment transaction, not grouped, filtered only by the filter's dates.
        var transactions = await db.GarnishmentTransactions
            .AsNoTracking()
            .Where(x => x.Timestamp >= startDate && x.Timestamp <= endDate)
            .ToListAsync(cancellationToken);

        // The lookups chain in order: orders come from the transactions' garnishment ids, and
        // employees come from those orders, so these queries must stay in this sequence.
        var orders = await db.GarnishmentOrders
            .AsNoTracking()
            .Where(x => transactions.Select(t => t.GarnishmentId).Contains(x.GarnishmentId))
            .ToDictionaryAsync(x => x.GarnishmentId, cancellationToken);

        var employees = await db.Employees
            .AsNoTracking()
            .Where(x => orders.Values.Select(o => o.EmployeeId).Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        return transactions
            .Select(t =>
            {
                var order = orders.GetValueOrDefault(t.GarnishmentId);
                // A transaction without a matching order shows "Unknown" for the employee and "-"
                // for the issuing agency.
                var employee = order is null ? null : employees.GetValueOrDefault(order.EmployeeId);
                return new GarnishmentSummaryRowDto(
                    employee?.FullName ?? "Unknown",
                    order?.IssuingAgency ?? "-",
                    Round2(t.AmountWithheld),
                    t.RemittanceStatus.ToString());
            })
            .OrderBy(x => x.Employee)
            .ToList();
    }

    public async Task<IReadOnlyList<BenefitsSummaryRowDto>> GetBenefitsSummaryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;

        // One row per contribution transaction; employee and plan are reached through the
        // enrollment, so enrollments must be loaded before the two lookups that use them.
        var transactions = await db.BenefitContributionTransactions
            .AsNoTracking()
            .Where(x => x.PayDate >= startDate && x.PayDate <= endDate)
            .ToListAsync(cancellationToken);

        var enrollments = await db.EmployeeBenefitEnrollments
            .AsNoTracking()
            .Where(x => transactions.Select(t => t.EnrollmentId).Contains(x.EnrollmentId))
            .ToDictionaryAsync(x => x.EnrollmentId, cancellationToken);

        var employees = await db.Employees
            .AsNoTracking()
            .Where(x => enrollments.Values.Select(e => e.EmployeeId).Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        var plans = await db.BenefitPlans
            .AsNoTracking()
            .Where(x => enrollments.Values.Select(e => e.BenefitPlanId).Contains(x.BenefitPlanId))
            .ToDictionaryAsync(x => x.BenefitPlanId, cancellationToken);

        return transactions
            .Select(t =>
            {
                var enrollment = enrollments.GetValueOrDefault(t.EnrollmentId);
                var employee = enrollment is null ? null : employees.GetValueOrDefault(enrollment.EmployeeId);
                // Without an enrollment, both the employee and the plan stay null and display as
                // "Unknown" and "Unknown Plan".
                var plan = enrollment is null ? null : plans.GetValueOrDefault(enrollment.BenefitPlanId);

                return new BenefitsSummaryRowDto(
                    employee?.FullName ?? "Unknown",
                    plan?.Name ?? "Unknown Plan",
                    Round2(t.EmployeeContributionAmount),
                    Round2(t.EmployerContributionAmount));
            })
            .OrderBy(x => x.Employee)
            .ToList();
    }

    public async Task<IReadOnlyList<DirectDepositBatchRowDto>> GetDirectDepositBatchAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;

        // Only the filter's date range applies here, and each paycheck in range yields one batch
        // row.
        var paychecks = await db.Paychecks
            .AsNoTracking()
            .Where(x => x.PayDate >= startDate && x.PayDate <= endDate)
            .ToListAsync(cancellationToken);

        var employees = await db.Employees
            .AsNoTracking()
            .Where(x => paychecks.Select(p => p.EmployeeId).Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        // Keyed by employee, so this expects at most one deposit account per employee, because
        // ToDictionaryAsync throws on a repeated key. An employee with no account shows "N/A" for
        // both the bank and the prenote status.
        var accounts = await db.DirectDepositAccounts
            .AsNoTracking()
            .Where(x => paychecks.Select(p => p.EmployeeId).Contains(x.EmployeeId))
            .ToDictionaryAsync(x => x.EmployeeId, cancellationToken);

        return paychecks
            .Select(p =>
            {
                var employee = employees.GetValueOrDefault(p.EmployeeId);
                var account = accounts.GetValueOrDefault(p.EmployeeId);

                return new DirectDepositBatchRowDto(
                    p.PayDate,
                    employee?.FullName ?? p.EmployeeId.ToString("N"),
                    account?.BankName ?? "N/A",
                    Round2(p.NetPay),
                    account?.PrenoteStatus.ToString() ?? "N/A");
            })
            .OrderBy(x => x.PayDate)
            .ThenBy(x => x.Employee)
            .ToList();
    }

    public async Task<IReadOnlyList<RetroPayAuditRowDto>> GetRetroPayAuditAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;

        // Keeps only RetroPay and Supplemental corrections, comparing the calendar day of
        // CreatedAt with the inclusive date range.
        var corrections = await db.PayrollCorrections
            .AsNoTracking()
            .Where(x => x.CorrectionType == PayrollCorrectionType.RetroPay || x.CorrectionType == PayrollCorrectionType.Supplemental)
            .Where(x => x.CreatedAt.Date >= startDate && x.CreatedAt.Date <= endDate)
            .ToListAsync(cancellationToken);

        var employees = await db.Employees
            .AsNoTracking()
            .Where(x => corrections.Select(c => c.EmployeeId).Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        return corrections
            .Select(c =>
            {
                var employee = employees.GetValueOrDefault(c.EmployeeId);

                // The hours figure adds regular and overtime deltas before rounding, so +3 regular
                // and -1 overtime show as 2.00.
                return new RetroPayAuditRowDto(
                    employee?.FullName ?? c.EmployeeId.ToString("N"),
                    Round2(c.RegularHoursDelta + c.OvertimeHoursDelta),
                    Round2(c.NetPayDelta),
                    c.CreatedAt,
                    c.CreatedBy);
            })
            .OrderByDescending(x => x.CreatedAt)
            .ToList();
    }

    public async Task<IReadOnlyList<PayrollCorrectionsAuditRowDto>> GetPayrollCorrectionsAuditAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;

        // Covers every correction type, with the same date test as the retro-pay audit.
        var corrections = await db.PayrollCorrections
            .AsNoTracking()
            .Where(x => x.CreatedAt.Date >= startDate && x.CreatedAt.Date <= endDate)
            .ToListAsync(cancellationToken);

        var employees = await db.Employees
            .AsNoTracking()
            .Where(x => corrections.Select(c => c.EmployeeId).Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        return corrections
            .Select(c =>
            {
                var employee = employees.GetValueOrDefault(c.EmployeeId);

                return new PayrollCorrectionsAuditRowDto(
                    employee?.FullName ?? c.EmployeeId.ToString("N"),
                    c.CorrectionType.ToString(),
                    Round2(c.NetPayDelta),
                    c.CreatedAt,
                    c.Status.ToString());
            })
            .OrderByDescending(x => x.CreatedAt)
            .ToList();
    }

    public async Task<IReadOnlyList<AuthorizationPolicyAuditRowDto>> GetAuthorizationPolicyAuditAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;

        // Matches the company and the action type, then takes the 800 most recent rows, because
        // the ordering comes before the Take.
        var rows = await db.AuditTrailEntries
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.ActionType == "AuthorizationPolicyCheck")
            .Where(x => x.TimestampUtc.Date >= startDate && x.TimestampUtc.Date <= endDate)
            .OrderByDescending(x => x.TimestampUtc)
            .Take(800)
            .ToListAsync(cancellationToken);

        // A Reference beginning with "Allowed:" in any case is shown as Allowed; every other
        // reference is shown as Denied.
        return rows
            .Select(x => new AuthorizationPolicyAuditRowDto(
                x.TimestampUtc,
                x.Module,
                x.EntityId,
                x.Reference.StartsWith("Allowed:", StringComparison.OrdinalIgnoreCase) ? "Allowed" : "Denied",
                x.UserRole,
                x.UserName,
                x.Reference))
            .ToList();
    }

    public async Task<IReadOnlyList<PayrollTaxReplayAuditRowDto>> GetPayrollTaxReplayAuditAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;

        // Keeps the 500 most recent tax snapshots in the range; the paycheck and employee lookups
        // below use only these.
        var snapshots = await db.PayrollTaxComputationSnapshots
            .AsNoTracking()
            .Where(x => x.CapturedAtUtc.Date >= startDate && x.CapturedAtUtc.Date <= endDate)
            .OrderByDescending(x => x.CapturedAtUtc)
            .Take(500)
            .ToListAsync(cancellationToken);

        var paycheckIds = snapshots.Select(x => x.PaycheckId).Distinct().ToList();
        var employeeIds = snapshots.Select(x => x.EmployeeId).Distinct().ToList();

        var paychecks = await db.Paychecks
            .AsNoTracking()
            .Where(x => paycheckIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        var employees = await db.Employees
            .AsNoTracking()
            .Where(x => employeeIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        return snapshots.Select(snapshot =>
        {
            var trace = ParseTrace(snapshot.TraceJson);
            // A trace with no replay value falls back to the recorded amount, which makes that
            // delta 0.
            var replayFederal = trace.GetValueOrDefault("replayFederalFromRuleset", snapshot.FederalWithholding);
            var replayState = trace.GetValueOrDefault("replayStateFromRuleset", snapshot.StateWithholding);

            var federalDelta = Round2(snapshot.FederalWithholding - replayFederal);
            var stateDelta = Round2(snapshot.StateWithholding - replayState);

            var paycheck = paychecks.GetValueOrDefault(snapshot.PaycheckId);
            // Recomputes net pay as gross minus every withholding and deduction field on the
            // stored paycheck. When that paycheck is missing, the snapshot's own net is used, so
            // the net delta is 0.
            var replayNet = paycheck is null
                ? snapshot.NetPay
                : Round2(
                    paycheck.GrossPay
                    - paycheck.FederalWithholding
                    - paycheck.StateWithholding
                    - paycheck.LocalWithholding
                    - paycheck.SocialSecurityTax
                    - paycheck.MedicareTax
                    - paycheck.BenefitPreTaxDeductions
                    - paycheck.BenefitPostTaxDeductions
                    - paycheck.GarnishmentWithholding
                    - paycheck.OtherDeductions
                    - paycheck.AdditionalDeductions);

            var netDelta = Round2(snapshot.NetPay - replayNet);

            // Federal and state may each differ by up to 1.00 and net pay by up to 0.05; a federal
            // 120.40 against a replay of 119.70 gives 0.70, which passes if the other two deltas
            // are also within their limits.
            var status = Math.Abs(federalDelta) <= 1m && Math.Abs(stateDelta) <= 1m && Math.Abs(netDelta) <= 0.05m
                ? "Pass"
                : "Review";

            var employeeName = employees.GetValueOrDefault(snapshot.EmployeeId)?.FullName
                ?? snapshot.EmployeeId.ToString("N");

            return new PayrollTaxReplayAuditRowDto(
                snapshot.CapturedAtUtc,
                snapshot.PayrollBatchId.ToString(),
                employeeName,
                snapshot.FilingStatus,
                snapshot.FederalRulesetVersion,
                snapshot.StateRulesetVersion,
                snapshot.FederalWithholding,
                replayFederal,
                federalDelta,
                snapshot.StateWithholding,
                replayState,
                stateDelta,
                snapshot.NetPay,
                replayNet,
                netDelta,
                status);
        }).ToList();
    }

    /// <summary>
    /// Collects the top-level numeric properties of a trace into a case-insensitive map. Blank
    /// input, malformed JSON, or a root that is not an object, where EnumerateObject throws, all
    /// give an empty map.
    /// </summary>
    private static Dictionary<string, decimal> ParseTrace(string traceJson)
    {
        if (string.IsNullOrWhiteSpace(traceJson))
        {
            return new Dictionary<string, decimal>();
        }

        try
        {
            using var doc = JsonDocument.Parse(traceJson);
            var map = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);

            foreach (var property in doc.RootElement.EnumerateObject())
            {
                // Only JSON numbers that fit a decimal are kept; a quoted "12.5" is a string and
                // is skipped.
                if (property.Value.ValueKind == JsonValueKind.Number && property.Value.TryGetDecimal(out var value))
                {
                    map[property.Name] = value;
                }
            }

            return map;
        }
        catch
        {
            return new Dictionary<string, decimal>();
        }
    }

    public async Task<IReadOnlyList<BankFeedSyncOpsRowDto>> GetBankFeedSyncOpsAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;
        // Checks CompanyId as well as dates and keeps the 500 newest runs by start time.
        var rows = await db.BankFeedSyncRuns.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .Where(x => x.StartedAtUtc.Date >= start && x.StartedAtUtc.Date <= end)
            .OrderByDescending(x => x.StartedAtUtc)
            .Take(500)
            .ToListAsync(cancellationToken);
        // A run with no imported statement shows an empty statement id.
        return rows.Select(x => new BankFeedSyncOpsRowDto(x.StartedAtUtc, x.ProviderName, x.AccountName, x.Status, x.ImportedTransactionCount, x.ImportedStatementId?.ToString() ?? string.Empty, x.TriggeredBy, x.ErrorMessage)).ToList();
    }

    public async Task<IReadOnlyList<ComplianceScoringRowDto>> GetComplianceScoringHistoryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        // The host database holds every company's score history, so the CompanyId condition is
        // what scopes the rows.
        await using var db = await _appDbFactory.CreateDbContextAsync(cancellationToken);
        // The upper bound is midnight at the start of the day after the end date, compared
        // inclusively, so the whole end day is covered.
        var history = await db.ComplianceScoreHistory
            .AsNoTracking()
            .Where(c => c.CompanyId == companyId && 
                       c.Timestamp >= filter.StartDate.Date && 
                       c.Timestamp <= filter.EndDate.Date.AddDays(1))
            .OrderBy(c => c.Timestamp)
            .ToListAsync(cancellationToken);

        return [.. history.Select(r => new ComplianceScoringRowDto(
            r.Timestamp,
            r.Score))];
    }

    public async Task<IReadOnlyList<EmployerContributionSummaryRowDto>> GetEmployerContributionSummaryAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        await using var ctx = _companyDbFactory.CreateDbContext(companyId);

        // Voided paychecks are excluded; the Social Security and Medicare rows sum the same
        // paycheck tax fields that the other reports use.
        var paychecks = await ctx.Paychecks
            .AsNoTracking()
            .Where(p => !p.IsVoid && p.PayDate.Date >= filter.StartDate.Date && p.PayDate.Date <= filter.EndDate.Date)
            .ToListAsync(cancellationToken);

        // Benefit transactions are filtered by pay date only, and only the employer share is
        // summed.
        var benefitContributions = await ctx.BenefitContributionTransactions
            .AsNoTracking()
            .Where(b => b.PayDate.Date >= filter.StartDate.Date && b.PayDate.Date <= filter.EndDate.Date)
            .ToListAsync(cancellationToken);

        return
        [
            new EmployerContributionSummaryRowDto("Social Security", Round2(paychecks.Sum(x => x.SocialSecurityTax))),
            new EmployerContributionSummaryRowDto("Medicare", Round2(paychecks.Sum(x => x.MedicareTax))),
            new EmployerContributionSummaryRowDto("Benefits", Round2(benefitContributions.Sum(x => x.EmployerContributionAmount))),
        ];
    }

    public async Task<IReadOnlyList<EFileStatusRowDto>> GetEFileStatusAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        // Without a company record there are no EINs to match, so the report is empty.
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
        if (company == null)
        {
            return Array.Empty<EFileStatusRowDto>();
        }

        // Every EIN this company may have filed under.
        var eins = CandidateEins(company).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Query the host DB for E-File submission records.
        await using var ctx = await _appDbFactory.CreateDbContextAsync(cancellationToken);
        // Loads every host submission in the window and then keeps, in memory, those whose
        // EmployerEIN is in the company's EIN set; a company with no EIN on file matches nothing.
        var submissions = await ctx.EFileSubmissionRecords
            .AsNoTracking()
            .Where(x => x.SubmittedUtc >= filter.StartDate.Date && x.SubmittedUtc <= filter.EndDate.Date.AddDays(1))
            .OrderByDescending(x => x.SubmittedUtc)
            .ToListAsync(cancellationToken);

        return submissions
            .Where(r => !string.IsNullOrWhiteSpace(r.EmployerEIN) && eins.Contains(r.EmployerEIN))
            .Select(r => new EFileStatusRowDto(r.FormType, r.Period, r.Status, r.SubmittedUtc, r.AcknowledgedUtc, r.Jurisdiction))
            .ToList();
    }

    /// <summary>
    /// Merges two sources of filing exceptions: company tax snapshots that did not pass, and the
    /// company's rejected or failed e-file submissions.
    /// </summary>
    public async Task<IReadOnlyList<FilingGateExceptionRowDto>> GetPayrollFilingGateLogRowsAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = new List<FilingGateExceptionRowDto>();
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;

        // This block disposes the company context before the host context is opened, so only one
        // context is open at a time.
        await using (var ctx = _companyDbFactory.CreateDbContext(companyId))
        {
            var snapshots = await ctx.PayrollTaxComputationSnapshots
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId && x.CapturedAtUtc.Date >= start && x.CapturedAtUtc.Date <= end)
                .OrderByDescending(x => x.CapturedAtUtc)
                .ToListAsync(cancellationToken);
            foreach (var snapshot in snapshots)
            {
                // Any status other than "Pass", compared case-insensitively and including a null
                // status, becomes a Warning row. The fixed message routes to PayrollTotals because
                // it contains "tax".
                if (!string.Equals(snapshot.ValidationStatus, "Pass", StringComparison.OrdinalIgnoreCase))
                {
                    rows.Add(new FilingGateExceptionRowDto(
                        snapshot.CapturedAtUtc,
                        "PayrollTaxSnapshot",
                        "Warning",
                        snapshot.PayrollBatchId.ToString(),
                        $"Snapshot status={snapshot.ValidationStatus}; paycheck={snapshot.PaycheckId}",
                        "Review",
                        ResolveCorrectionTarget("snapshot payroll tax variance")));
                }
            }
        }

        // A missing company contributes no submission rows, and only snapshot warnings are
        // returned.
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
        if (company is not null)
        {
            // Only submissions filed under one of the company's EINs are considered; with no EIN
            // on file, none are.
            var eins = CandidateEins(company).ToHashSet(StringComparer.OrdinalIgnoreCase);
            await using var appDb = await _appDbFactory.CreateDbContextAsync(cancellationToken);
            var submissions = await appDb.EFileSubmissionRecords
                .AsNoTracking()
                .Where(x => x.SubmittedUtc.Date >= start && x.SubmittedUtc.Date <= end)
                .OrderByDescending(x => x.SubmittedUtc)
                .ToListAsync(cancellationToken);
            // The status match is exact and case-sensitive against the three failure values.
            foreach (var submission in submissions
                         .Where(x => eins.Contains(x.EmployerEIN))
                         .Where(x => x.Status == "Rejected" || x.Status == "Failed" || x.Status == "NeedsCorrection")
                         .ToList())
            {
                // The detail is the raw error JSON, or a fixed message when it is blank; the
                // correction target comes from that JSON text, and null gives CompanyInfo.
                rows.Add(new FilingGateExceptionRowDto(
                    submission.SubmittedUtc,
                    "EFileSubmission",
                    "Critical",
                    $"{submission.Jurisdiction}:{submission.FormType}:{submission.Period}",
                    string.IsNullOrWhiteSpace(submission.ErrorMessagesJson) ? "Submission rejected or failed." : submission.ErrorMessagesJson!,
                    "CorrectAndResubmit",
                    ResolveCorrectionTarget(submission.ErrorMessagesJson)));
            }
        }

        // The 500-row cap applies after both sources are merged and sorted, so it keeps the newest
        // exceptions of either kind.
        return rows.OrderByDescending(x => x.DetectedAtUtc).Take(500).ToList();
    }

/// <summary>
/// Splits each employee's gross pay across stores in proportion to the hours they worked at each.
/// For example, 30 hours at store A and 10 at store B with a gross of 800 puts 600 on A and 200 on
/// B.
/// </summary>
public async Task<IReadOnlyList<MultiStoreLaborAllocationRowDto>> GetMultiStoreLaborAllocationAsync(
    Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
{
    await using var db = _companyDbFactory.CreateDbContext(companyId);

    var entries = await db.TimeEntries
        .AsNoTracking()
        .Where(t => t.ClockIn.Date >= filter.StartDate.Date && t.ClockIn.Date <= filter.EndDate.Date)
        .ToListAsync(cancellationToken);

    var paychecks = await db.Paychecks
        .AsNoTracking()
        .Where(p => !p.IsVoid && p.PayDate.Date >= filter.StartDate.Date && p.PayDate.Date <= filter.EndDate.Date)
        .ToListAsync(cancellationToken);

    // Total hours per employee across all stores in the window; these are the denominators for the
    // shares below.
    var hoursByEmployee = entries
        .GroupBy(e => e.EmployeeId)
        .ToDictionary(g => g.Key, g => g.Sum(x => x.RegularHours + x.OvertimeHours));

    // Gross per employee from non-void paychecks dated in the same window; an employee with hours
    // but no paycheck adds 0 labor.
    var payByEmployee = paychecks
        .GroupBy(p => p.EmployeeId)
        .ToDictionary(g => g.Key, g => g.Sum(x => x.GrossPay));

    var rows = new List<MultiStoreLaborAllocationRowDto>();
    foreach (var g in entries.GroupBy(e => e.StoreId))
    {
        decimal hours = g.Sum(x => x.RegularHours + x.OvertimeHours);
        decimal labor = 0m;
        foreach (var e in g)
        {
            var empHours = hoursByEmployee.GetValueOrDefault(e.EmployeeId);
            // Skips entries whose employee has no positive total hours, so the share below never
            // divides by zero.
            if (empHours <= 0) continue;
            // Each entry adds its own fraction of the employee's gross, and summing these over the
            // store's entries gives the store's share.
            var share = (e.RegularHours + e.OvertimeHours) / empHours;
            labor += payByEmployee.GetValueOrDefault(e.EmployeeId) * share;
        }
        // Hours and labor are rounded only here; the count is the number of distinct employees
        // with entries at the store.
        rows.Add(new MultiStoreLaborAllocationRowDto(g.Key, Round2(hours), Round2(labor), g.Select(x => x.EmployeeId).Distinct().Count()));
    }

    return rows.OrderBy(r => r.Store).ToList();
}

    // 🔥 Request Payroll Context
    private async Task<PayrollContext> LoadPayrollContextAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken)
    {
        // Loads all employees and only the matching paychecks; every filter after the query runs
        // in memory on the loaded lists.
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var employees = await db.Employees
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        // Voided checks are dropped, and the range compares calendar days, so both the start and
        // the end day are included.
        var paychecks = await db.Paychecks
            .AsNoTracking()
            .Where(p =>
                !p.IsVoid &&
                p.PayDate.Date >= filter.StartDate.Date &&
                p.PayDate.Date <= filter.EndDate.Date)
            .ToListAsync(cancellationToken);

        if (filter.EmployeeId.HasValue)
        {
            paychecks = paychecks
                .Where(p => p.EmployeeId == filter.EmployeeId.Value)
                .ToList();
        }

        // Any department value other than "All", in any case, narrows the paychecks to that
        // department's employees; a null Department matches employees whose department is null.
        if (!string.Equals(
                filter.Department,
                "All",
                StringComparison.OrdinalIgnoreCase))
        {
            var departmentEmployees = employees
                .Where(e =>
                    string.Equals(
                        e.Department,
                        filter.Department,
                        StringComparison.OrdinalIgnoreCase))
                .Select(e => e.Id)
                .ToHashSet();

            paychecks = paychecks
                .Where(p => departmentEmployees.Contains(p.EmployeeId))
                .ToList();
        }

        // Store filtering uses the employee's StoreAssignment, so a paycheck follows the store its
        // employee is assigned to now; these filters combine with the ones above.
        if (!string.Equals(
                filter.Store,
                "All",
                StringComparison.OrdinalIgnoreCase))
        {
            var storeEmployees = employees
                .Where(e =>
                    string.Equals(
                        e.StoreAssignment,
                        filter.Store,
                        StringComparison.OrdinalIgnoreCase))
                .Select(e => e.Id)
                .ToHashSet();

            paychecks = paychecks
                .Where(p => storeEmployees.Contains(p.EmployeeId))
                .ToList();
        }

        // EmployeesById holds every employee, not just the filtered ones, and ToDictionary expects
        // unique ids.
        return new PayrollContext
        {
            Paychecks = paychecks,
            EmployeesById =
                employees.ToDictionary(
                    e => e.Id,
                    e => e)
        };
    }
}

/// <summary>
/// Holds the descriptive fields for one report entry; every string defaults to empty, so none is
/// null.
/// </summary>
public sealed class ReportDefinition
{
    public ReportCategory Category { get; set; }

    public string Key { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// Holds a rendered report as column names plus string-valued rows, with header fields for the
/// company, the period and the confidentiality label. The lists default to empty arrays rather than
/// null.
/// </summary>
public sealed class ReportDataTable
{
    public string ReportKey { get; set; } = string.Empty;

    public string ReportTitle { get; set; } = string.Empty;

    public string CompanyName { get; set; } = string.Empty;

    public string ReportPeriodLabel { get; set; } =
        string.Empty;

    /// <summary>
    /// Takes the local machine time when the object is constructed, unless the caller sets it.
    /// </summary>
    public DateTime GeneratedAtLocal { get; set; } =
        DateTime.Now;

    public string ConfidentialityLabel { get; set; } =
        "CONFIDENTIAL";

    public IReadOnlyList<string> Columns { get; set; } =
        Array.Empty<string>();

    public IReadOnlyList<
        Dictionary<string, string>
    > Rows { get; set; } =
        Array.Empty<Dictionary<string, string>>();
}

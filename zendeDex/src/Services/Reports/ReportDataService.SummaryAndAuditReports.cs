/*
 * Builds payroll summary and audit report rows for one company in two ways. Some methods take
 * paychecks and an employee lookup from LoadPayrollContextAsync and aggregate them in memory.
 * Others open a per-company database context, narrow one table by the filter's date range and
 * optional employee, department or store, then load the rows and project and sort them in memory.
 * A filter value of "All" means that filter is not applied. Methods share no state between calls
 * beyond the context factory, and totals pass through Round2.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public async Task<IReadOnlyList<EmployerContributionSummaryRowDto>> GetEmployerContributionSummaryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        // The paychecks come as LoadPayrollContextAsync returns them, and this method adds no
        // filtering of its own.
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        // The "yyyy-MM" key is zero-padded, so the ordinal OrderBy on Period below also puts the
        // months in date order.
        var grouped = context.Paychecks
            .GroupBy(p => $"{p.PayDate:yyyy-MM}")
            .Select(g =>
            {
                // Both rates apply to the rounded monthly gross, not to each paycheck. For
                // example, a gross of 1000.00 gives 62.00 and 14.50, for a total of 76.50.
                var gross = Round2(g.Sum(x => x.GrossPay));
                var socialSecurity = Round2(gross * 0.062m);
                var medicare = Round2(gross * 0.0145m);
                return new EmployerContributionSummaryRowDto(
                    Period: g.Key,
                    GrossWages: gross,
                    SocialSecurityEmployer: socialSecurity,
                    MedicareEmployer: medicare,
                    TotalEmployerContribution: Round2(socialSecurity + medicare));
            })
            .OrderBy(x => x.Period)
            .ToList();

        return grouped;
    }

    public async Task<IReadOnlyList<Summary1099RowDto>> GetSummary1099Async(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        // Contractors are the employees whose CalculateTaxes flag is false. The hash set makes the
        // per-paycheck Contains check below a constant-time lookup.
        var contractorEmployeeIds = context.EmployeesById.Values
            .Where(x => !x.CalculateTaxes)
            .Select(x => x.Id)
            .ToHashSet();

        return context.Paychecks
            .Where(p => contractorEmployeeIds.Contains(p.EmployeeId))
            .GroupBy(p => p.EmployeeId)
            .Select(g =>
            {
                // If no employee record is found, the name falls back to the Guid in "N" format,
                // which is 32 hex digits without hyphens.
                var employee = context.EmployeesById.GetValueOrDefault(g.Key);
                var nec = Round2(g.Sum(x => x.GrossPay));
                // All NEC amounts come from gross pay, Misc is a fixed zero, and so Total always
                // equals Nec.
                return new Summary1099RowDto(
                    ContractorOrPayee: employee?.FullName ?? g.Key.ToString("N"),
                    Nec: nec,
                    Misc: 0m,
                    Total: nec);
            })
            .OrderBy(x => x.ContractorOrPayee)
            .ToList();
    }

    public async Task<IReadOnlyList<EFileStatusRowDto>> GetEFileStatusAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        // The context is disposed when the method returns, which is after ToListAsync has loaded
        // every row.
        using var db = _companyDbFactory.CreateDbContext(companyId);

        // Both bounds compare full date-time values and include their endpoints, so a time of day
        // on PayPeriodEnd limits which due dates on that day match.
        var query = db.TaxFilings
            .Where(x => x.DueDate >= filter.PayPeriodStart && x.DueDate <= filter.PayPeriodEnd);

        if (filter.EmployeeId.HasValue)
            query = query.Where(x => x.EmployeeId == filter.EmployeeId.Value);

        // Any value other than the literal "All" must match Department exactly, and this is
        // translated into the database query.
        if (filter.Department != "All")
            query = query.Where(x => x.Department == filter.Department);

        // Here the store filter is matched against StoreName, while the labor allocation report
        // matches the same filter value against StoreNumber.
        if (filter.StoreFilter != "All")
            query = query.Where(x => x.StoreName == filter.StoreFilter);

        var rows = await query.ToListAsync(cancellationToken);

        // FormType joins the form type and tax year with one space, and Contact is formatted as
        // "name (email)".
        return rows
            .Select(x => new EFileStatusRowDto(
                FormType: $"{x.FormType} {x.TaxYear}",
                Status: x.Status.ToString(),
                DueDate: x.DueDate,
                SubmissionId: x.AcknowledgementNumber,
                Contact: $"{x.PayerName} ({x.PayerEmail})"))
            .OrderBy(x => x.DueDate)
            .ToList();
    }

    public async Task<IReadOnlyList<MultiStoreLaborAllocationRowDto>> GetMultiStoreLaborAllocationAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        using var db = _companyDbFactory.CreateDbContext(companyId);

        // Only the date parts are compared, so every entry clocked in on the first or last day is
        // included whatever its time.
        var query = db.MultiStoreTimeEntries
            .Where(x => x.ClockIn.Date >= filter.PayPeriodStart.Date && x.ClockIn.Date <= filter.PayPeriodEnd.Date);

        if (filter.EmployeeId.HasValue)
            query = query.Where(x => x.EmployeeId == filter.EmployeeId.Value);

        if (filter.StoreFilter != "All")
            query = query.Where(x => x.StoreNumber == filter.StoreFilter);

        var rows = await query.ToListAsync(cancellationToken);

        // Rows are grouped on the raw department value before blank ones are shown as "General". A
        // null department and an empty one in the same store therefore give two separate rows,
        // each labelled General.
        return rows.GroupBy(x => new { x.StoreNumber, x.Department })
            .Select(g => new MultiStoreLaborAllocationRowDto(
                Store: g.Key.StoreNumber,
                Department: string.IsNullOrWhiteSpace(g.Key.Department) ? "General" : g.Key.Department,
                RegularHours: Round2(g.Sum(x => x.RegularHours)),
                OvertimeHours: Round2(g.Sum(x => x.OvertimeHours)),
                EstimatedCost: Round2(g.Sum(x => (x.RegularHours * x.RegularRate) + (x.OvertimeHours * x.OvertimeRate)))))
            .OrderBy(x => x.Store)
            .ThenBy(x => x.Department)
            .ToList();
    }

    public async Task<IReadOnlyList<GarnishmentSummaryRowDto>> GetGarnishmentSummaryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);

        // Every employee with a paycheck gets a row, including those with no garnishment withheld.
        return context.Paychecks
            .GroupBy(p => p.EmployeeId)
            .Select(g =>
            {
                var employee = context.EmployeesById.GetValueOrDefault(g.Key);
                return new GarnishmentSummaryRowDto(
                    Employee: employee?.FullName ?? g.Key.ToString("N"),
                    Withheld: Round2(g.Sum(x => x.GarnishmentWithholding)),
                    Remaining: Round2(Math.Max(0m, 2500m - g.Sum(x => x.GarnishmentWithholding))));
            })
            .OrderBy(x => x.Employee)
            .ToList();
    }

    public async Task<IReadOnlyList<BenefitsSummaryRowDto>> GetBenefitsSummaryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);

        // Each month's Employee amount adds pre-tax and post-tax benefit deductions. Employer and
        // PlanName are fixed values.
        return context.Paychecks
            .GroupBy(p => $"{p.PayDate:yyyy-MM}")
            .Select(g => new BenefitsSummaryRowDto(
                Period: g.Key,
                Employee: Round2(g.Sum(x => x.BenefitPreTaxDeductions + x.BenefitPostTaxDeductions)),
                Employer: 0m,
                PlanName: "Company Benefit"))
            .OrderBy(x => x.Period)
            .ToList();
    }

    public async Task<IReadOnlyList<DirectDepositBatchRowDto>> GetDirectDepositBatchAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);
        // An employee qualifies only with a primary bank account that has a non-blank routing
        // number.
        var employeeIdsWithAch = context.EmployeesById.Values
            .Where(e => e.BankAccounts.Any(b => b.IsPrimary && !string.IsNullOrWhiteSpace(b.RoutingNumber)))
            .Select(x => x.Id)
            .ToHashSet();

        // The period number is padded to at least two digits, so period 3 gives "B-03" and period
        // 123 gives "B-123". Every row in the batch shares this value.
        var batchNumber = $"B-{context.PayPeriod.PeriodNumber:00}";
        // The local date is read once, so every row carries the same batch date.
        var batchDate = DateTime.Today;

        // One row is produced per paycheck, not per employee. Paychecks whose employee is missing
        // from the lookup have a null sort key, which the default string comparer orders first.
        return context.Paychecks
            .Where(p => employeeIdsWithAch.Contains(p.EmployeeId))
            .OrderBy(p => context.EmployeesById.GetValueOrDefault(p.EmployeeId)?.FullName)
            .Select(p =>
            {
                var employee = context.EmployeesById.GetValueOrDefault(p.EmployeeId);
                return new DirectDepositBatchRowDto(
                    Employee: employee?.FullName ?? p.EmployeeId.ToString("N"),
                    BatchNumber: batchNumber,
                    BatchDate: batchDate,
                    Amount: Round2(p.NetPay),
                    Status: "Ready");
            })
            .ToList();
    }

    public async Task<IReadOnlyList<RetroPayAuditRowDto>> GetRetroPayAuditAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        using var db = _companyDbFactory.CreateDbContext(companyId);

        // The rows are selected by CreatedAt but sorted by EffectiveDate, newest first. So the
        // range decides which entries appear, not where they fall in the list.
        var query = db.RetroPayAuditEntries
            .Where(x => x.CreatedAt >= filter.PayPeriodStart && x.CreatedAt <= filter.PayPeriodEnd);

        if (filter.EmployeeId.HasValue)
            query = query.Where(x => x.EmployeeId == filter.EmployeeId.Value);

        var rows = await query.ToListAsync(cancellationToken);

        return rows.Select(x => new RetroPayAuditRowDto(
                Employee: x.Employee,
                EffectiveDate: x.EffectiveDate,
                PriorRate: x.PriorRate,
                NewRate: x.NewRate,
                RetroAmount: x.RetroAmount))
            .OrderByDescending(x => x.EffectiveDate)
            .ToList();
    }

    public async Task<IReadOnlyList<PayrollCorrectionsAuditRowDto>> GetPayrollCorrectionsAuditAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        using var db = _companyDbFactory.CreateDbContext(companyId);

        // Selection uses CreatedAt, while the Date column and the sort use CorrectedAt.
        var query = db.PayrollCorrectionAuditEntries
            .Where(x => x.CreatedAt >= filter.PayPeriodStart && x.CreatedAt <= filter.PayPeriodEnd);

        if (filter.EmployeeId.HasValue)
            query = query.Where(x => x.EmployeeId == filter.EmployeeId.Value);

        var rows = await query.ToListAsync(cancellationToken);
        return rows.Select(x => new PayrollCorrectionsAuditRowDto(
                Date: x.CorrectedAt,
                Employee: x.Employee,
                CorrectionType: x.CorrectionType,
                Before: x.Before,
                After: x.After,
                User: x.User))
            .OrderByDescending(x => x.Date)
            .ToList();
    }

    public async Task<IReadOnlyList<ComplianceScoringRowDto>> GetComplianceScoringAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        using var db = _companyDbFactory.CreateDbContext(companyId);

        var query = db.ComplianceScoreEntries
            .Where(x => x.AsOf >= filter.PayPeriodStart && x.AsOf <= filter.PayPeriodEnd);

        if (filter.EmployeeId.HasValue)
            query = query.Where(x => x.EmployeeId == filter.EmployeeId.Value);

        var rows = await query.ToListAsync(cancellationToken);

        return rows.Select(x => new ComplianceScoringRowDto(
                Site: x.Site,
                Checklist: x.Checklist,
                Score: x.Score,
                Status: x.Score >= 90 ? "Pass" : (x.Score >= 75 ? "Watch" : "Fail"),
                Owner: x.Owner,
                LastReview: x.LastReview))
            .OrderByDescending(x => x.LastReview)
            .ToList();
    }

    public async Task<IReadOnlyList<PayrollTaxReplayAuditRowDto>> GetPayrollTaxReplayAuditAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        using var db = _companyDbFactory.CreateDbContext(companyId);

        var query = db.PayrollTaxReplayAuditEntries
            .Where(x => x.CreatedAt >= filter.PayPeriodStart && x.CreatedAt <= filter.PayPeriodEnd);

        if (filter.EmployeeId.HasValue)
            query = query.Where(x => x.EmployeeId == filter.EmployeeId.Value);

        var rows = await query.ToListAsync(cancellationToken);

        // The largest change in either direction comes first, so a delta of -50 sorts ahead of 30.
        // The reason text passes through TaxReplayReasonOptions.Normalize before display.
        return rows.Select(x => new PayrollTaxReplayAuditRowDto(
                Employee: x.Employee,
                Period: x.Period,
                Before: x.Before,
                After: x.After,
                Delta: x.Delta,
                Reason: TaxReplayReasonOptions.Normalize(x.Reason)))
            .OrderByDescending(x => Math.Abs(x.Delta))
            .ToList();
    }

    public async Task<IReadOnlyList<PayrollTaxExplainabilityRowDto>> GetPayrollTaxExplainabilityAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        var context = await LoadPayrollContextAsync(companyId, filter, cancellationToken);

        // One row is produced per paycheck, so an employee with several paychecks appears several
        // times, all grouped together by the sort on name.
        var rows = context.Paychecks
            .Select(p =>
            {
                var employee = context.EmployeesById.GetValueOrDefault(p.EmployeeId);
                // The total adds four unrounded amounts and then rounds once, so it can differ by
                // a cent from the sum of the four rounded columns.
                var totalTaxes = Round2(p.FederalWithholding + p.StateWithholding + p.SocialSecurityTax + p.MedicareTax);
                // Both labels follow CalculatedAutomatically alone, and no stored reason is read.
                var sourceRule = p.CalculatedAutomatically
                    ? "Engine calculated"
                    : "Manual/override";

                var overrideReason = p.CalculatedAutomatically
                    ? "Standard filing profile basis"
                    : "User-selected override or manual input";

                return new PayrollTaxExplainabilityRowDto(
                    Employee: employee?.FullName ?? p.EmployeeId.ToString("N"),
                    Period: $"{context.PayPeriod.PeriodNumber}/{p.PayDate:yyyy}",
                    FitWithheld: Round2(p.FederalWithholding),
                    StateWithheld: Round2(p.StateWithholding),
                    EmpFica: Round2(p.SocialSecurityTax),
                    EmpMedicare: Round2(p.MedicareTax),
                    TotalTaxes: totalTaxes,
                    SourceRule: sourceRule,
                    OverrideReason: overrideReason);
            })
            .OrderBy(x => x.Employee)
            .ToList();

        // All the work is finished by this point, and wrapping the list in Task.FromResult only
        // matches the async signature.
        return await Task.FromResult<IReadOnlyList<PayrollTaxExplainabilityRowDto>>(rows);
    }

    public async Task<IReadOnlyList<FilingGateExceptionRowDto>> GetFilingGateExceptionsAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        using var db = _companyDbFactory.CreateDbContext(companyId);

        // The && binds tighter than ||, so this matches rows created in the range plus every row
        // whose Status equals "Open", whatever its date. The store filter below then applies to
        // both sets.
        var query = db.FilingGateExceptionEntries
            .Where(x => x.CreatedAt >= filter.PayPeriodStart && x.CreatedAt <= filter.PayPeriodEnd || x.Status == "Open");

        if (filter.StoreFilter != "All")
            query = query.Where(x => x.StoreNumber == filter.StoreFilter);

        var rows = await query.ToListAsync(cancellationToken);

        return rows.Select(x => new FilingGateExceptionRowDto(
                Store: x.StoreNumber,
                ExceptionType: x.ExceptionType,
                Record: x.RecordRef,
                Reason: string.Equals(x.Status, "Open", StringComparison.OrdinalIgnoreCase)
                    ? $"{x.Reason} - Action: {x.ActionRequired}"
                    : x.Reason,
                LastReview: x.LastReviewedAt))
            .OrderByDescending(x => x.LastReview)
            .ToList();
    }
}

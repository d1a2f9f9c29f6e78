/*
 * Builds two audit reports from one company's database, each opening its own context from the
 * factory and keeping records whose timestamp's calendar date falls within the filter's inclusive
 * start and end days. The tax replay audit loads captured tax computation snapshots newest first
 * and passes each one, rebuilt from its stored deduction amounts and rules, to
 * PayrollTaxComputationReplayService.Compare. The retro pay audit loads retroactive corrections
 * with their details and looks up employee names in memory.
 */
using zendeDex.Data;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Leave;
using zendeDex.Models.Payroll;
using zendeDex.Services.Payroll;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public async Task<IReadOnlyList<PayrollTaxReplayAuditRowDto>> GetPayrollTaxReplayAuditAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        // Only dates are compared, so a snapshot captured at 23:59 on the end day is still
        // included.
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var snapshots = await db.PayrollTaxComputationSnapshots
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId &&
                        x.CapturedAtUtc.Date >= start &&
                        x.CapturedAtUtc.Date <= end)
            .OrderByDescending(x => x.CapturedAtUtc)
            .ToListAsync(cancellationToken);

        // With no snapshots, an empty array is returned before any employee or paycheck lookup
        // runs.
        if (snapshots.Count == 0)
            return Array.Empty<PayrollTaxReplayAuditRowDto>();

        // The distinct id lists feed Contains filters, which Entity Framework translates to SQL IN
        // lists.
        var employeeIds = snapshots.Select(x => x.EmployeeId).Distinct().ToList();
        var paycheckIds = snapshots.Select(x => x.PaycheckId).Distinct().ToList();

        var employees = await db.Employees.AsNoTracking()
            .Where(x => employeeIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);
        var paychecks = await db.Paychecks.AsNoTracking()
            .Where(x => paycheckIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        // Each snapshot yields exactly one row, in the same newest-first order. Every input comes
        // from the snapshot, with its capture time as AsOfUtc.
        return snapshots.Select(x => PayrollTaxComputationReplayService.Compare(x, new PayrollTaxComputationReplayInput
        {
            StandardizedMonthlyIncome = x.StandardizedMonthlyIncomeAmount,
            PersonalDeduction = x.PersonalDeductionAmount,
            DependentsDeduction = x.DependentsDeductionAmount,
            InsuranceDeduction = x.InsuranceDeductionAmount,
            UnionDeduction = x.UnionDeductionAmount,
            OtherDeduction = x.OtherDeductionAmount,
            Rules = new PayrollTaxDeductionRuleSnapshot
            {
                DependentCount = x.DependentCount,
                InsuranceExcluded = x.InsuranceExcluded,
                DeductionOverrideMode = x.DeductionOverrideMode
            },
            TaxRateGroupTypeHint = x.TaxRateGroupType,
            CountryCode = x.CountryCode,
            AsOfUtc = x.CapturedAtUtc
        })).ToList();
    }

    public async Task<IReadOnlyList<RetroPayAuditRowDto>> GetRetroPayAuditSummaryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Details are included so the difference amounts can be summed in memory after loading.
        var corrections = await db.PayrollCorrections.AsNoTracking()
            .Include(c => c.Details)
            .Where(c => c.CorrectionType == CorrectionType.Retroactive &&
                        c.CreatedAt.Date >= filter.StartDate.Date &&
                        c.CreatedAt.Date <= filter.EndDate.Date)
            .ToListAsync(cancellationToken);

        // Every employee in the company database is loaded, keyed by Id, for name lookup.
        var employees = await db.Employees.AsNoTracking()
            .ToDictionaryAsync(e => e.Id, cancellationToken);

        // A missing employee gives an empty name, a correction with no details gives a TaxAmount
        // of 0, and ApprovalStatus 2 selects the first status label while any other value selects
        // the second.
        return corrections.Select(c => new RetroPayAuditRowDto
        {
            CorrectionNumber = c.CorrectionNumber,
            EmployeeName = employees.TryGetValue(c.EmployeeId, out var emp) ? emp.FullName : "",
            CreatedAt = c.CreatedAt,
            TaxAmount = c.Details?.Sum(d => d.DifferenceAmount) ?? 0,
            Status = c.ApprovalStatus == 2 ? "Đã duyệt" : "Nháp"
        }).OrderByDescending(r => r.CreatedAt).ToList();
    }
}

using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Models.Security;
using zendeDex.Models.TimeTracking;
using zendeDex.Services.Reports;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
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

    var hoursByEmployee = entries
        .GroupBy(e => e.EmployeeId)
        .ToDictionary(g => g.Key, g => g.Sum(x => x.RegularHours + x.OvertimeHours));

    // Pay is matched by pay date while hours are matched by clock-in date, so both sides use the
    // same range but not always the same work periods.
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
            // Employees with no positive hours in the range have no basis for a split, so their
            // pay is left out of every store.
            if (empHours <= 0) continue;
            // Each entry's share of the employee's range hours. For example, 30 h at store A and
            // 10 h at store B with 1,000 gross gives 750 to A and 250 to B.
            var share = (e.RegularHours + e.OvertimeHours) / empHours;
            labor += payByEmployee.GetValueOrDefault(e.EmployeeId) * share;
        }
        // Rounding happens only after summing, so per-entry shares keep full precision. An
        // employee who worked at several stores is counted in each store's headcount.
        rows.Add(new MultiStoreLaborAllocationRowDto(g.Key, Round2(hours), Round2(labor), g.Select(x => x.EmployeeId).Distinct().Count()));
    }

    return rows.OrderBy(r => r.Store).ToList();
}
    public async Task<IReadOnlyList<PayrollCorrectionsAuditRowDto>> GetPayrollCorrectionsAuditAsync(
        Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {

    await using var db = _companyDbFactory.CreateDbContext(companyId);

    // Corrections are picked by creation date, not by correction date or reference pay date.
    var corrections = await db.PayrollCorrections
        .AsNoTracking()
        .Where(c => c.CreatedAt.Date >= filter.StartDate.Date && c.CreatedAt.Date <= filter.EndDate.Date)
        .ToListAsync(cancellationToken);

    var employees = await db.Employees
        .AsNoTracking()
        .ToDictionaryAsync(e => e.Id, e => e, cancellationToken);

    var rows = corrections
        .Select(c =>
        {
            employees.TryGetValue(c.EmployeeId, out var e);
            return new PayrollCorrectionsAuditRowDto(
                c.CorrectionDate,
                c.Type.ToString(),
                e.FullName,
                c.OriginalAmount,
                c.CorrectAmount,
                c.DifferenceAmount,
                c.ReferencePayDate,
                e.CreatedBy,
                c.CreatedBy);
        })
        .OrderBy(r => r.CorrectionDate)
        .ToList();

    return rows;
}
}

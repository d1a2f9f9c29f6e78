/*
 * Builds payroll corrections audit rows for one company. It loads every correction whose creation
 * date falls in the filter's range, then loads all employees into a dictionary keyed by Id and
 * joins each correction to its employee in memory. The rows come back sorted newest first.
 */
using zendeDex.Models.Payroll;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    /// <summary>
    /// Full payroll correction inventory for the report period.
    /// </summary>
    public async Task<IReadOnlyList<PayrollCorrectionsAuditRowDto>> GetPayrollCorrectionsAuditForPeriodAsync(
        ReportFilter filter,
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        await using var context = _companyDbFactory.CreateDbContext(companyId);
        // Comparing the Date parts on both sides makes the range whole-day inclusive, so a
        // correction made late on EndDate still counts.
        var rows = await context.PayrollCorrections.AsNoTracking()
            .Where(c => c.CreatedAt.Date >= filter.StartDate.Date && c.CreatedAt.Date <= filter.EndDate.Date)
            .ToListAsync(cancellationToken);

        var employees = await context.Employees.AsNoTracking().ToDictionaryAsync(e => e.Id, cancellationToken);

        return rows
            .Select(c =>
            {
                // A missing employee leaves emp null rather than throwing. The employee number
                // then falls back to the raw EmployeeId GUID in hyphenated "D" form, and the name
                // becomes a dash.
                employees.TryGetValue(c.EmployeeId, out var emp);
                var numStr = emp?.EmployeeNumber ?? c.EmployeeId.ToString("D");
                var name = emp != null ? $"{emp.FirstName} {emp.LastName}".Trim() : "—";
                var repayment = c.RepaymentDate.ToString("yyyy-MM-dd");
                // The year and month of the repayment period are appended in brackets, with the
                // month zero-padded, so month 3 renders as "03".
                if (c.RepaymentPeriod != null)
                    repayment += $" ({c.RepaymentPeriod.Year}-{c.RepaymentPeriod.Month:00})";

                return new PayrollCorrectionsAuditRowDto(
                    c.CreatedAt,
                    c.AdjustmentCycleIndex,
                    c.AdjustmentCycleId,
                    numStr,
                    name,
                    c.GrossDifference,
                    c.NetDifference,
                    c.AdjustmentType.ToString(),
                    c.Reason,
                    repayment);
            })
            .OrderByDescending(x => x.CreatedAt)
            .ToList();
    }
}

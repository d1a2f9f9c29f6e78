/*
 * Builds the payroll-corrections audit report for one company by loading corrections created
 * within the filter's date range, matching each to its employee in memory, and returning rows
 * sorted by correction date.
 */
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
    public async Task<IReadOnlyList<PayrollCorrectionsAuditRowDto>> GetPayrollCorrectionsAuditAsync(
        Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {

    await using var db = _companyDbFactory.CreateDbContext(companyId);

    var corrections = await db.PayrollCorrections
        .AsNoTracking()
        .Where(c => c.CreatedAt.Date >= filter.StartDate.Date && c.CreatedAt.Date <= filter.EndDate.Date)
        .ToListAsync(cancellationToken);

    // All employees are loaded once, so each correction is matched without a further query.
    var employees = await db.Employees
        .AsNoTracking()
        .ToDictionaryAsync(e => e.Id, e => e, cancellationToken);

    var rows = corrections
        .Select(c =>
        {
            // A correction with no matching employee still yields a row, with an empty name.
            employees.TryGetValue(c.EmployeeId, out var e);
            return new PayrollCorrectionsAuditRowDto(
                c.CorrectionDate,
                c.Type.ToString(),
                e?.FullName ?? string.Empty,
                c.OriginalAmount,
                c.CorrectAmount,
                c.DifferenceAmount,
                c.ReferencePayDate,
                e is null ? default : e.CreatedBy,
                c.CreatedBy);
        })
        .OrderBy(r => r.CorrectionDate)
        .ToList();

    return rows;
}
}

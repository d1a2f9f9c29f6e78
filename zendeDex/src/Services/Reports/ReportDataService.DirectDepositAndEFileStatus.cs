/*
 * Builds two report row lists for one company, limited to a ReportFilter date range. Direct
 * deposit rows come from the company's own context and join paychecks to employees and deposit
 * accounts in memory. E-file rows come from the application context and use the company record to
 * pick an identifier. Both compare only the date part, so the whole start and end days are
 * included.
 */
using zendeDex.Database.Repositories;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Models.DirectDeposit;
using Microsoft.EntityFrameworkCore;
using zendeDex.Models.Core;
using zendeDex.Models.Timekeeping;
using zendeDex.Models.Time;
using zendeDex.Services.Tax;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Models.Leave;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public async Task<IReadOnlyList<DirectDepositBatchRowDto>> GetDirectDepositBatchesAsync(Guid companyId, ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var payChecks = await db.Paychecks
            .AsNoTracking()
            .Where(p => p.IsDirectDeposit && 
                       !p.IsVoid && 
                       p.PayDate.Date >= filter.StartDate.Date && 
                       p.PayDate.Date <= filter.EndDate.Date)
            .ToListAsync(cancellationToken);

        var employees = await db.Employees
            .AsNoTracking()
            .ToDictionaryAsync(e => e.Id, cancellationToken);

        // These are keyed by EmployeeId, so ToDictionaryAsync throws if any employee has more than
        // one account row.
        var accounts = await db.DirectDepositAccounts
            .AsNoTracking()
            .ToDictionaryAsync(a => a.EmployeeId, cancellationToken);

        // Sorting happens in memory after mapping: first by pay date, then by the "Last, First"
        // label.
        return payChecks
            .Select(p =>
            {
                // If the employee or account lookup finds nothing, the value is null. A paycheck
                // for missing employee 42 is labelled "Employee #42", and one with no account
                // shows as US ACH.
                var employee = employees.TryGetValue(p.EmployeeId, out var emp) ? emp : null;
                var account = accounts.TryGetValue(p.EmployeeId, out var acc) ? acc : null;

                return new DirectDepositBatchRowDto(

                    p.PayDate,
                    employee is null ? $"Employee #{p.EmployeeId}" : $"{employee.LastName}, {employee.FirstName}",
                    p.NetPay,
                    account?.IsCanada == true ? "Canada EFT" : "US ACH",
                    p.Id);
            })
            .OrderBy(x => x.PayDate)
            .ThenBy(x => x.Employee)
            .ToList();
    }

    public async Task<IReadOnlyList<EFileStatusRowDto>> GetEFileStatusAsync(Guid companyId, ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        // This is the shared application context, so records are filtered by CompanyId explicitly.
        await using var db = await _appDbFactory.CreateDbContextAsync(cancellationToken);
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == companyId, cancellationToken);
        var records = await db.EFileSubmissionRecords
            .AsNoTracking()
            .Where(r => r.CompanyId == companyId &&
                        r.FiledDate.Date >= filter.StartDate.Date &&
                        r.FiledDate.Date <= filter.EndDate.Date)
            .ToListAsync(cancellationToken);

        // Newest filings come first. The identifier follows the company's country, not the
        // record's: Canada shows BusinessNumber, other countries show EIN, and a missing company
        // shows a dash.
        return records
            .OrderByDescending(r => r.FiledDate)
            .Select(
                r => new EFileStatusRowDto(
                    r.FiledDate,
                    r.Country.ToString(),
                    company is null ? "—" : company.Country == Country.Canada
                        ? r.BusinessNumber
                        : r.EIN,
                    r.TaxPeriodEnd,
                    r.Status.ToString(),
                    r.ConfirmationNumber,
                    r.ErrorMessage))
            .ToList();
    }
}

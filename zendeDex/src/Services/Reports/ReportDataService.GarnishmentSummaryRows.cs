/*
 * Builds garnishment summary report rows for one company by loading the transactions whose pay
 * date falls within the filter's date range, then fetching only the orders and employees those
 * transactions reference and joining them in memory. Rows are then narrowed by employee key,
 * sorted newest pay date first and projected into DTOs.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using System.Collections.Concurrent;
using System.Text.Json;
using zendeDex.Models.Garnishments;
using System.Security.Cryptography;

namespace zendeDex.Services.Reports
{
    public sealed partial class ReportDataService
    {
        private async Task<IReadOnlyList<GarnishmentSummaryRowDto>> GetGarnishmentSummaryRowsAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken)
        {
            await using var ctx = _companyDbFactory.CreateDbContext(companyId);
            var txs = await ctx.GarnishmentTransactions
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId && x.PayDate >= filter.StartDate.Date && x.PayDate <= filter.EndDate.Date)
                .ToListAsync(cancellationToken);

            // Distinct IDs keep the Contains lists small, so each of the next two queries fetches
            // each referenced order or employee once.
            var orderIds = txs.Select(x => x.GarnishmentOrderId).Distinct().ToList();
            var employeeIds = txs.Select(x => x.EmployeeId).Distinct().ToList();

            var orders = await ctx.GarnishmentOrders
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId && orderIds.Contains(x.Id))
                .ToDictionaryAsync(x => x.Id, cancellationToken);
            var employees = await ctx.Employees
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId && employeeIds.Contains(x.Id))
                .ToDictionaryAsync(x => x.Id, cancellationToken);

            // A blank key keeps every transaction. Otherwise a transaction is dropped if its
            // employee wasn't loaded, and the key match ignores case.
            return txs
                .Where(x => string.IsNullOrWhiteSpace(filter.EmployeeKey) || employees.TryGetValue(x.EmployeeId, out var e) && string.Equals(EmployeeKeyOrId(e), filter.EmployeeKey, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.PayDate)
                .Select(x =>
                {
                    orders.TryGetValue(x.GarnishmentOrderId, out var o);
                    employees.TryGetValue(x.EmployeeId, out var e);
                    // A missing order or employee yields empty strings or nulls rather than
                    // dropping the row, and a null fee counts as zero.
                    return new GarnishmentSummaryRowDto(x.PayDate, e?.FullName ?? string.Empty, EmployeeKeyOrId(e), o?.OrderType ?? string.Empty, o?.CaseNumber, o?.AgencyName, x.TotalDeducted, x.Balance, x.FeeAmount ?? 0m);
                })
                .ToList();
        }
    }
}

/*
 * Builds one company's 1099 summary rows. It loads that company's 1099 payments dated inside the
 * filter range, with both ends inclusive by calendar date, and loads every vendor into a lookup
 * keyed by id. It then totals the payments per vendor and sorts the rows by vendor name.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;

namespace zendeDex.Services.Reports
{
    public sealed partial class ReportDataService
    {
        // 🔥 Request 1099 Data
        private async Task<IReadOnlyList<Summary1099RowDto>> Build1099SummaryAsync(
            Guid companyId,
            ReportFilter filter,
            CancellationToken cancellationToken)
        {
            // Context for this company only, disposed asynchronously when the method returns.
            await using var db = _companyDbFactory.CreateDbContext(companyId);

            var payments = await db.Vendor1099Payments
                .AsNoTracking()
                .Where(v =>
                    v.PayDate.Date >= filter.StartDate.Date &&
                    v.PayDate.Date <= filter.EndDate.Date)
                .ToListAsync(cancellationToken);

            // Loads all vendors without any filter; a duplicate Id would make ToDictionaryAsync
            // throw.
            var vendors = await db.Vendors
                .AsNoTracking()
                .ToDictionaryAsync(v => v.Id, cancellationToken);

            return payments
                .GroupBy(v => v.VendorId)
                .Select(group =>
                {
                    // A payment whose vendor id has no match leaves vendor null, so the row shows
                    // "-".
                    vendors.TryGetValue(
                        group.Key,
                        out var vendor
                    );

                    // Total and Regular hold the same sum, formatted with the current culture, for
                    // example 1234.5 becomes "$1,234.50" under en-US.
                    return new Summary1099RowDto
                    {
                        Vendor =
                            vendor?.Name ?? "-",

                        Total =
                            group.Sum(x => x.Amount)
                            .ToString("C2"),

                        Regular =
                            group.Sum(x => x.Amount)
                            .ToString("C2")
                    };
                })
                .OrderBy(x => x.Vendor)
                .ToList();
        }

    }

}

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
            // Each call opens its own context for the given company and disposes it when the
            // method returns, so no tracked state leaks between reports.
            await using var db = _companyDbFactory.CreateDbContext(companyId);

            // The range compares dates only, so both ends are inclusive whole days: a payment at
            // 23:59 on EndDate is still included.
            var payments = await db.Vendor1099Payments
                .AsNoTracking()
                .Where(v =>
                    v.PayDate.Date >= filter.StartDate.Date &&
                    v.PayDate.Date <= filter.EndDate.Date)
                .ToListAsync(cancellationToken);

            // All vendors are loaded into a lookup rather than joined, so a payment whose vendor
            // row is missing still produces a row.
            var vendors = await db.Vendors
                .AsNoTracking()
                .ToDictionaryAsync(v => v.Id, cancellationToken);

            // One row per vendor id; two vendors with the same name stay as separate rows and sort
            // next to each other.
            return payments
                .GroupBy(v => v.VendorId)
                .Select(group =>
                {
                    // A missing vendor leaves vendor null, which shows as "-" below.
                    vendors.TryGetValue(
                        group.Key,
                        out var vendor
                    );

                    // Total and Regular hold the same sum, formatted with the current culture's
                    // currency symbol; sorting happens afterwards on the vendor name text.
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

        // 🔥 Request Payroll Context
        private async Task<PayrollContext> LoadPayrollContextAsync(
            Guid companyId,
            ReportFilter filter,
            CancellationToken cancellationToken)
        {
            // Employees are loaded unfiltered so the department and store lookups below, and
            // EmployeesById, cover every employee.
            await using var db = _companyDbFactory.CreateDbContext(companyId);

            var employees = await db.Employees
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            // Void paychecks are dropped here; only the date range is applied in the database and
            // the remaining filters run in memory.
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

            // Any value other than "All", in any letter case, narrows to that department; a null
            // Department also takes this branch and matches only employees with a null Department.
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

            // Store filtering follows the same rule and stacks with the department filter, so both
            // must match.
            if (!string.Equals(
                    filter.Store,
                    "All",
                    StringComparison.OrdinalIgnoreCase))
            {
                var storeEmployees = employees
                    .Where(e =>
                        string.Equals(
                            e.Store,
                            filter.Store,
                            StringComparison.OrdinalIgnoreCase))
                    .Select(e => e.Id)
                    .ToHashSet();

                paychecks = paychecks
                    .Where(p => storeEmployees.Contains(p.EmployeeId))
                    .ToList();
            }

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

    public sealed class ReportDefinition
    {
        public ReportCategory Category { get; set; }

        public string Key { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;
    }

    public sealed class ReportDataTable
    {
        public string ReportKey { get; set; } = string.Empty;

        public string ReportTitle { get; set; } = string.Empty;

        public string CompanyName { get; set; } = string.Empty;

        public string ReportPeriodLabel { get; set; } =
            string.Empty;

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
}

/*
 * Builds an accounts-payable aging report from the bill ledger. GetDetailRowsAsync does the core
 * work: it asks BillLedgerService for ledger rows that match the filter, keeps only open bills,
 * and can narrow them by a "Vendor:", "Bucket:" or "Store:" scope. It then reads payments and bill
 * dates straight from the company database to add days outstanding, an aging bucket and the last
 * payment date. GetReportAsync rolls those rows up into vendor totals, bucket summaries and
 * headline figures, and GetPaymentHistoryAsync lists the payments behind the same rows. Age is
 * counted from the due date to today's local date.
 */
using zendeDex.Database;
using zendeDex.Models.Bills;
using zendeDex.Services.Bills;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Reports;

public sealed class APAgingService
{
    private readonly BillLedgerService _billService;
    private readonly ICompanyDbContextFactory _companyDbContextFactory;

    public APAgingService(ICompanyDbContextFactory companyDbContextFactory)
    {
        _companyDbContextFactory = companyDbContextFactory;
        // The ledger service is built from the same factory that the direct database queries below
        // use.
        _billService = new BillLedgerService(companyDbContextFactory);
    }

    public async Task<APAgingFilterOptions> GetFilterOptionsAsync(Guid companyId, CancellationToken ct = default)
    {
        var options = await _billService.GetFilterOptionsAsync(companyId, ct).ConfigureAwait(false);
        // The status choices are a fixed list, while vendors, categories and stores come from the
        // ledger's own filter options.
        var statuses = new List<string> { "All", "Unpaid", "PartiallyPaid", "Overdue" };
        return new APAgingFilterOptions
        {
            Vendors = options.Vendors,
            Categories = options.Categories,
            Stores = options.Stores,
            Statuses = statuses
        };
    }

    public async Task<APAgingReportData> GetReportAsync(Guid companyId, APAgingFilter filter, CancellationToken ct = default)
    {
        // The report always uses scope "All", so vendor and bucket totals cover every open bill
        // that passes the filter.
        var detailRows = await GetDetailRowsAsync(companyId, filter, scope: "All", ct: ct).ConfigureAwait(false);

        // Vendors are grouped with case-sensitive string equality, whereas the scope filters
        // ignore case. Every row has exactly one of the four bucket labels, so the bucket columns
        // together account for the unrounded total. Max over no dated payments yields null.
        // Sorting by balance puts the largest vendor first, and the summary reads that first row.
        var vendorRows = detailRows
            .GroupBy(x => x.Vendor)
            .Select(g => new APAgingVendorRow
            {
                Vendor = g.Key,
                Current0To30 = Round2(g.Where(x => x.AgingBucket == "Current (0-30)").Sum(x => x.BalanceRemaining)),
                Days31To60 = Round2(g.Where(x => x.AgingBucket == "31-60").Sum(x => x.BalanceRemaining)),
                Days61To90 = Round2(g.Where(x => x.AgingBucket == "61-90").Sum(x => x.BalanceRemaining)),
                Days90Plus = Round2(g.Where(x => x.AgingBucket == "90+").Sum(x => x.BalanceRemaining)),
                TotalBalance = Round2(g.Sum(x => x.BalanceRemaining)),
                LastPaymentDate = g.Where(x => x.LastPaymentDate.HasValue).Max(x => x.LastPaymentDate),
                StoreLocation = BuildStoreLabel(g.Select(x => x.StoreLocation))
            })
            .OrderByDescending(x => x.TotalBalance)
            .ToList();

        var bucketSummaries = new List<APAgingBucketSummary>
        {
            BuildBucket("Current (0-30)", detailRows, "Current (0-30)"),
            BuildBucket("31-60", detailRows, "31-60"),
            BuildBucket("61-90", detailRows, "61-90"),
            BuildBucket("90+", detailRows, "90+")
        };

        var totalOutstanding = detailRows.Sum(x => x.BalanceRemaining);
        // Only bills past their due date count as overdue. A bill due today has 0 days and is left
        // out, even though it sits in the Current bucket.
        var totalOverdue = detailRows.Where(x => x.DaysOutstanding > 0).Sum(x => x.BalanceRemaining);
        var largestVendor = vendorRows.FirstOrDefault();
        var over90 = detailRows.Where(x => x.AgingBucket == "90+").Sum(x => x.BalanceRemaining);
        // Bills not yet due have negative days, which are clamped to zero. For example, -5, 10 and
        // 40 average (0+10+40)/3 = 16.67. An empty list returns 0 because Average would throw on
        // no rows.
        var avgDays = detailRows.Count == 0 ? 0 : detailRows.Average(x => (double)Math.Max(x.DaysOutstanding, 0));

        return new APAgingReportData
        {
            Summary = new APAgingSummary
            {
                TotalOutstandingAp = Round2(totalOutstanding),
                TotalOverdue = Round2(totalOverdue),
                LargestVendorBalance = largestVendor is null ? "-" : $"{largestVendor.Vendor} ({largestVendor.TotalBalance:N2})",
                BillsOver90Days = Round2(over90),
                AverageDaysOutstanding = Round2((decimal)avgDays)
            },
            VendorRows = vendorRows,
            BucketSummaries = bucketSummaries
        };
    }

    public async Task<IReadOnlyList<APAgingDetailRow>> GetDetailRowsAsync(
        Guid companyId,
        APAgingFilter filter,
        string scope = "All",
        CancellationToken ct = default)
    {
        // Dates are cut to midnight, and a blank vendor, category or store becomes "All".
        var billFilter = new BillFilter
        {
            StartDate = filter.StartDate.Date,
            EndDate = filter.EndDate.Date,
            Vendor = string.IsNullOrWhiteSpace(filter.Vendor) ? "All" : filter.Vendor,
            Category = string.IsNullOrWhiteSpace(filter.Category) ? "All" : filter.Category,
            StoreLocation = string.IsNullOrWhiteSpace(filter.Store) ? "All" : filter.Store,
            Status = NormalizeStatus(filter.Status)
        };

        var rows = await _billService.GetLedgerRowsAsync(companyId, billFilter, ct).ConfigureAwait(false);
        // Paid bills are dropped, and so is any bill with no balance left, whatever its status.
        var openRows = rows
            .Where(x => x.Status != BillStatus.Paid && x.BalanceRemaining > 0)
            .ToList();

        // A scope is a prefix followed by a value, such as "Bucket:31-60". An unknown prefix
        // leaves the rows unfiltered, and all matching ignores case.
        if (!string.IsNullOrWhiteSpace(scope) && !string.Equals(scope, "All", StringComparison.OrdinalIgnoreCase))
        {
            if (scope.StartsWith("Vendor:", StringComparison.OrdinalIgnoreCase))
            {
                var vendor = scope["Vendor:".Length..];
                openRows = openRows.Where(x => x.Vendor.Equals(vendor, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else if (scope.StartsWith("Bucket:", StringComparison.OrdinalIgnoreCase))
            {
                var bucket = scope["Bucket:".Length..];
                // The bucket is resolved against DateTime.Today, the same date used for
                // AgingBucket below, so a bucket scope keeps exactly the rows labelled with that
                // bucket.
                openRows = openRows.Where(x => ResolveBucket(x.DueDate, DateTime.Today).Equals(bucket, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else if (scope.StartsWith("Store:", StringComparison.OrdinalIgnoreCase))
            {
                var store = scope["Store:".Length..];
                openRows = openRows.Where(x => x.StoreLocation.Equals(store, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        // ToDictionary throws if the ledger returns two rows with the same BillId. Its keys become
        // the id list for both queries.
        var rowByBill = openRows.ToDictionary(x => x.BillId, x => x);
        var billIds = rowByBill.Keys.ToList();

        // Both queries share this context, and it is disposed when the method returns.
        await using var tenantDb = _companyDbContextFactory.CreateDbContext(companyId);
        var payments = await tenantDb.BillPaymentEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && billIds.Contains(x.BillEntryId))
            .ToListAsync(ct)
            .ConfigureAwait(false);

        // A bill with no entry found here falls back to its due date as the bill date further
        // down.
        var billDates = await tenantDb.BillEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && billIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, x => x.BillDate, ct)
            .ConfigureAwait(false);

        // For each bill this keeps the latest payment day, date part only. Bills with no payments
        // are absent, so the lookup below gives null.
        var lastPaymentsByBill = payments
            .GroupBy(x => x.BillEntryId)
            .ToDictionary(g => g.Key, g => (DateTime?)g.Max(p => p.PaymentDate.Date));

        // Rows come out largest balance first, with ties broken by the earliest due date.
        return openRows
            .Select(x =>
            {
                // Positive means past due. For example, a bill due 10 days ago gives 10 and lands
                // in Current (0-30), and one due in 5 days gives -5.
                var daysOutstanding = (DateTime.Today.Date - x.DueDate.Date).Days;
                return new APAgingDetailRow
                {
                    BillId = x.BillId,
                    BillDate = billDates.GetValueOrDefault(x.BillId, x.DueDate).Date,
                    DueDate = x.DueDate.Date,
                    DaysOutstanding = daysOutstanding,
                    AgingBucket = ResolveBucket(x.DueDate, DateTime.Today),
                    Vendor = x.Vendor,
                    Category = x.Category,
                    StoreLocation = x.StoreLocation,
                    Amount = x.Amount,
                    AmountPaid = x.AmountPaid,
                    BalanceRemaining = x.BalanceRemaining,
                    Status = x.Status,
                    LastPaymentDate = lastPaymentsByBill.GetValueOrDefault(x.BillId),
                    Description = x.Description
                };
            })
            .OrderByDescending(x => x.BalanceRemaining)
            .ThenBy(x => x.DueDate)
            .ToList();
    }

    public async Task<IReadOnlyList<APPaymentHistoryRow>> GetPaymentHistoryAsync(
        Guid companyId,
        APAgingFilter filter,
        string scope = "All",
        CancellationToken ct = default)
    {
        var detail = await GetDetailRowsAsync(companyId, filter, scope, ct).ConfigureAwait(false);
        var billIds = detail.Select(x => x.BillId).Distinct().ToList();
        // With no open bills the payment query is skipped.
        if (billIds.Count == 0)
        {
            return Array.Empty<APPaymentHistoryRow>();
        }

        // Bill ids in the detail rows are unique, so this dictionary cannot hit a duplicate key.
        var vendorByBill = detail.ToDictionary(x => x.BillId, x => x.Vendor);

        await using var tenantDb = _companyDbContextFactory.CreateDbContext(companyId);
        var payments = await tenantDb.BillPaymentEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && billIds.Contains(x.BillEntryId))
            .OrderByDescending(x => x.PaymentDate)
            .ToListAsync(ct)
            .ConfigureAwait(false);

        // Newest payments come first, amounts are rounded to cents, and a payment whose bill has
        // no vendor match shows "Unknown".
        return payments.Select(x => new APPaymentHistoryRow
        {
            BillId = x.BillEntryId,
            Vendor = vendorByBill.GetValueOrDefault(x.BillEntryId, "Unknown"),
            PaymentDate = x.PaymentDate,
            AmountPaid = Round2(x.AmountPaid),
            PaymentMethod = x.PaymentMethod,
            Notes = x.Notes
        }).ToList();
    }

    /// <summary>
    /// "all" in any case becomes "All". Any other non-blank status is passed on exactly as given.
    /// </summary>
    private static string NormalizeStatus(string? status)
    {
        if (string.IsNullOrWhiteSpace(status))
        {
            return "All";
        }

        return string.Equals(status, "All", StringComparison.OrdinalIgnoreCase)
            ? "All"
            : status;
    }

    private static APAgingBucketSummary BuildBucket(string label, IReadOnlyList<APAgingDetailRow> details, string bucket)
    {
        var rows = details.Where(x => x.AgingBucket == bucket).ToList();
        return new APAgingBucketSummary
        {
            BucketLabel = label,
            TotalBalance = Round2(rows.Sum(x => x.BalanceRemaining)),
            BillCount = rows.Count
        };
    }

    /// <summary>
    /// Ages of 30 or less, including negative ages for bills not yet due, count as Current. For
    /// example, 31 maps to "31-60", 90 to "61-90" and 91 to "90+".
    /// </summary>
    private static string ResolveBucket(DateTime dueDate, DateTime asOf)
    {
        var age = (asOf.Date - dueDate.Date).Days;
        return age switch
        {
            <= 30 => "Current (0-30)",
            <= 60 => "31-60",
            <= 90 => "61-90",
            _ => "90+"
        };
    }

    private static string BuildStoreLabel(IEnumerable<string> stores)
    {
        // Two distinct values are enough to tell a single store from several. Blank names are
        // ignored, so a vendor with only blank stores is shown as "Main".
        var values = stores.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).Take(2).ToList();
        if (values.Count == 0)
        {
            return "Main";
        }

        return values.Count == 1 ? values[0] : "Mixed";
    }

    private static decimal Round2(decimal value)
    {
        // Rounding goes away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35, where
        // banker's rounding would give 2.34.
        return Math.Round(value, 2, MidpointRounding.AwayFromZero);
    }
}

/*
 * Builds the expense filter dropdowns and a filtered expense dashboard from ledger data, and pulls
 * in income totals to work out net income. The filter options come from ledger categories, ledger
 * vendors and a five-year window of entries. The dashboard loads the filtered entries and ledger
 * rows, then computes the total, the burn rate, ranked category, vendor and payment breakdowns,
 * and daily, weekly and monthly trends. It then asks the income aggregation service for the same
 * dates, store and payment method, and subtracts expenses from that income total.
 */
using zendeDex.Models.Expenses;
using zendeDex.Services.Income;

namespace zendeDex.Services.Expenses;

public sealed class ExpenseAggregationService
{
    private readonly ExpenseLedgerService _ledgerService;
    private readonly IncomeAggregationService _incomeAggregationService;

    public ExpenseAggregationService(ExpenseLedgerService ledgerService, IncomeAggregationService incomeAggregationService)
    {
        _ledgerService = ledgerService;
        _incomeAggregationService = incomeAggregationService;
    }

    public async Task<ExpenseFilterOptions> GetFilterOptionsAsync(Guid companyId, CancellationToken ct = default)
    {
        var categories = await _ledgerService.GetCategoriesAsync(companyId, ct);
        var vendors = await _ledgerService.GetVendorsAsync(companyId, ct);
        // Payment methods and stores come from entries between five years ago and tomorrow. A
        // value used only on older entries is left out, and blank values are skipped.
        var entries = await _ledgerService.GetEntriesAsync(companyId, new ExpenseFilter
        {
            StartDate = DateTime.Today.AddYears(-5),
            EndDate = DateTime.Today.AddDays(1)
        }, ct);

        // Each list starts with "All", followed by the distinct names in sorted order.
        return new ExpenseFilterOptions
        {
            Categories = new List<string> { "All" }.Concat(categories.Select(x => x.Name).Distinct().OrderBy(x => x)).ToList(),
            Vendors = new List<string> { "All" }.Concat(vendors.Select(x => x.Name).Distinct().OrderBy(x => x)).ToList(),
            PaymentMethods = new List<string> { "All" }.Concat(entries.Select(x => x.PaymentMethod).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().OrderBy(x => x)).ToList(),
            Stores = new List<string> { "All" }.Concat(entries.Select(x => x.StoreLocation).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().OrderBy(x => x)).ToList()
        };
    }

    public async Task<ExpenseDashboardData> GetDashboardAsync(Guid companyId, ExpenseFilter filter, CancellationToken ct = default)
    {
        var entries = await _ledgerService.GetEntriesAsync(companyId, filter, ct);
        var ledger = await _ledgerService.GetLedgerAsync(companyId, filter, ct);

        var total = entries.Sum(x => x.Amount);
        // The day count includes both ends, so Jan 1 to Jan 10 gives 10 days. An end date before
        // the start date is clamped to 1 day, which avoids dividing by zero.
        var days = Math.Max(1, (filter.EndDate.Date - filter.StartDate.Date).Days + 1);
        // The daily average is scaled to 30 days. For example, a total of 500 over 10 days gives
        // 50 per day, or 1500. The value is rounded only when it goes into the summary.
        var burnRate = total / days * 30m;

        // Blank categories are grouped as "General", and names are trimmed so " Rent" and "Rent"
        // merge. Grouping is case-sensitive. Rows are sorted by rounded amount, largest first, so
        // the first row is the largest category.
        var categoryRows = entries
            .GroupBy(x => string.IsNullOrWhiteSpace(x.Category) ? "General" : x.Category.Trim())
            .Select(g => new ExpenseCategorySummary { Category = g.Key, Amount = Round2(g.Sum(x => x.Amount)) })
            .OrderByDescending(x => x.Amount)
            .ToList();

        var vendorRows = entries
            .GroupBy(x => string.IsNullOrWhiteSpace(x.Vendor) ? "Unknown Vendor" : x.Vendor.Trim())
            .Select(g => new ExpenseVendorSummary { Vendor = g.Key, Amount = Round2(g.Sum(x => x.Amount)) })
            .OrderByDescending(x => x.Amount)
            .ToList();

        var paymentRows = entries
            .GroupBy(x => string.IsNullOrWhiteSpace(x.PaymentMethod) ? "Other" : x.PaymentMethod.Trim())
            .Select(g => new ExpensePaymentSummary { PaymentMethod = g.Key, Amount = Round2(g.Sum(x => x.Amount)) })
            .OrderByDescending(x => x.Amount)
            .ToList();

        // The income dashboard is not narrowed by category. The store and payment method are
        // passed through from the expense filter.
        var incomeDashboard = await _incomeAggregationService.GetDashboardAsync(companyId, new zendeDex.Services.Income.IncomeFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.StoreLocation,
            Category = "All",
            PaymentMethod = filter.PaymentMethod
        }, ct);

        // With no entries, the largest category and top vendor show "-" with an amount of 0. Net
        // income uses the unrounded expense total.
        return new ExpenseDashboardData
        {
            Summary = new ExpenseSummary
            {
                TotalExpenses = Round2(total),
                MonthlyBurnRate = Round2(burnRate),
                LargestCategory = categoryRows.FirstOrDefault()?.Category ?? "-",
                LargestCategoryAmount = categoryRows.FirstOrDefault()?.Amount ?? 0m,
                TopVendor = vendorRows.FirstOrDefault()?.Vendor ?? "-",
                TopVendorAmount = vendorRows.FirstOrDefault()?.Amount ?? 0m,
                NetIncome = Round2(incomeDashboard.Summary.TotalIncome - total)
            },
            DailyTrend = entries
                .GroupBy(x => x.ExpenseDate.Date)
                .Select(g => new ExpenseTrendPoint { Date = g.Key, Amount = Round2(g.Sum(x => x.Amount)) })
                .OrderBy(x => x.Date)
                .ToList(),
            WeeklyTrend = entries
                .GroupBy(x => StartOfWeek(x.ExpenseDate.Date))
                .Select(g => new ExpenseTrendPoint { Date = g.Key, Amount = Round2(g.Sum(x => x.Amount)) })
                .OrderBy(x => x.Date)
                .ToList(),
            MonthlyTrend = entries
                .GroupBy(x => new DateTime(x.ExpenseDate.Year, x.ExpenseDate.Month, 1))
                .Select(g => new ExpenseTrendPoint { Date = g.Key, Amount = Round2(g.Sum(x => x.Amount)) })
                .OrderBy(x => x.Date)
                .ToList(),
            CategoryRows = categoryRows,
            VendorRows = vendorRows,
            PaymentRows = paymentRows,
            LedgerRows = ledger
        };
    }

    /// <summary>
    /// Weeks start on Monday. Monday gets offset 0 and Sunday gets (0+6)%7=6, so a Sunday maps back
    /// six days to the preceding Monday.
    /// </summary>
    private static DateTime StartOfWeek(DateTime date)
    {
        var offset = ((int)date.DayOfWeek + 6) % 7;
        return date.AddDays(-offset);
    }

    /// <summary>
    /// Midpoints round away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}

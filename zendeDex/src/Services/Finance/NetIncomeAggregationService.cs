/*
 * Combines income, expense and bill figures for one company into net income dashboards, detail
 * views and filter choices, without writing anything back. Each public method maps one
 * NetIncomeFilter onto the three source filters, awaits the source services one after another, and
 * then merges their results in memory. Net amounts are always income minus expenses minus the
 * bills' remaining balances. Margins are net divided by income, and they are zero when income is
 * not positive. Amounts are rounded to two places only when results are built, so every sum uses
 * unrounded values.
 */
using zendeDex.Database;
using zendeDex.Models.Income;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;

namespace zendeDex.Services.Finance;

/// <summary>
/// Computed-only cross-module net income aggregation.
/// No direct writes. Reads from Income, Expenses, and Bill ledgers.
/// </summary>
public sealed class NetIncomeAggregationService
{
    /// <summary>
    /// All three source services are built by the constructor, and each one is held for the life of
    /// this instance.
    /// </summary>
    private readonly IncomeAggregationService _incomeAggregationService;
    private readonly ExpenseAggregationService _expenseAggregationService;
    private readonly BillLedgerService _billLedgerService;

    public NetIncomeAggregationService(
        ICompanyDbContextFactory companyDbContextFactory,
        ISettingsService? settingsService = null)
    {
        // When no settings service is passed in, a default SettingsService is created and shared
        // by the income and expense services.
        var settings = settingsService ?? new SettingsService();
        _incomeAggregationService = new IncomeAggregationService(companyDbContextFactory, settings);
        // The expense aggregation receives the same income aggregation instance that this class
        // uses, instead of a separate copy.
        _expenseAggregationService = new ExpenseAggregationService(new ExpenseLedgerService(companyDbContextFactory, settings), _incomeAggregationService);
        _billLedgerService = new BillLedgerService(companyDbContextFactory);
    }

    /// <summary>
    /// Merges the filter choices from the three sources. A list comes only from the sources that
    /// offer it, so vendors come from expenses and bills, and payment methods come from income and
    /// expenses.
    /// </summary>
    public async Task<NetIncomeFilterOptions> GetFilterOptionsAsync(Guid companyId, CancellationToken ct = default)
    {
        var income = await _incomeAggregationService.GetFilterOptionsAsync(companyId, ct);
        var expense = await _expenseAggregationService.GetFilterOptionsAsync(companyId, ct);
        var bill = await _billLedgerService.GetFilterOptionsAsync(companyId, ct);

        return new NetIncomeFilterOptions
        {
            Stores = MergeOptions(income.Stores, expense.Stores, bill.Stores),
            Categories = MergeOptions(income.Categories, expense.Categories, bill.Categories),
            Vendors = MergeOptions(expense.Vendors, bill.Vendors),
            PaymentMethods = MergeOptions(income.PaymentMethods, expense.PaymentMethods)
        };
    }

    /// <summary>
    /// The shared Store filter is passed to expenses and bills as StoreLocation. Bills are
    /// requested with status All, so every bill in range is included before its remaining balance
    /// is used.
    /// </summary>
    public async Task<NetIncomeDashboardData> GetDashboardAsync(Guid companyId, NetIncomeFilter filter, CancellationToken ct = default)
    {
        var incomeDashboard = await _incomeAggregationService.GetDashboardAsync(companyId, new IncomeFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            PaymentMethod = filter.PaymentMethod
        }, ct);

        var expenseDashboard = await _expenseAggregationService.GetDashboardAsync(companyId, new ExpenseFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Category = filter.Category,
            Vendor = filter.Vendor,
            PaymentMethod = filter.PaymentMethod,
            StoreLocation = filter.Store
        }, ct);

        var billDashboard = await _billLedgerService.GetDashboardAsync(companyId, new BillFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Category = filter.Category,
            Vendor = filter.Vendor,
            Status = "All",
            StoreLocation = filter.Store
        }, ct);

        var totalIncome = incomeDashboard.Summary.TotalIncome;
        var totalExpenses = expenseDashboard.Summary.TotalExpenses;
        // Bills add their outstanding balance, not their full billed amount, so a fully paid bill
        // adds nothing.
        var totalBills = billDashboard.TotalOutstandingBalance;
        var net = totalIncome - totalExpenses - totalBills;
        // For example, income 1000, expenses 300 and bills 200 give a net of 500 and a margin of
        // 50. With income of 0 the margin stays 0 even though the net is negative, and no division
        // happens.
        var margin = totalIncome <= 0 ? 0m : (net / totalIncome) * 100m;

        var trend = BuildTrend(incomeDashboard.Trend, expenseDashboard.DailyTrend, billDashboard.Timeline);
        var categoryContribution = BuildCategoryContribution(
            incomeDashboard.CategoryRows,
            expenseDashboard.CategoryRows,
            billDashboard.CategoryRows);

        return new NetIncomeDashboardData
        {
            Summary = new NetIncomeSummary
            {
                TotalIncome = Round2(totalIncome),
                TotalExpenses = Round2(totalExpenses),
                TotalBillsDue = Round2(totalBills),
                NetIncome = Round2(net),
                NetMarginPercent = Round2(margin)
            },
            Trend = trend,
            CategoryContribution = categoryContribution,
            FinancialSummary = categoryContribution
                .Select(x => new NetIncomePeriodSummary
                {
                    Category = x.Category,
                    Income = x.Income,
                    Expenses = x.Expenses,
                    Bills = x.Bills,
                    NetAmount = x.NetAmount,
                    NetMarginPercent = x.NetMarginPercent
                })
                .ToList(),
            BillsTimeline = billDashboard.Timeline
        };
    }

    /// <summary>
    /// Unlike the dashboard, this method reads individual rows and rebuilds the category and store
    /// breakdowns from them.
    /// </summary>
    public async Task<NetIncomeDetailData> GetDetailAsync(Guid companyId, NetIncomeFilter filter, CancellationToken ct = default)
    {
        var incomeRows = await _incomeAggregationService.GetTransactionsAsync(companyId, new IncomeFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            PaymentMethod = filter.PaymentMethod
        }, ct);

        var expenseDashboard = await _expenseAggregationService.GetDashboardAsync(companyId, new ExpenseFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Category = filter.Category,
            Vendor = filter.Vendor,
            PaymentMethod = filter.PaymentMethod,
            StoreLocation = filter.Store
        }, ct);
        // Expense rows come from the expense dashboard's ledger rows, so they pass through the
        // same expense filter as the dashboard totals.
        var expenseRows = expenseDashboard.LedgerRows;

        var billRows = await _billLedgerService.GetLedgerRowsAsync(companyId, new BillFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Category = filter.Category,
            Vendor = filter.Vendor,
            Status = "All",
            StoreLocation = filter.Store
        }, ct);

        // These GroupBy calls compare keys case-sensitively. BuildCategoryContribution then
        // regroups them ignoring case, so Food and food end up in one row. Rows whose key is null
        // or blank are dropped from the breakdown.
        var categoryBreakdown = BuildCategoryContribution(
            incomeRows
                .GroupBy(x => x.Category)
                .Select(g => new IncomeCategoryBreakdown
                {
                    Category = g.Key,
                    Amount = g.Sum(x => x.Amount)
                })
                .ToList(),
            expenseRows
                .GroupBy(x => x.Category)
                .Select(g => new ExpenseCategorySummary
                {
                    Category = g.Key,
                    Amount = g.Sum(x => x.Amount)
                })
                .ToList(),
            billRows
                .GroupBy(x => x.Category)
                .Select(g => new BillCategorySummary
                {
                    Category = g.Key,
                    Amount = g.Sum(x => x.BalanceRemaining)
                })
                .ToList());

        // Store names are placed in the Category field so that the same merge and margin logic
        // produces a per-store breakdown.
        var storeBreakdown = BuildCategoryContribution(
            incomeRows
                .GroupBy(x => x.Store)
                .Select(g => new IncomeCategoryBreakdown
                {
                    Category = g.Key,
                    Amount = g.Sum(x => x.Amount)
                })
                .ToList(),
            expenseRows
                .GroupBy(x => x.StoreLocation)
                .Select(g => new ExpenseCategorySummary
                {
                    Category = g.Key,
                    Amount = g.Sum(x => x.Amount)
                })
                .ToList(),
            billRows
                .GroupBy(x => x.StoreLocation)
                .Select(g => new BillCategorySummary
                {
                    Category = g.Key,
                    Amount = g.Sum(x => x.BalanceRemaining)
                })
                .ToList());

        return new NetIncomeDetailData
        {
            IncomeTransactions = incomeRows,
            ExpenseLedgerRows = expenseRows,
            BillLedgerRows = billRows,
            CategoryBreakdown = categoryBreakdown,
            StoreBreakdown = storeBreakdown
        };
    }

    /// <summary>
    /// Builds one point for every calendar day that appears in any source, in ascending order. A
    /// day missing from a source counts as 0 for that source.
    /// </summary>
    private static IReadOnlyList<NetIncomeTrendPoint> BuildTrend(
        IReadOnlyList<IncomeTrendPoint> income,
        IReadOnlyList<ExpenseTrendPoint> expense,
        IReadOnlyList<(DateTime Date, decimal Amount)> bills)
    {
        // Taking Date drops the time of day, so points from the same day line up across the three
        // sources.
        var dates = income.Select(x => x.Date.Date)
            .Concat(expense.Select(x => x.Date.Date))
            .Concat(bills.Select(x => x.Date.Date))
            .Distinct()
            .OrderBy(x => x)
            .ToList();

        // ToDictionary throws on a repeated key, so each source must hold at most one point per
        // calendar day.
        var incomeMap = income.ToDictionary(x => x.Date.Date, x => x.Amount);
        var expenseMap = expense.ToDictionary(x => x.Date.Date, x => x.Amount);
        var billMap = bills.ToDictionary(x => x.Date.Date, x => x.Amount);

        return dates.Select(d =>
        {
            var incomeAmount = incomeMap.GetValueOrDefault(d, 0m);
            var expensesAmount = expenseMap.GetValueOrDefault(d, 0m);
            var billsAmount = billMap.GetValueOrDefault(d, 0m);
            // Net is computed from the unrounded amounts, so a rounded Net may differ by a cent
            // from rounded Income minus rounded Expenses minus rounded Bills.
            var net = incomeAmount - expensesAmount - billsAmount;
            return new NetIncomeTrendPoint
            {
                Date = d,
                Income = Round2(incomeAmount),
                Expenses = Round2(expensesAmount),
                Bills = Round2(billsAmount),
                NetIncome = Round2(net)
            };
        }).ToList();
    }

    /// <summary>
    /// Joins the three sources by category, ignoring case, and computes net and margin per category
    /// in the same way as the dashboard totals.
    /// </summary>
    private static IReadOnlyList<NetIncomeCategoryBreakdown> BuildCategoryContribution(
        IReadOnlyList<IncomeCategoryBreakdown> income,
        IReadOnlyList<ExpenseCategorySummary> expense,
        IReadOnlyList<BillCategorySummary> bills)
    {
        // Blank or null categories are left out here, so their amounts never show up in any row.
        // When casings differ, Distinct keeps the first one it meets, with income names checked
        // first.
        var categories = income.Select(x => x.Category)
            .Concat(expense.Select(x => x.Category))
            .Concat(bills.Select(x => x.Category))
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();

        // Grouping again merges entries whose names differ only in case. The null-to-empty key
        // stops GroupBy from seeing a null key, and that empty key is never looked up.
        var incomeMap = income
            .GroupBy(x => x.Category ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Amount), StringComparer.OrdinalIgnoreCase);
        var expenseMap = expense
            .GroupBy(x => x.Category ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Amount), StringComparer.OrdinalIgnoreCase);
        var billMap = bills
            .GroupBy(x => x.Category ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Amount), StringComparer.OrdinalIgnoreCase);

        return categories.Select(k =>
            {
                var inc = incomeMap.GetValueOrDefault(k, 0m);
                var exp = expenseMap.GetValueOrDefault(k, 0m);
                var bill = billMap.GetValueOrDefault(k, 0m);
                var net = inc - exp - bill;
                var margin = inc <= 0 ? 0m : (net / inc) * 100m;
                return new NetIncomeCategoryBreakdown
                {
                    Category = k,
                    Income = Round2(inc),
                    Expenses = Round2(exp),
                    Bills = Round2(bill),
                    NetAmount = Round2(net),
                    NetMarginPercent = Round2(margin)
                };
            })
            .OrderByDescending(x => Math.Abs(x.NetAmount))
            .ToList();
    }

    /// <summary>
    /// Produces one case-insensitive, sorted list with no blank entries, and with All always at the
    /// front.
    /// </summary>
    private static IReadOnlyList<string> MergeOptions(params IReadOnlyList<string>[] lists)
    {
        var merged = lists
            .SelectMany(x => x)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();

        if (!merged.Contains("All", StringComparer.OrdinalIgnoreCase))
        {
            merged.Insert(0, "All");
        }
        else
        {
            // Any casing of All from a source is removed, so exactly one All remains, spelled in
            // this exact casing, at index 0.
            merged.RemoveAll(x => string.Equals(x, "All", StringComparison.OrdinalIgnoreCase));
            merged.Insert(0, "All");
        }

        return merged;
    }

    /// <summary>
    /// Rounds halves away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35. The default
    /// to-even rounding would give 2.34 instead.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}

/*
 * Builds an executive dashboard for one company by combining the income, expense, bill,
 * receivables, payables, cashflow, budget and store-performance results into one summary, a set of
 * KPIs, a daily trend and a flat detail list. The constructor creates every sub-service from one
 * company database context factory. The public methods copy the shared dashboard filter into each
 * module's own filter type and await the modules one after another. Current-period figures are
 * compared with the same metrics for an equally long window that ends the day before the current
 * start date. That comparison produces the KPI change percentages.
 */
using zendeDex.Database;
using zendeDex.Services.AR;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Services.Reports;

namespace zendeDex.Services.Executive;

public sealed class ExecutiveDashboardService
{
    private readonly IncomeAggregationService _incomeService;
    private readonly ExpenseAggregationService _expenseService;
    private readonly BillLedgerService _billService;
    private readonly ARAggregationService _arService;
    private readonly APAgingService _apService;
    private readonly CashflowAggregationService _cashflowService;
    private readonly BudgetService _budgetService;
    private readonly StorePerformanceService _storePerformanceService;

    /// <summary>
    /// One SettingsService instance is shared by the income service and the expense ledger. The
    /// expense aggregation also receives the income service, so the income service has to be built
    /// first. Budget and store performance are built without the database factory and work only on
    /// the values passed to them.
    /// </summary>
    public ExecutiveDashboardService(ICompanyDbContextFactory companyDbContextFactory)
    {
        var settingsService = new SettingsService();
        _incomeService = new IncomeAggregationService(companyDbContextFactory, settingsService);
        _expenseService = new ExpenseAggregationService(new ExpenseLedgerService(companyDbContextFactory, settingsService), _incomeService);
        _billService = new BillLedgerService(companyDbContextFactory);
        _arService = new ARAggregationService(companyDbContextFactory);
        _apService = new APAgingService(companyDbContextFactory);
        _cashflowService = new CashflowAggregationService(companyDbContextFactory);
        _budgetService = new BudgetService();
        _storePerformanceService = new StorePerformanceService();
    }

    /// <summary>
    /// Five modules are queried in turn; cashflow contributes no options. Customers come only from
    /// receivables and are passed through unchanged. Every other list goes through MergeOptions,
    /// which dedupes, sorts and puts "All" first.
    /// </summary>
    public async Task<ExecutiveFilterOptions> GetFilterOptionsAsync(Guid companyId, CancellationToken ct = default)
    {
        var incomeOptions = await _incomeService.GetFilterOptionsAsync(companyId, ct);
        var expenseOptions = await _expenseService.GetFilterOptionsAsync(companyId, ct);
        var billOptions = await _billService.GetFilterOptionsAsync(companyId, ct);
        var arOptions = await _arService.GetFilterOptionsAsync(companyId, ct);
        var apOptions = await _apService.GetFilterOptionsAsync(companyId, ct);

        return new ExecutiveFilterOptions
        {
            Stores = MergeOptions(incomeOptions.Stores, expenseOptions.Stores, billOptions.Stores, arOptions.Stores, apOptions.Stores),
            Categories = MergeOptions(incomeOptions.Categories, expenseOptions.Categories, billOptions.Categories, arOptions.Categories, apOptions.Categories),
            Vendors = MergeOptions(expenseOptions.Vendors, billOptions.Vendors, apOptions.Vendors),
            Customers = arOptions.Customers,
            Statuses = MergeOptions(arOptions.Statuses, apOptions.Statuses)
        };
    }

    public async Task<ExecutiveDashboardData> GetDashboardAsync(Guid companyId, ExecutiveDashboardFilter filter, CancellationToken ct = default)
    {
        // The shared filter has no payment method, so income and expenses are always unrestricted
        // on that field. Bills are likewise fixed to "All" status, while receivables and payables
        // receive the user's Status.
        var incomeFilter = new IncomeFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            PaymentMethod = "All"
        };
        var expenseFilter = new ExpenseFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            StoreLocation = filter.Store,
            Category = filter.Category,
            Vendor = filter.Vendor,
            PaymentMethod = "All"
        };
        var billFilter = new BillFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            StoreLocation = filter.Store,
            Category = filter.Category,
            Vendor = filter.Vendor,
            Status = "All"
        };
        var arFilter = new ARFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            Customer = filter.Customer,
            Status = filter.Status
        };
        var apFilter = new APAgingFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            Vendor = filter.Vendor,
            Status = filter.Status
        };

        var cashflowFilter = new CashflowFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            Vendor = filter.Vendor,
            IncludeUnpaidBills = filter.IncludeUnpaidBills
        };

        // The calls run in sequence, and each one receives the same cancellation token. The
        // receivables service is called twice with the same filter: once for totals and once for
        // the aging buckets.
        var income = await _incomeService.GetDashboardAsync(companyId, incomeFilter, ct);
        var expense = await _expenseService.GetDashboardAsync(companyId, expenseFilter, ct);
        var bills = await _billService.GetDashboardAsync(companyId, billFilter, ct);
        var ar = await _arService.GetDashboardAsync(companyId, arFilter, ct);
        var arAging = await _arService.GetAgingDataAsync(companyId, arFilter, ct);
        var ap = await _apService.GetReportAsync(companyId, apFilter, ct);
        var cashflowStatement = await _cashflowService.GetStatementAsync(companyId, cashflowFilter, ct);
        var cashflowTimeline = await _cashflowService.GetTimelineAsync(companyId, cashflowFilter, ct);

        var totalIncome = income.Summary.TotalIncome;
        var totalExpenses = expense.Summary.TotalExpenses;
        var totalBills = bills.TotalOutstandingBalance;
        // Outstanding bill balances are subtracted on top of recorded expenses. For example,
        // income 10,000, expenses 6,000 and outstanding bills 1,500 give a net profit of 2,500 and
        // a margin of 25.
        var netProfit = totalIncome - totalExpenses - totalBills;
        // Zero or negative income gives a 0 margin rather than dividing by zero or producing a
        // misleading sign.
        var netMargin = totalIncome <= 0m ? 0m : (netProfit / totalIncome) * 100m;

        // Store names in the income rows must be unique ignoring case, otherwise ToDictionary
        // throws on the duplicate key.
        var stores = _storePerformanceService.Build(
            income.StoreRows.ToDictionary(x => x.Store, x => x.Amount, StringComparer.OrdinalIgnoreCase),
            expense.LedgerRows);

        // Average throws on an empty sequence, so a company with no store rows scores 0.
        var storeScore = stores.Count == 0 ? 0m : stores.Average(x => x.StoreScore);
        var budget = _budgetService.BuildSnapshot(totalIncome, totalExpenses);

        // The cast to Guid? makes the result null, not an empty Guid, when no bill has a positive
        // balance. On equal balances the stable sort keeps the bill that appears first in the
        // ledger.
        var largestOutstandingBill = bills.LedgerRows
            .Where(x => x.BalanceRemaining > 0m)
            .OrderByDescending(x => x.BalanceRemaining)
            .Select(x => (Guid?)x.BillId)
            .FirstOrDefault();

        // Only the stored values are rounded. Net profit and margin were derived from the
        // unrounded totals above, so the rounded parts may not add up exactly to the rounded
        // profit.
        var summary = new ExecutiveSummary
        {
            TotalIncome = Round2(totalIncome),
            TotalExpenses = Round2(totalExpenses),
            TotalBillsDue = Round2(totalBills),
            NetProfit = Round2(netProfit),
            CashOnHand = Round2(cashflowStatement.Summary.EndingCashBalance),
            ArOutstanding = Round2(ar.TotalOutstanding),
            ApOutstanding = Round2(ap.Summary.TotalOutstandingAp),
            BudgetVariancePercent = Round2(budget.BudgetVariancePercent),
            StorePerformanceScore = Round2(storeScore),
            NetMarginPercent = Round2(netMargin),
            LargestOutstandingBillId = largestOutstandingBill
        };

        // The previous window has the same length and ends the day before the current StartDate.
        // All other filter fields are carried over unchanged so the two periods compare like with
        // like.
        var previousSummary = await GetPreviousPeriodMetrics(companyId, BuildPreviousPeriodFilter(filter), ct);

        // Cost-like metrics use invertTrend so that a fall counts as a positive trend. For
        // example, expenses dropping from 5,000 to 4,000 give -20 with IsPositiveTrend true.
        var kpis = new List<ExecutiveKPI>
        {
            BuildKpi("income", "Total Income", summary.TotalIncome, previousSummary.TotalIncome),
            BuildKpi("expense", "Total Expenses", summary.TotalExpenses, previousSummary.TotalExpenses, invertTrend: true),
            BuildKpi("bills", "Total Bills Due", summary.TotalBillsDue, previousSummary.TotalBillsDue, invertTrend: true),
            BuildKpi("profit", "Net Profit", summary.NetProfit, previousSummary.NetProfit),
            BuildKpi("cash", "Cash on Hand", summary.CashOnHand, previousSummary.CashOnHand),
            BuildKpi("ar", "AR Outstanding", summary.ArOutstanding, previousSummary.ArOutstanding, invertTrend: true),
            BuildKpi("ap", "AP Outstanding", summary.ApOutstanding, previousSummary.ApOutstanding, invertTrend: true),
            BuildKpi("budget", "Budget Variance %", summary.BudgetVariancePercent, previousSummary.BudgetVariancePercent, invertTrend: true),
            BuildKpi("store", "Store Performance Score", summary.StorePerformanceScore, previousSummary.StorePerformanceScore)
        };

        var trend = BuildTrend(income, expense, bills, cashflowTimeline);

        // BillsTimeline labels use the "MMM dd" pattern with the current culture and carry no
        // year. Points from different years can therefore share a label.
        return new ExecutiveDashboardData
        {
            Summary = summary,
            BudgetSnapshot = budget,
            Kpis = kpis,
            Trend = trend,
            CashflowDaily = cashflowTimeline.Daily,
            CashflowWeekly = cashflowTimeline.Weekly,
            CashflowMonthly = cashflowTimeline.Monthly,
            IncomeVsExpenses = new[]
            {
                ("Income", Round2(summary.TotalIncome)),
                ("Expenses", Round2(summary.TotalExpenses)),
                ("Bills", Round2(summary.TotalBillsDue))
            },
            BillsTimeline = bills.Timeline.Select(x => (x.Date.ToString("MMM dd"), Round2(x.Amount))).ToList(),
            ArAging = arAging.Buckets,
            ApAging = ap.BucketSummaries,
            Stores = stores
        };
    }

    /// <summary>
    /// Scope accepts "All", or a prefix of "Source:", "Store:" or "Category:" followed by a value.
    /// Any other text returns every row unfiltered. Results are sorted newest first.
    /// </summary>
    public async Task<IReadOnlyList<ExecutiveDetailRow>> GetDetailRowsAsync(Guid companyId, ExecutiveDashboardFilter filter, string scope = "All", CancellationToken ct = default)
    {
        var incomeRows = await _incomeService.GetTransactionsAsync(companyId, new IncomeFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            PaymentMethod = "All"
        }, ct);

        var expenseFilter = new ExpenseFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            StoreLocation = filter.Store,
            Category = filter.Category,
            Vendor = filter.Vendor,
            PaymentMethod = "All"
        };

        // Expense ledger rows are only available from the dashboard result, so the full expense
        // aggregation runs even though only its rows are used.
        var expenseDashboard = await _expenseService.GetDashboardAsync(companyId, expenseFilter, ct);
        var expenseRows = expenseDashboard.LedgerRows;

        var billRows = await _billService.GetLedgerRowsAsync(companyId, new BillFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            StoreLocation = filter.Store,
            Category = filter.Category,
            Vendor = filter.Vendor,
            Status = "All"
        }, ct);

        // Receivables and payables are asked for every row with the "All" scope; scoping is
        // applied once below across all sources together.
        var arRows = await _arService.GetDetailRowsAsync(companyId, new ARFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            Customer = filter.Customer,
            Status = filter.Status
        }, "All", ct);

        var apRows = await _apService.GetDetailRowsAsync(companyId, new APAgingFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            Vendor = filter.Vendor,
            Status = filter.Status
        }, "All", ct);

        // Signs follow cash direction: income and receivables are positive, while expenses, bills
        // and payables are negated. Income and expenses are dated by transaction date, and bills,
        // receivables and payables by due date.
        var rows = new List<ExecutiveDetailRow>();
        rows.AddRange(incomeRows.Select(x => new ExecutiveDetailRow
        {
            Date = x.TransactionDate.Date,
            Source = "Income",
            Category = x.Category,
            Entity = x.IncomeType,
            Store = x.Store,
            Amount = Round2(x.Amount),
            Status = "Received",
            Description = x.Description
        }));
        rows.AddRange(expenseRows.Select(x => new ExecutiveDetailRow
        {
            Date = x.Date.Date,
            Source = "Expense",
            Category = x.Category,
            Entity = x.Vendor,
            Store = x.StoreLocation,
            Amount = Round2(-x.Amount),
            Status = "Paid",
            Description = x.Description
        }));
        // A bill contributes its remaining balance, not its original amount, so a fully paid bill
        // appears with an amount of 0.
        rows.AddRange(billRows.Select(x => new ExecutiveDetailRow
        {
            Date = x.DueDate.Date,
            Source = "Bill",
            Category = x.Category,
            Entity = x.Vendor,
            Store = x.StoreLocation,
            Amount = Round2(-x.BalanceRemaining),
            Status = x.Status.ToString(),
            Description = x.Description
        }));
        rows.AddRange(arRows.Select(x => new ExecutiveDetailRow
        {
            Date = x.DueDate.Date,
            Source = "AR",
            Category = x.Category,
            Entity = x.Customer,
            Store = x.StoreLocation,
            Amount = Round2(x.BalanceRemaining),
            Status = x.Status.ToString(),
            Description = x.Notes
        }));
        rows.AddRange(apRows.Select(x => new ExecutiveDetailRow
        {
            Date = x.DueDate.Date,
            Source = "AP",
            Category = x.Category,
            Entity = x.Vendor,
            Store = x.StoreLocation,
            Amount = Round2(-x.BalanceRemaining),
            Status = x.Status.ToString(),
            Description = x.Description
        }));

        // A null, blank or "All" scope, in any casing, skips filtering entirely.
        if (!string.IsNullOrWhiteSpace(scope) && !string.Equals(scope, "All", StringComparison.OrdinalIgnoreCase))
        {
            if (scope.StartsWith("Source:", StringComparison.OrdinalIgnoreCase))
            {
                // The range slice keeps everything after the prefix without trimming. "Source:ap"
                // matches "AP" because the match ignores case, but "Source: AP" does not match
                // because of the leading space.
                var source = scope["Source:".Length..];
                rows = rows.Where(x => x.Source.Equals(source, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else if (scope.StartsWith("Store:", StringComparison.OrdinalIgnoreCase))
            {
                var store = scope["Store:".Length..];
                rows = rows.Where(x => x.Store.Equals(store, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else if (scope.StartsWith("Category:", StringComparison.OrdinalIgnoreCase))
            {
                var category = scope["Category:".Length..];
                rows = rows.Where(x => x.Category.Equals(category, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        // Rows on the same day are ordered by source name, so Bill rows come before Income rows.
        return rows
            .OrderByDescending(x => x.Date)
            .ThenBy(x => x.Source)
            .ToList();
    }

    /// <summary>
    /// This repeats the current-period formulas but skips aging, the timeline and the largest-bill
    /// lookup, so LargestOutstandingBillId stays null. If a formula changes in GetDashboardAsync it
    /// must change here too, or the KPI change percentages will compare differently derived
    /// numbers.
    /// </summary>
    private async Task<ExecutiveSummary> GetPreviousPeriodMetrics(Guid companyId, ExecutiveDashboardFilter previousFilter, CancellationToken ct)
    {
        var incomeFilter = new IncomeFilter
        {
            StartDate = previousFilter.StartDate,
            EndDate = previousFilter.EndDate,
            Store = previousFilter.Store,
            Category = previousFilter.Category,
            PaymentMethod = "All"
        };
        var expenseFilter = new ExpenseFilter
        {
            StartDate = previousFilter.StartDate,
            EndDate = previousFilter.EndDate,
            StoreLocation = previousFilter.Store,
            Category = previousFilter.Category,
            Vendor = previousFilter.Vendor,
            PaymentMethod = "All"
        };
        var billFilter = new BillFilter
        {
            StartDate = previousFilter.StartDate,
            EndDate = previousFilter.EndDate,
            StoreLocation = previousFilter.Store,
            Category = previousFilter.Category,
            Vendor = previousFilter.Vendor,
            Status = "All"
        };
        var arFilter = new ARFilter
        {
            StartDate = previousFilter.StartDate,
            EndDate = previousFilter.EndDate,
            Store = previousFilter.Store,
            Category = previousFilter.Category,
            Customer = previousFilter.Customer,
            Status = previousFilter.Status
        };
        var apFilter = new APAgingFilter
        {
            StartDate = previousFilter.StartDate,
            EndDate = previousFilter.EndDate,
            Store = previousFilter.Store,
            Category = previousFilter.Category,
            Vendor = previousFilter.Vendor,
            Status = previousFilter.Status
        };
        var cashflowFilter = new CashflowFilter
        {
            StartDate = previousFilter.StartDate,
            EndDate = previousFilter.EndDate,
            Store = previousFilter.Store,
            Category = previousFilter.Category,
            Vendor = previousFilter.Vendor,
            IncludeUnpaidBills = previousFilter.IncludeUnpaidBills
        };

        var income = await _incomeService.GetDashboardAsync(companyId, incomeFilter, ct);
        var expense = await _expenseService.GetDashboardAsync(companyId, expenseFilter, ct);
        var bills = await _billService.GetDashboardAsync(companyId, billFilter, ct);
        var ar = await _arService.GetDashboardAsync(companyId, arFilter, ct);
        var ap = await _apService.GetReportAsync(companyId, apFilter, ct);
        var cashflowStatement = await _cashflowService.GetStatementAsync(companyId, cashflowFilter, ct);

        var stores = _storePerformanceService.Build(
            income.StoreRows.ToDictionary(x => x.Store, x => x.Amount, StringComparer.OrdinalIgnoreCase),
            expense.LedgerRows);

        var budget = _budgetService.BuildSnapshot(income.Summary.TotalIncome, expense.Summary.TotalExpenses);
        // Must stay identical to the current-period net profit, which also subtracts outstanding
        // bills.
        var netProfit = income.Summary.TotalIncome - expense.Summary.TotalExpenses - bills.TotalOutstandingBalance;
        var netMargin = income.Summary.TotalIncome <= 0m ? 0m : (netProfit / income.Summary.TotalIncome) * 100m;
        var storeScore = stores.Count == 0 ? 0m : stores.Average(x => x.StoreScore);

        return new ExecutiveSummary
        {
            TotalIncome = Round2(income.Summary.TotalIncome),
            TotalExpenses = Round2(expense.Summary.TotalExpenses),
            TotalBillsDue = Round2(bills.TotalOutstandingBalance),
            NetProfit = Round2(netProfit),
            CashOnHand = Round2(cashflowStatement.Summary.EndingCashBalance),
            ArOutstanding = Round2(ar.TotalOutstanding),
            ApOutstanding = Round2(ap.Summary.TotalOutstandingAp),
            BudgetVariancePercent = Round2(budget.BudgetVariancePercent),
            StorePerformanceScore = Round2(storeScore),
            NetMarginPercent = Round2(netMargin)
        };
    }

    /// <summary>
    /// Example: a range from day 10 to day 16 gives periodDays 7, so the previous window runs from
    /// day 3 to day 9.
    /// </summary>
    private static ExecutiveDashboardFilter BuildPreviousPeriodFilter(ExecutiveDashboardFilter current)
    {
        // A single-day range gives 1. An end date before the start date gives a negative span,
        // which is clamped to one day.
        var periodDays = Math.Max(1, (current.EndDate.Date - current.StartDate.Date).Days + 1);
        var endDate = current.StartDate.Date.AddDays(-1);
        var startDate = endDate.AddDays(-(periodDays - 1));

        return new ExecutiveDashboardFilter
        {
            StartDate = startDate,
            EndDate = endDate,
            Store = current.Store,
            Category = current.Category,
            Vendor = current.Vendor,
            Customer = current.Customer,
            Status = current.Status,
            IncludeUnpaidBills = current.IncludeUnpaidBills
        };
    }

    /// <summary>
    /// Merges four daily series onto one sorted set of dates. A date missing from any series counts
    /// as 0 for that series. Each series must have at most one point per calendar day after time is
    /// dropped, or ToDictionary throws.
    /// </summary>
    private static IReadOnlyList<ExecutiveTrendPoint> BuildTrend(
        IncomeDashboardData income,
        ExpenseDashboardData expense,
        BillDashboardData bills,
        zendeDex.Services.Reports.CashflowTimelineData cashflow)
    {
        var incomeByDate = income.Trend.ToDictionary(x => x.Date.Date, x => x.Amount);
        var expenseByDate = expense.DailyTrend.ToDictionary(x => x.Date.Date, x => x.Amount);
        var billsByDate = bills.Timeline.ToDictionary(x => x.Date.Date, x => x.Amount);
        // Cashflow points are keyed by the start of their daily period, which puts them on the
        // same day keys as the other series.
        var cashByDate = cashflow.Daily.ToDictionary(x => x.PeriodStart.Date, x => x.NetCash);

        var allDates = incomeByDate.Keys
            .Concat(expenseByDate.Keys)
            .Concat(billsByDate.Keys)
            .Concat(cashByDate.Keys)
            .Distinct()
            .OrderBy(x => x)
            .ToList();

        // NetIncome uses the same rule as the summary's net profit, income minus expenses minus
        // bills. CashflowNet is taken as-is from the cashflow service and is not derived from the
        // other three columns.
        return allDates.Select(d =>
        {
            var incomeValue = incomeByDate.GetValueOrDefault(d, 0m);
            var expenseValue = expenseByDate.GetValueOrDefault(d, 0m);
            var billsValue = billsByDate.GetValueOrDefault(d, 0m);
            return new ExecutiveTrendPoint
            {
                Date = d,
                Income = Round2(incomeValue),
                Expenses = Round2(expenseValue),
                Bills = Round2(billsValue),
                NetIncome = Round2(incomeValue - expenseValue - billsValue),
                CashflowNet = Round2(cashByDate.GetValueOrDefault(d, 0m))
            };
        }).ToList();
    }

    /// <summary>
    /// The change is relative to the previous value's magnitude. 120 against 100 gives 20; -25
    /// against -50 gives (25 / 50) * 100 = 50, so moving toward zero from a loss counts as growth.
    /// A zero previous value gives 0 when the current value is also zero, otherwise a flat 100,
    /// whatever the current value's sign or size.
    /// </summary>
    private static ExecutiveKPI BuildKpi(string key, string label, decimal value, decimal previous, bool invertTrend = false)
    {
        var change = previous == 0m
            ? (value == 0m ? 0m : 100m)
            : ((value - previous) / Math.Abs(previous)) * 100m;

        // A change of exactly 0 counts as positive whether or not the metric is inverted.
        var isPositive = invertTrend ? change <= 0m : change >= 0m;
        return new ExecutiveKPI
        {
            Key = key,
            Label = label,
            Value = Round2(value),
            ChangePercent = Round2(change),
            IsPositiveTrend = isPositive
        };
    }

    /// <summary>
    /// Flattens the lists, drops blanks and dedupes ignoring case, so the spelling that appears
    /// first in the argument order wins. The values are then sorted alphabetically. The result
    /// always holds exactly one "All", at index 0, even when every input list is empty.
    /// </summary>
    private static IReadOnlyList<string> MergeOptions(params IReadOnlyList<string>[] lists)
    {
        var values = lists
            .SelectMany(x => x)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();

        if (!values.Contains("All", StringComparer.OrdinalIgnoreCase))
        {
            values.Insert(0, "All");
        }
        else
        {
            // Removing any casing variant such as "all" before inserting the canonical "All" keeps
            // a single entry at the front instead of a duplicate lower in the sorted list.
            values.RemoveAll(x => string.Equals(x, "All", StringComparison.OrdinalIgnoreCase));
            values.Insert(0, "All");
        }

        return values;
    }

    /// <summary>
    /// Midpoints round away from zero: 2.345 gives 2.35 and -2.345 gives -2.35. Math.Round's
    /// default would round 2.345 to 2.34.
    /// </summary>
    private static decimal Round2(decimal value)
        => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}

/*
 * Assembles a company's financial advisor view for one filter. It pulls dashboards and statements
 * from the income, expense, bill, AR, AP, cashflow and profit-and-loss services, translating the
 * advisor filter into each service's own filter type, and then derives a balance sheet, budget
 * snapshot, store insights and ledger anomalies from those results. Derived ratios and a
 * comparison with the preceding period of equal length feed a narrative, the rule engine's alerts
 * and recommendations, and simple averaged forecasts. Every service call is awaited one after
 * another with the same cancellation token. GetFilterOptionsAsync separately merges dropdown
 * values across the services, with "All" placed first.
 */
using zendeDex.Database;
using zendeDex.Services.AR;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Services.Reports;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.AI;

public sealed class FinancialAdvisorService
{
    /// <summary>
    /// These seven are built in the constructor from the injected context factory; the helpers from
    /// _ruleEngine down are created inline with parameterless constructors.
    /// </summary>
    private readonly IncomeAggregationService _incomeService;
    private readonly ExpenseAggregationService _expenseService;
    private readonly BillLedgerService _billService;
    private readonly ARAggregationService _arService;
    private readonly APAgingService _apService;
    private readonly CashflowAggregationService _cashflowService;
    private readonly ProfitAndLossService _pnlService;
    private readonly FinancialAdvisorRuleEngine _ruleEngine = new();
    private readonly BudgetService _budgetService = new();
    private readonly GeneralLedgerService _generalLedgerService = new();
    private readonly StorePerformanceService _storePerformanceService = new();
    private readonly BalanceSheetService _balanceSheetService = new();

    public FinancialAdvisorService(ICompanyDbContextFactory companyDbContextFactory)
    {
        // One SettingsService instance is shared by the income service and the expense ledger, and
        // the expense aggregation also receives the income service itself.
        var settingsService = new SettingsService();
        _incomeService = new IncomeAggregationService(companyDbContextFactory, settingsService);
        _expenseService = new ExpenseAggregationService(new ExpenseLedgerService(companyDbContextFactory, settingsService), _incomeService);
        _billService = new BillLedgerService(companyDbContextFactory);
        _arService = new ARAggregationService(companyDbContextFactory);
        _apService = new APAgingService(companyDbContextFactory);
        _cashflowService = new CashflowAggregationService(companyDbContextFactory);
        _pnlService = new ProfitAndLossService(companyDbContextFactory);
    }

    /// <summary>
    /// Queries each service in turn and combines their lists. Customers come from AR alone and are
    /// passed through as returned, without the blank removal, deduplication and leading "All" that
    /// MergeOptions applies to the other lists.
    /// </summary>
    public async Task<FinancialAdvisorFilterOptions> GetFilterOptionsAsync(Guid companyId, CancellationToken ct = default)
    {
        var incomeOptions = await _incomeService.GetFilterOptionsAsync(companyId, ct);
        var expenseOptions = await _expenseService.GetFilterOptionsAsync(companyId, ct);
        var billOptions = await _billService.GetFilterOptionsAsync(companyId, ct);
        var arOptions = await _arService.GetFilterOptionsAsync(companyId, ct);
        var apOptions = await _apService.GetFilterOptionsAsync(companyId, ct);
        return new FinancialAdvisorFilterOptions
        {
            Stores = MergeOptions(incomeOptions.Stores, expenseOptions.Stores, billOptions.Stores, arOptions.Stores, apOptions.Stores),
            Categories = MergeOptions(incomeOptions.Categories, expenseOptions.Categories, billOptions.Categories, arOptions.Categories, apOptions.Categories),
            Vendors = MergeOptions(expenseOptions.Vendors, billOptions.Vendors, apOptions.Vendors),
            Customers = arOptions.Customers,
            Statuses = MergeOptions(arOptions.Statuses, apOptions.Statuses),
        };
    }

    /// <summary>
    /// Each source is queried in sequence and later steps depend on earlier results, so the rule
    /// input can only be built after every dashboard, the balance sheet and the anomaly scan have
    /// completed.
    /// </summary>
    public async Task<FinancialAdvisorData> GetAdvisorDataAsync(Guid companyId, FinancialAdvisorFilter filter, CancellationToken ct = default)
    {
        // Payment method is pinned to "All", so income here spans every method regardless of the
        // advisor filter.
        var incomeDashboard = await _incomeService.GetDashboardAsync(companyId, new IncomeFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            PaymentMethod = "All",
        }, ct);

        var expenseDashboard = await _expenseService.GetDashboardAsync(companyId, new ExpenseFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Category = filter.Category,
            Vendor = filter.Vendor,
            PaymentMethod = "All",
            StoreLocation = filter.Store,
        }, ct);

        // Bill status is pinned to "All", whereas the AR and AP calls below pass filter.Status
        // through.
        var billDashboard = await _billService.GetDashboardAsync(companyId, new BillFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Category = filter.Category,
            Vendor = filter.Vendor,
            Status = "All",
            StoreLocation = filter.Store,
        }, ct);

        var arDashboard = await _arService.GetDashboardAsync(companyId, new ARFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Customer = filter.Customer,
            Category = filter.Category,
            Store = filter.Store,
            Status = filter.Status,
        }, ct);

        // The ARFilter matches the dashboard call, so in ArOver60Ratio the 61-90 and 90+ bucket
        // balances are divided by a total drawn under the same filter.
        var arAging = await _arService.GetAgingDataAsync(companyId, new ARFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Customer = filter.Customer,
            Category = filter.Category,
            Store = filter.Store,
            Status = filter.Status,
        }, ct);

        var apReport = await _apService.GetReportAsync(companyId, new APAgingFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Vendor = filter.Vendor,
            Category = filter.Category,
            Store = filter.Store,
            Status = filter.Status,
        }, ct);

        // Unpaid bills are included both here and in the timeline below.
        var cashflowStatement = await _cashflowService.GetStatementAsync(companyId, new CashflowFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            Vendor = filter.Vendor,
            IncludeUnpaidBills = true,
        }, ct);

        var cashflowTimeline = await _cashflowService.GetTimelineAsync(companyId, new CashflowFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Category = filter.Category,
            Vendor = filter.Vendor,
            IncludeUnpaidBills = true,
        }, ct);

        // Unlike the other calls, filter.Category is not passed, and the category type is pinned
        // to "All".
        var pnl = await _pnlService.GetStatementAsync(companyId, new ProfitAndLossFilter
        {
            StartDate = filter.StartDate,
            EndDate = filter.EndDate,
            Store = filter.Store,
            Vendor = filter.Vendor,
            CategoryType = "All",
            PaymentMethod = "All",
            IncludeUnpaidBills = true,
        }, ct);

        var balanceSheet = _balanceSheetService.Build(
            cashflowStatement.Summary.EndingCashBalance,
            arDashboard.TotalOutstanding,
            apReport.Summary.TotalOutstandingAp,
            pnl.Summary.NetProfit);

        var budgetSnapshot = _budgetService.Build(incomeDashboard.Summary.TotalIncome, expenseDashboard.Summary.TotalExpenses);
        var storeInsights = _storePerformanceService.Build(incomeDashboard, expenseDashboard);
        // The rule input later reads TopCategorySpikePercent from this same instance, so this call
        // has to come first.
        var ledgerAnomalies = _generalLedgerService.DetectAnomalies(
            incomeDashboard.Trend,
            expenseDashboard.DailyTrend,
            billDashboard.Timeline);

        var previousPeriod = await LoadPreviousPeriodMetrics(companyId, filter, ct);
        var incomeChangePercent = PercentChange(incomeDashboard.Summary.TotalIncome, previousPeriod.PreviousIncome);
        // This is the expense variance, not the blended BudgetVariancePercent; the blended value
        // is passed to the rule engine separately.
        var budgetVariancePercent = budgetSnapshot.ExpenseVariancePercent;
        // Non-positive ending cash forces a ratio of 10. Otherwise outstanding bills of 5000
        // against cash of 2000 give 2.5, and cash below 1 is treated as 1.
        var cashflowPressureRatio = cashflowStatement.Summary.EndingCashBalance <= 0
            ? 10
            : billDashboard.TotalOutstandingBalance / Math.Max(1, cashflowStatement.Summary.EndingCashBalance);
        // With no stores both are null, and with a single store both are the same insight. In
        // either case the gap below is 0.
        var bestStore = storeInsights.OrderByDescending(x => x.Profitability).FirstOrDefault();
        var worstStore = storeInsights.OrderBy(x => x.Profitability).FirstOrDefault();
        // Example: best profitability 300 against worst 100 gives 200%; best 50 against worst -100
        // gives 150%, because PercentChange divides by the absolute value.
        var storeGapPercent = bestStore == null || worstStore == null || bestStore.StoreName == worstStore.StoreName
            ? 0m
            : PercentChange(bestStore.Profitability, worstStore.Profitability);
        var narrative = BuildNarrative(
            incomeChangePercent,
            budgetVariancePercent,
            cashflowPressureRatio,
            storeGapPercent,
            balanceSheet.CurrentRatio,
            bestStore,
            worstStore);

        var ruleInput = new FinancialAdvisorRuleInput
        {
            IncomeChangePercent = incomeChangePercent,
            IncomeUpMonths = CountUpMonths(incomeDashboard.MonthlyTrend),
            ExpenseBudgetVariancePercent = budgetVariancePercent,
            TopCategorySpikePercent = _generalLedgerService.TopCategorySpikePercent,
            BillsDueVsCashRatio = cashflowPressureRatio,
            ApOver90Ratio = Ratio(apReport.BucketSummaries.FirstOrDefault(x => x.BucketLabel == "90+")?.TotalBalance ?? 0m, apReport.Summary.TotalOutstandingAp),
            ArOver60Ratio = Ratio(arAging.Buckets.Where(x => x.BucketLabel is "61-90" or "90+").Sum(x => x.TotalBalance), arDashboard.TotalOutstanding),
            NegativeCashflowMonths = cashflowTimeline.Monthly.Count(x => x.NetCash < 0),
            CashReserveMonths = Ratio(cashflowStatement.Summary.EndingCashBalance, Math.Max(1, expenseDashboard.Summary.MonthlyBurnRate)),
            BudgetVariancePercent = budgetSnapshot.BudgetVariancePercent,
            UnderperformingStoreCount = storeInsights.Count(x => x.RiskScore >= 70),
            UnderperformingStores = storeInsights.Where(x => x.RiskScore >= 70).Select(x => x.StoreName).ToList(),
            LedgerAnomalyCount = ledgerAnomalies.Count,
        };

        var rules = _ruleEngine.Evaluate(ruleInput);
        var predictions = BuildPredictions(incomeDashboard, expenseDashboard, cashflowTimeline, arDashboard, apReport);

        // This fixed payroll and revenue note is always the first recommendation, with the rule
        // engine's recommendations appended after it.
        var recommendations = new List<FinancialAdvisorRecommendation>
        {
            new()
            {
                Title = "Employer books: payroll and revenue",
                Category = "Accuracy",
                Description =
                    "Expenses can include automatic payroll cost from finalized runs (gross wages plus estimated employer payroll taxes and employer-paid benefits). Use Expense Tracker finance options for accrual vs cash, optional employer-tax remittance split, and per-store labor allocation. Income should reflect entered sales; use Income Tracker “entered income only” if paychecks were standing in for revenue.",
                SuggestedAction = "Review “Payroll (auto)” and “Payroll taxes (auto)” rows. Set employer tax remittance dates on batches when splitting taxes in cash basis. Turn off auto payroll only if you already record the same payroll manually elsewhere."
            }
        };
        recommendations.AddRange(rules.Recommendations);

        // Summary figures are rounded to cents, while the narrative formats the unrounded values
        // with N2.
        return new FinancialAdvisorData
        {
            Summary = new FinancialAdvisorSummary
            {
                Narrative = narrative,
                IncomeChangePercent = Round2(incomeChangePercent),
                ExpenseBudgetVariancePercent = Round2(budgetVariancePercent),
                CashflowPressureRatio = Round2(cashflowPressureRatio),
                StorePerformanceGapPercent = Round2(storeGapPercent),
            },
            Alerts = rules.Alerts,
            Recommendations = recommendations,
            Predictions = predictions,
            StoreInsights = storeInsights,
            NetIncomeTrend = pnl.Trend.Select(x => (x.Date, x.Net)).ToList(),
        };
    }

    /// <summary>
    /// Builds the window of equal length that ends the day before the filter starts, using dates
    /// only. Example: a start on day 11 and an end on day 20 give 10 days, so the previous window
    /// runs from day 1 to day 10. An end before the start clamps the length to 1, giving just the
    /// single prior day.
    /// </summary>
    private async Task<(decimal PreviousIncome, decimal PreviousExpenses)> LoadPreviousPeriodMetrics(Guid companyId, FinancialAdvisorFilter filter, CancellationToken ct)
    {
        var days = Math.Max(1, (filter.EndDate.Date - filter.StartDate.Date).Days + 1);
        var prevEnd = filter.StartDate.Date.AddDays(-1);
        var prevStart = prevEnd.AddDays(-(days - 1));
        var income = await _incomeService.GetDashboardAsync(companyId, new IncomeFilter
        {
            StartDate = prevStart,
            EndDate = prevEnd,
            Store = filter.Store,
            Category = filter.Category,
            PaymentMethod = "All",
        }, ct);
        var expense = await _expenseService.GetDashboardAsync(companyId, new ExpenseFilter
        {
            StartDate = prevStart,
            EndDate = prevEnd,
            Category = filter.Category,
            Vendor = filter.Vendor,
            PaymentMethod = "All",
            StoreLocation = filter.Store,
        }, ct);
        return (income.Summary.TotalIncome, expense.Summary.TotalExpenses);
    }

    /// <summary>
    /// Income, expenses and net cash are forecast by ForecastFromSeries. Profit subtracts 25% of
    /// outstanding AP from the forecast margin, and the AR inflow and AP outflow are 65% and 50% of
    /// their outstanding totals. Each prediction carries a fixed confidence value.
    /// </summary>
    private static IReadOnlyList<FinancialAdvisorPrediction> BuildPredictions(
        IncomeDashboardData income,
        ExpenseDashboardData expense,
        CashflowTimelineData cashflow,
        ARDashboardData ar,
        APAgingReportData ap)
    {
        var forecastIncome = ForecastFromSeries(income.MonthlyTrend.Select(x => x.Amount).ToList(), income.Summary.TotalIncome);
        var forecastExpense = ForecastFromSeries(expense.MonthlyTrend.Select(x => x.Amount).ToList(), expense.Summary.TotalExpenses);
        // Net cash falls back to the latest month's figure, or to 0 when there are no months.
        var forecastCashflow = ForecastFromSeries(cashflow.Monthly.Select(x => x.NetCash).ToList(), cashflow.Monthly.LastOrDefault()?.NetCash ?? 0m);
        var forecastProfit = forecastIncome - forecastExpense - (ap.Summary.TotalOutstandingAp * 0.25m);
        var forecastArInflow = ar.TotalOutstanding * 0.65m;
        var forecastApOutflow = ap.Summary.TotalOutstandingAp * 0.50m;

        return new[]
        {
            BuildPrediction("Next Month Income", income.Summary.TotalIncome, forecastIncome, 82m),
            BuildPrediction("Next Month Expenses", expense.Summary.TotalExpenses, forecastExpense, 80m),
            BuildPrediction("Cashflow Projection", cashflow.Monthly.LastOrDefault()?.NetCash ?? 0m, forecastCashflow, 74m),
            BuildPrediction("Expected Net Profit", income.Summary.TotalIncome - expense.Summary.TotalExpenses, forecastProfit, 76m),
            BuildPrediction("AR Collection Forecast", ar.TotalOutstanding, forecastArInflow, 71m),
            BuildPrediction("AP Payment Pressure", ap.Summary.TotalOutstandingAp, forecastApOutflow, 70m)
        };
    }

    private static FinancialAdvisorPrediction BuildPrediction(string metric, decimal current, decimal predicted, decimal confidence)
    {
        // Example: current 1000 and predicted 1100 give 10%; a current value of 0 with any nonzero
        // prediction gives 100.
        var change = PercentChange(predicted, current);
        return new FinancialAdvisorPrediction
        {
            Metric = metric,
            CurrentValue = Round2(current),
            PredictedValue = Round2(predicted),
            ChangePercent = Round2(change),
            ConfidencePercent = Round2(confidence),
        };
    }

    /// <summary>
    /// Sentences are joined with single spaces. The store sentence is added only for two distinct
    /// stores, and it uses the absolute gap.
    /// </summary>
    private static string BuildNarrative(decimal incomeChange, decimal expenseVariance, decimal cashPressure, decimal storeGap, decimal balanceSheetCurrentRatio, FinancialAdvisorStoreInsight? bestStore, FinancialAdvisorStoreInsight? worstStore)
    {
        var parts = new List<string>
        {
            $"Income moved {incomeChange:N2}% this period.",
            $"Expenses are {expenseVariance:N2}% versus budget.",
            $"Cashflow pressure ratio is {cashPressure:N2}.",
            $"Balance sheet current ratio is {balanceSheetCurrentRatio:N2}."
        };
        if (bestStore != null && worstStore != null && bestStore.StoreName != worstStore.StoreName)
        {
            parts.Add($"{bestStore.StoreName} is outperforming {worstStore.StoreName} by approximately {Math.Abs(storeGap):N2}%.");
        }
        return string.Join(" ", parts);
    }

    /// <summary>
    /// Counts the run of rises that ends at the latest month, with the latest month itself counting
    /// as 1. Example: amounts 100, 120, 110, 130 and 150 give 3, because the walk back stops at
    /// 110, which is not above 120. A latest month no higher than the one before gives 1, and fewer
    /// than two months give 0.
    /// </summary>
    private static int CountUpMonths(IReadOnlyList<IncomeTrendPoint> months)
    {
        if (months.Count < 2) return 0;
        var ordered = months.OrderBy(x => x.Date).ToList();
        var count = 1;
        for (var i = ordered.Count - 1; i > 0; i--)
        {
            if (ordered[i].Amount > ordered[i - 1].Amount) count++; else break;
        }
        return count;
    }

    /// <summary>
    /// Zero months are dropped before averaging the last three or fewer. Example: 0, 200, 0, 300,
    /// 400 and 500 keep 200, 300, 400 and 500, then average 300, 400 and 500 to get 400. An
    /// all-zero or empty series returns the rounded fallback.
    /// </summary>
    private static decimal ForecastFromSeries(IReadOnlyList<decimal> series, decimal fallback)
    {
        var values = series.Where(x => x != 0m).ToList();
        if (values.Count == 0) return Round2(fallback);
        return Round2(values.TakeLast(Math.Min(3, values.Count)).Average());
    }

    /// <summary>
    /// A zero or negative denominator yields 0 rather than a division error or a sign flip.
    /// </summary>
    private static decimal Ratio(decimal numerator, decimal denominator) => denominator <= 0 ? 0m : numerator / denominator;

    /// <summary>
    /// A previous value of 0 gives 0 when the current value is also 0, and otherwise 100 whatever
    /// the current sign. Dividing by the absolute previous value keeps the sign tied to the
    /// direction: going from -200 to -100 gives +50%.
    /// </summary>
    private static decimal PercentChange(decimal current, decimal previous)
    {
        if (previous == 0) return current == 0 ? 0 : 100;
        return (current - previous) / Math.Abs(previous) * 100m;
    }

    /// <summary>
    /// Blank entries are dropped, duplicates are removed case-insensitively with the first spelling
    /// kept, and the rest are sorted with the default string comparer. Both branches end with
    /// exactly one "All" at the front, whatever casing appeared in the input.
    /// </summary>
    private static IReadOnlyList<string> MergeOptions(params IReadOnlyList<string>[] lists)
    {
        var merged = lists.SelectMany(x => x).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(x => x).ToList();
        if (!merged.Contains("All", StringComparer.OrdinalIgnoreCase)) merged.Insert(0, "All");
        else { merged.RemoveAll(x => string.Equals(x, "All", StringComparison.OrdinalIgnoreCase)); merged.Insert(0, "All"); }
        return merged;
    }

    /// <summary>
    /// Midpoints round away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}

/*
 * Plain data types for an executive dashboard: a filter that callers set, and the result objects
 * the dashboard is filled into. ExecutiveDashboardData bundles one summary, one budget snapshot
 * and lists of KPIs, daily trend points, cashflow series at three granularities, label/value
 * pairs, AR and AP aging buckets and per-store summaries. ExecutiveFilterOptions holds the choices
 * each text dimension of the filter can take. The types carry no logic, so every value here stays
 * at its default until other code sets it.
 */
using zendeDex.Services.AR;
using zendeDex.Services.Reports;

namespace zendeDex.Services.Executive;

public sealed class ExecutiveDashboardFilter
{
    /// <summary>
    /// Neither date has a default, so both start as DateTime.MinValue until set; nothing in this
    /// class keeps StartDate at or before EndDate, and any time of day is stored as given.
    /// </summary>
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Store { get; set; } = "All";
    public string Category { get; set; } = "All";
    public string Vendor { get; set; } = "All";
    public string Customer { get; set; } = "All";
    public string Status { get; set; } = "All";
    /// <summary>
    /// True by default, so a fresh filter keeps unpaid bills in scope unless a caller turns this
    /// off.
    /// </summary>
    public bool IncludeUnpaidBills { get; set; } = true;
}

public sealed class ExecutiveKPI
{
    public string Key { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public decimal Value { get; set; }
    /// <summary>
    /// IsPositiveTrend is a separate flag that defaults to true and is not derived from this value,
    /// so it stays true unless set, whatever the sign here.
    /// </summary>
    public decimal ChangePercent { get; set; }
    public bool IsPositiveTrend { get; set; } = true;
}

/// <summary>Per-day P&amp;L-style series scoped to the dashboard range (income, expenses, bills activity, net income, cash-only net).</summary>
public sealed class ExecutiveTrendPoint
{
    public DateTime Date { get; set; }
    public decimal Income { get; set; }
    public decimal Expenses { get; set; }
    public decimal Bills { get; set; }
    public decimal NetIncome { get; set; }
    public decimal CashflowNet { get; set; }
}

public sealed class ExecutiveStoreSummary
{
    public string StoreName { get; set; } = string.Empty;
    public decimal Income { get; set; }
    public decimal Expenses { get; set; }
    public decimal NetProfit { get; set; }
    public decimal LaborCostPercent { get; set; }
    public decimal StoreScore { get; set; }
}

public sealed class ExecutiveBudgetSnapshot
{
    public decimal BudgetedIncome { get; set; }
    public decimal ActualIncome { get; set; }
    public decimal IncomeVariancePercent { get; set; }
    public decimal BudgetedExpenses { get; set; }
    public decimal ActualExpenses { get; set; }
    public decimal ExpenseVariancePercent { get; set; }
    public decimal BudgetVariancePercent { get; set; }
    /// <summary>
    /// An unfilled snapshot keeps this on-target message, so it reads as on target even when no
    /// budget figures were set.
    /// </summary>
    public string AlertMessage { get; set; } = "Budget tracking is on target.";
}

public sealed class ExecutiveSummary
{
    public decimal TotalIncome { get; set; }
    /// <summary>Paid operating expenses (invoices + synthetic payroll ledger lines).</summary>
    public decimal TotalExpenses { get; set; }
    /// <summary>Bills in range treated as store expense: paid, or still unpaid when <see cref="ExecutiveDashboardFilter.IncludeUnpaidBills"/> is checked. Does not affect Net Income or margin.</summary>
    public decimal TotalBillsDue { get; set; }
    /// <summary>Paid operating profit only: Total Income − Total Expenses.</summary>
    public decimal NetProfit { get; set; }
    public decimal CashOnHand { get; set; }
    public decimal ArOutstanding { get; set; }
    public decimal ApOutstanding { get; set; }
    public decimal BudgetVariancePercent { get; set; }
    public decimal StorePerformanceScore { get; set; }
    /// <summary>Net margin from paid Total Income and Total Expenses only (%).</summary>
    public decimal NetMarginPercent { get; set; }
    /// <summary>
    /// Nullable and null by default, so a summary can carry no bill id at all.
    /// </summary>
    public Guid? LargestOutstandingBillId { get; set; }
}

public sealed class ExecutiveDetailRow
{
    public DateTime Date { get; set; }
    public string Source { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Entity { get; set; } = string.Empty;
    public string Store { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string Status { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}

public sealed class ExecutiveFilterOptions
{
    /// <summary>
    /// Init-only and empty by default: each list is fixed when the object is created, and a list
    /// that is not given is empty rather than null.
    /// </summary>
    public IReadOnlyList<string> Stores { get; init; } = [];
    public IReadOnlyList<string> Categories { get; init; } = [];
    public IReadOnlyList<string> Vendors { get; init; } = [];
    public IReadOnlyList<string> Customers { get; init; } = [];
    public IReadOnlyList<string> Statuses { get; init; } = [];
}

public sealed class ExecutiveDashboardData
{
    public ExecutiveSummary Summary { get; init; } = new();
    public ExecutiveBudgetSnapshot BudgetSnapshot { get; init; } = new();
    public IReadOnlyList<ExecutiveKPI> Kpis { get; init; } = [];
    public IReadOnlyList<ExecutiveTrendPoint> Trend { get; init; } = [];
    /// <summary>
    /// All three granularities use the same point type, so the list a point sits in, not this
    /// class, tells which period it covers.
    /// </summary>
    public IReadOnlyList<CashflowTimelinePoint> CashflowDaily { get; init; } = [];
    public IReadOnlyList<CashflowTimelinePoint> CashflowWeekly { get; init; } = [];
    public IReadOnlyList<CashflowTimelinePoint> CashflowMonthly { get; init; } = [];
    /// <summary>
    /// The tuple names Label and Month exist only at compile time; at run time these are ValueTuple
    /// items Item1 and Item2.
    /// </summary>
    public IReadOnlyList<(string Label, decimal Value)> IncomeVsExpenses { get; init; } = [];
    public IReadOnlyList<(string Month, decimal Value)> BillsTimeline { get; init; } = [];
    public IReadOnlyList<ARAgingBucketSummary> ArAging { get; init; } = [];
    public IReadOnlyList<APAgingBucketSummary> ApAging { get; init; } = [];
    public IReadOnlyList<ExecutiveStoreSummary> Stores { get; init; } = [];
}

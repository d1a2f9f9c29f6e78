/*
 * Data shapes for net-income reporting: a summary of totals and margin, dated trend points,
 * per-category rows, filter option lists, detail ledger rows, and a dashboard bundle that groups a
 * summary, trend, contributions, period summaries and a bills timeline. The types only carry
 * values; how totals and margins are computed is not done here. Every collection defaults to an
 * empty array, so callers can enumerate without null checks. Collection-bearing types are
 * init-only, while the row and summary types have settable properties.
 */
using zendeDex.Models.Income;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;

namespace zendeDex.Services.Finance;

public sealed class NetIncomeSummary
{
    public decimal TotalIncome { get; set; }
    public decimal TotalExpenses { get; set; }
    public decimal TotalBillsDue { get; set; }
    public decimal NetIncome { get; set; }
    public decimal NetMarginPercent { get; set; }
}

public sealed class NetIncomeTrendPoint
{
    public DateTime Date { get; set; }
    public decimal Income { get; set; }
    public decimal Expenses { get; set; }
    public decimal Bills { get; set; }
    public decimal NetIncome { get; set; }
}

public sealed class NetIncomeCategoryBreakdown
{
    public string Category { get; set; } = string.Empty;
    public decimal Income { get; set; }
    public decimal Expenses { get; set; }
    public decimal Bills { get; set; }
    public decimal NetAmount { get; set; }
    public decimal NetMarginPercent { get; set; }
}

/// <summary>
/// Has the same fields as NetIncomeCategoryBreakdown but is kept as a separate type for
/// FinancialSummary.
/// </summary>
public sealed class NetIncomePeriodSummary
{
    public string Category { get; set; } = string.Empty;
    public decimal Income { get; set; }
    public decimal Expenses { get; set; }
    public decimal Bills { get; set; }
    public decimal NetAmount { get; set; }
    public decimal NetMarginPercent { get; set; }
}

public sealed class NetIncomeFilterOptions
{
    public IReadOnlyList<string> Stores { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Vendors { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> PaymentMethods { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Combines raw income, expense and bill ledger rows with two breakdowns. StoreBreakdown reuses the
/// category breakdown type, so each entry's only label field is Category.
/// </summary>
public sealed class NetIncomeDetailData
{
    public IReadOnlyList<IncomeTransaction> IncomeTransactions { get; init; } = Array.Empty<IncomeTransaction>();
    public IReadOnlyList<ExpenseLedgerRow> ExpenseLedgerRows { get; init; } = Array.Empty<ExpenseLedgerRow>();
    public IReadOnlyList<BillLedgerRow> BillLedgerRows { get; init; } = Array.Empty<BillLedgerRow>();
    public IReadOnlyList<NetIncomeCategoryBreakdown> CategoryBreakdown { get; init; } = Array.Empty<NetIncomeCategoryBreakdown>();
    public IReadOnlyList<NetIncomeCategoryBreakdown> StoreBreakdown { get; init; } = Array.Empty<NetIncomeCategoryBreakdown>();
}

public sealed class NetIncomeDashboardData
{
    public NetIncomeSummary Summary { get; init; } = new();
    public IReadOnlyList<NetIncomeTrendPoint> Trend { get; init; } = Array.Empty<NetIncomeTrendPoint>();
    public IReadOnlyList<NetIncomeCategoryBreakdown> CategoryContribution { get; init; } = Array.Empty<NetIncomeCategoryBreakdown>();
    public IReadOnlyList<NetIncomePeriodSummary> FinancialSummary { get; init; } = Array.Empty<NetIncomePeriodSummary>();
    /// <summary>
    /// Each timeline entry is a named tuple of a date and an amount, not a model class.
    /// </summary>
    public IReadOnlyList<(DateTime Date, decimal Amount)> BillsTimeline { get; init; } = Array.Empty<(DateTime Date, decimal Amount)>();
}

/*
 * Plain data holders for an expense dashboard and its filter choices. One object bundles a
 * summary, daily, weekly and monthly trend series, category, vendor and payment breakdowns, and
 * ledger rows; a separate object lists the filter values. Every list defaults to an empty array
 * and the summary to a new instance, so a freshly built object exposes no null collections. The
 * bundle and filter lists are init-only, while summary and point values stay settable so they can
 * be filled in step by step.
 */
namespace zendeDex.Services.Expenses;

public sealed class ExpenseDashboardData
{
    public ExpenseSummary Summary { get; init; } = new();
    public IReadOnlyList<ExpenseTrendPoint> DailyTrend { get; init; } = Array.Empty<ExpenseTrendPoint>();
    public IReadOnlyList<ExpenseTrendPoint> WeeklyTrend { get; init; } = Array.Empty<ExpenseTrendPoint>();
    public IReadOnlyList<ExpenseTrendPoint> MonthlyTrend { get; init; } = Array.Empty<ExpenseTrendPoint>();
    public IReadOnlyList<ExpenseCategorySummary> CategoryRows { get; init; } = Array.Empty<ExpenseCategorySummary>();
    public IReadOnlyList<ExpenseVendorSummary> VendorRows { get; init; } = Array.Empty<ExpenseVendorSummary>();
    public IReadOnlyList<ExpensePaymentSummary> PaymentRows { get; init; } = Array.Empty<ExpensePaymentSummary>();
    public IReadOnlyList<ExpenseLedgerRow> LedgerRows { get; init; } = Array.Empty<ExpenseLedgerRow>();
}

public sealed class ExpenseSummary
{
    public decimal TotalExpenses { get; set; }
    public decimal MonthlyBurnRate { get; set; }
    /// <summary>
    /// Holds "-" until a category name is assigned, so a summary built from no expenses still has
    /// display text; LargestCategoryAmount then stays 0.
    /// </summary>
    public string LargestCategory { get; set; } = "-";
    public decimal LargestCategoryAmount { get; set; }
    /// <summary>
    /// Same "-" placeholder rule as LargestCategory, paired with TopVendorAmount.
    /// </summary>
    public string TopVendor { get; set; } = "-";
    public decimal TopVendorAmount { get; set; }
    public decimal NetIncome { get; set; }
}

public sealed class ExpenseTrendPoint
{
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
}

public sealed class ExpensePaymentSummary
{
    public string PaymentMethod { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}

public sealed class ExpenseFilterOptions
{
    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Vendors { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> PaymentMethods { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Stores { get; init; } = Array.Empty<string>();
}

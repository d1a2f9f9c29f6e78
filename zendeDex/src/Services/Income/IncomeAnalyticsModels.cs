/*
 * Plain data holders for income analytics, with no logic of their own. IncomeFilter carries a date
 * range and three text selectors. IncomeFilterOptions lists the values those selectors can take.
 * IncomeDashboardData bundles an IncomeSummary with trend series and per-category, per-store and
 * per-payment breakdown rows. Every list property starts as an empty array, so readers see an
 * empty list, not null, unless a caller assigns one.
 */
namespace zendeDex.Services.Income;

public sealed class IncomeFilter
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// Starts as the literal "All", the same default used by Category and PaymentMethod.
    /// </summary>
    public string Store { get; set; } = "All";
    public string Category { get; set; } = "All";
    public string PaymentMethod { get; set; } = "All";
}

public sealed class IncomeSummary
{
    public decimal TotalIncome { get; set; }
    public decimal PreviousPeriodTotalIncome { get; set; }
    public decimal AverageDailyIncome { get; set; }
    public DateTime HighestRevenueDay { get; set; }
    public decimal HighestRevenueAmount { get; set; }
    public decimal GrowthPercent { get; set; }
    public decimal ProjectedMonthEndIncome { get; set; }
}

public sealed class IncomeTrendPoint
{
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
}

public sealed class IncomeCategoryBreakdown
{
    public string Category { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}

public sealed class IncomeStoreBreakdown
{
    public string Store { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}

public sealed class IncomePaymentBreakdown
{
    public string PaymentMethod { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}

public sealed class IncomeFilterOptions
{
    /// <summary>
    /// These lists are init-only, so they can be set only when the object is created and then stay
    /// fixed.
    /// </summary>
    public IReadOnlyList<string> Stores { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Categories { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> PaymentMethods { get; init; } = Array.Empty<string>();
}

public sealed class IncomeDashboardData
{
    /// <summary>
    /// The default summary has every amount set to zero and HighestRevenueDay set to
    /// DateTime.MinValue, so an empty result still has a readable summary.
    /// </summary>
    public IncomeSummary Summary { get; init; } = new();
    public IReadOnlyList<IncomeTrendPoint> Trend { get; init; } = Array.Empty<IncomeTrendPoint>();
    public IReadOnlyList<IncomeTrendPoint> WeeklyTrend { get; init; } = Array.Empty<IncomeTrendPoint>();
    public IReadOnlyList<IncomeTrendPoint> MonthlyTrend { get; init; } = Array.Empty<IncomeTrendPoint>();
    public IReadOnlyList<IncomeTrendPoint> DailyRows { get; init; } = Array.Empty<IncomeTrendPoint>();
    public IReadOnlyList<IncomeCategoryBreakdown> CategoryRows { get; init; } = Array.Empty<IncomeCategoryBreakdown>();
    public IReadOnlyList<IncomeStoreBreakdown> StoreRows { get; init; } = Array.Empty<IncomeStoreBreakdown>();
    public IReadOnlyList<IncomePaymentBreakdown> PaymentRows { get; init; } = Array.Empty<IncomePaymentBreakdown>();
}

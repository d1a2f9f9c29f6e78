namespace zendeDex.Services.Reports;

/// <summary>
/// "All" in a text filter means no restriction on that field.
/// </summary>
public sealed class CashflowFilter
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Store { get; set; } = "All";
    public string Category { get; set; } = "All";
    public string Vendor { get; set; } = "All";
    /// <summary>
    /// When set, the remaining balance of unpaid and overdue bills is taken out of operating cash.
    /// </summary>
    public bool IncludeUnpaidBills { get; set; }
}

public sealed class CashflowFilterOptions
{
    public IReadOnlyList<string> Stores { get; init; } = [];
    public IReadOnlyList<string> Categories { get; init; } = [];
    public IReadOnlyList<string> Vendors { get; init; } = [];
}

public sealed class CashflowSummary
{
    public decimal NetOperatingCashflow { get; set; }
    public decimal NetInvestingCashflow { get; set; }
    public decimal NetFinancingCashflow { get; set; }
    public decimal TotalNetCashflow { get; set; }
    public decimal BeginningCashBalance { get; set; }
    public decimal EndingCashBalance { get; set; }
}

/// <summary>
/// One line of a statement section or of a detail breakdown.
/// </summary>
public sealed class CashflowBreakdownRow
{
    public string Label { get; set; } = string.Empty;
    public decimal CashIn { get; set; }
    public decimal CashOut { get; set; }
    public decimal NetAmount { get; set; }
}

public sealed class CashflowSection
{
    public string SectionName { get; set; } = string.Empty;
    public IReadOnlyList<CashflowBreakdownRow> Rows { get; set; } = [];
    public decimal NetCashflow { get; set; }
}

public sealed class CashflowStatementData
{
    public CashflowSummary Summary { get; init; } = new();
    public IReadOnlyList<CashflowSection> Sections { get; init; } = [];
}

/// <summary>
/// Cash moved in one day, week or month; RunningBalance carries the balance forward from the
/// opening balance.
/// </summary>
public sealed class CashflowTimelinePoint
{
    public DateTime PeriodStart { get; set; }
    public string PeriodLabel { get; set; } = string.Empty;
    public decimal CashIn { get; set; }
    public decimal CashOut { get; set; }
    public decimal BillsPaid { get; set; }
    public decimal NetCash { get; set; }
    public decimal RunningBalance { get; set; }
}

public sealed class CashflowTimelineData
{
    public IReadOnlyList<CashflowTimelinePoint> Daily { get; init; } = [];
    public IReadOnlyList<CashflowTimelinePoint> Weekly { get; init; } = [];
    public IReadOnlyList<CashflowTimelinePoint> Monthly { get; init; } = [];
}

/// <summary>
/// One income, expense or bill payment row; Section is Operating, Investing or Financing.
/// </summary>
public sealed class CashflowDetailRow
{
    public DateTime Date { get; set; }
    public string Section { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Vendor { get; set; } = string.Empty;
    public string Store { get; set; } = string.Empty;
    public decimal CashIn { get; set; }
    public decimal CashOut { get; set; }
    public decimal Net { get; set; }
    public string Description { get; set; } = string.Empty;
}

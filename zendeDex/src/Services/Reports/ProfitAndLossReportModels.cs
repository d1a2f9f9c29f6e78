/*
 * Data shapes for the profit-and-loss report: a filter and its choice lists as input, and as
 * output a statement made of summary totals, named sections of category amounts, per-store and
 * per-vendor breakdowns and dated trend points, plus flat detail rows. The export service reads
 * the statement's sections and summary when drawing the PDF, and counts the detail rows it is
 * given.
 */
namespace zendeDex.Services.Reports;

/// <summary>
/// Each text criterion starts as "All", which matches the first default entry in
/// ProfitAndLossFilterOptions.CategoryTypes.
/// </summary>
public sealed class ProfitAndLossFilter
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Store { get; set; } = "All";
    public string CategoryType { get; set; } = "All";
    public string Vendor { get; set; } = "All";
    public string PaymentMethod { get; set; } = "All";
    public bool IncludeUnpaidBills { get; set; } = true;
}

/// <summary>
/// The PDF export prints NetMarginPercent followed by a % sign, so a stored value of 12.5 appears
/// as 12.50%.
/// </summary>
public sealed class ProfitAndLossSummary
{
    public decimal TotalIncome { get; set; }
    public decimal TotalExpenses { get; set; }
    public decimal TotalBills { get; set; }
    public decimal GrossProfit { get; set; }
    public decimal OperatingIncome { get; set; }
    public decimal NetProfit { get; set; }
    public decimal NetMarginPercent { get; set; }
}

/// <summary>
/// The PDF export draws each row as its category, a colon and the amount with two decimals.
/// </summary>
public sealed class ProfitAndLossCategoryRow
{
    public string Category { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string SourceType { get; set; } = string.Empty;
}

/// <summary>
/// Rows defaults to an empty array, so a section with no rows still prints its name and subtotal in
/// the PDF.
/// </summary>
public sealed class ProfitAndLossSection
{
    public string SectionName { get; set; } = string.Empty;
    public decimal Subtotal { get; set; }
    public IReadOnlyList<ProfitAndLossCategoryRow> Rows { get; set; } = Array.Empty<ProfitAndLossCategoryRow>();
}

public sealed class ProfitAndLossStoreBreakdown
{
    public string Store { get; set; } = string.Empty;
    public decimal Income { get; set; }
    public decimal Expenses { get; set; }
    public decimal Bills { get; set; }
    public decimal NetProfit { get; set; }
}

public sealed class ProfitAndLossVendorBreakdown
{
    public string Vendor { get; set; } = string.Empty;
    public decimal Expenses { get; set; }
    public decimal Bills { get; set; }
    public decimal TotalCost { get; set; }
}

public sealed class ProfitAndLossTrendPoint
{
    public DateTime Date { get; set; }
    public decimal Income { get; set; }
    public decimal Expenses { get; set; }
    public decimal Bills { get; set; }
    public decimal Net { get; set; }
}

/// <summary>
/// Every collection defaults to an empty array, so a statement built with only a summary exports as
/// a PDF that holds just the header and net profit lines.
/// </summary>
public sealed class ProfitAndLossStatementData
{
    public ProfitAndLossSummary Summary { get; init; } = new();
    public IReadOnlyList<ProfitAndLossSection> Sections { get; init; } = Array.Empty<ProfitAndLossSection>();
    public IReadOnlyList<ProfitAndLossTrendPoint> Trend { get; init; } = Array.Empty<ProfitAndLossTrendPoint>();
    public IReadOnlyList<ProfitAndLossStoreBreakdown> StoreBreakdown { get; init; } = Array.Empty<ProfitAndLossStoreBreakdown>();
    public IReadOnlyList<ProfitAndLossVendorBreakdown> VendorBreakdown { get; init; } = Array.Empty<ProfitAndLossVendorBreakdown>();
}

/// <summary>
/// When passed to the generic CSV or spreadsheet export, each property becomes a column, with Date
/// written as yyyy-MM-dd and Amount with two decimals.
/// </summary>
public sealed class ProfitAndLossDetailRow
{
    public DateTime Date { get; set; }
    public string Source { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string Vendor { get; set; } = string.Empty;
    public string Store { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}

public sealed class ProfitAndLossFilterOptions
{
    public IReadOnlyList<string> Stores { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> CategoryTypes { get; init; } = new[] { "All", "Income", "Expense" };
    public IReadOnlyList<string> Vendors { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> PaymentMethods { get; init; } = Array.Empty<string>();
}

namespace zendeDex.Services.Expenses;

/// <summary>
/// Each text criterion defaults to "All", which applies no filter on that field.
/// </summary>
public sealed class ExpenseFilter
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string Category { get; set; } = "All";
    public string Vendor { get; set; } = "All";
    public string PaymentMethod { get; set; } = "All";
    public string StoreLocation { get; set; } = "All";
}

/// <summary>
/// One ledger line. RunningBalance is the cumulative cash outflow, shown as a negative amount.
/// </summary>
public sealed class ExpenseLedgerRow
{
    public DateTime Date { get; set; }
    public string Vendor { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string PaymentMethod { get; set; } = string.Empty;
    public string StoreLocation { get; set; } = string.Empty;
    public decimal RunningBalance { get; set; }
    public string Notes { get; set; } = string.Empty;
    public string? ReceiptPath { get; set; }
    public bool IsPayrollAuto { get; set; }
}

public sealed class ExpenseCategorySummary
{
    public string Category { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}

public sealed class ExpenseVendorSummary
{
    public string Vendor { get; set; } = string.Empty;
    public decimal Amount { get; set; }
}

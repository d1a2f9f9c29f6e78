namespace zendeDex.Models.Expenses;

public class ExpenseEntry
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// A name, not a link to ExpenseCategory.Id, so renaming a category does not update entries.
    /// </summary>
    public string Category { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string Description { get; set; } = string.Empty;
    public DateTime ExpenseDate { get; set; }
    public bool IsRecurring { get; set; }
    public string Notes { get; set; } = string.Empty;
    public string PaymentMethod { get; set; } = string.Empty;
    public string? ReceiptPath { get; set; }
    public string RecurrenceRule { get; set; } = string.Empty;
    public string StoreLocation { get; set; } = string.Empty;
    public string Vendor { get; set; } = string.Empty;
}

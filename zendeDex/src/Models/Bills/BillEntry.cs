namespace zendeDex.Models.Bills;

public class BillEntry
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// Stored beside the BillPaymentEntry rows that carry BillEntryId; nothing here keeps the two
    /// in step.
    /// </summary>
    public decimal AmountPaid { get; set; }
    public DateTime BillDate { get; set; }
    /// <summary>
    /// Category and Vendor are plain names, not ids of BillCategory or BillVendor.
    /// </summary>
    public string Category { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string Description { get; set; } = string.Empty;
    public DateTime DueDate { get; set; }
    public string? InvoicePath { get; set; }
    public string Notes { get; set; } = string.Empty;
    public string? PaymentMethod { get; set; }
    public string PaymentTerms { get; set; } = string.Empty;
    public BillStatus Status { get; set; }
    public string StoreLocation { get; set; } = string.Empty;
    public DateTime UpdatedAt { get; set; }
    public string Vendor { get; set; } = string.Empty;
}

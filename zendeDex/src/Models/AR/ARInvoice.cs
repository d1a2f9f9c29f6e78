namespace zendeDex.Models.AR;

/// <summary>
/// Line items are kept as JSON text in LineItemsJson, each shaped as ARInvoiceLineItem; AmountPaid
/// is stored apart from TotalAmount.
/// </summary>
public class ARInvoice
{
    public Guid Id { get; set; }
    public decimal AmountPaid { get; set; }
    public string Category { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public DateTime DueDate { get; set; }
    public DateTime InvoiceDate { get; set; }
    public string LineItemsJson { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public ARInvoiceStatus Status { get; set; }
    public string StoreLocation { get; set; } = string.Empty;
    public decimal Subtotal { get; set; }
    public decimal TaxAmount { get; set; }
    public decimal TotalAmount { get; set; }
    public DateTime UpdatedAt { get; set; }
}

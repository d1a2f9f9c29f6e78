namespace zendeDex.Models.Bills;

public class BillVendor
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Stored as text, like BillEntry.Category and PaymentTerms.
    /// </summary>
    public string DefaultCategory { get; set; } = string.Empty;
    public string DefaultPaymentTerms { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

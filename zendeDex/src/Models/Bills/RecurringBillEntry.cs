namespace zendeDex.Models.Bills;

public class RecurringBillEntry
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public string Category { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string Description { get; set; } = string.Empty;
    public RecurringFrequency Frequency { get; set; }
    /// <summary>
    /// Active by default, unlike the other flags in these models, so a new recurring bill starts
    /// live.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public DateTime NextDueDate { get; set; }
    public string PaymentTerms { get; set; } = string.Empty;
    public string StoreLocation { get; set; } = string.Empty;
    public string Vendor { get; set; } = string.Empty;
}

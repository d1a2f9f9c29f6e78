using System.ComponentModel.DataAnnotations.Schema;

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
    public bool IsActive { get; set; }
    public DateTime NextDueDate { get; set; }
    public string PaymentTerms { get; set; } = string.Empty;
    public string StoreLocation { get; set; } = string.Empty;
    public string Vendor { get; set; } = string.Empty;

    [NotMapped]
    public DateTime StartDate { get; set; }
    [NotMapped]
    public DateTime? EndDate { get; set; }
    [NotMapped]
    public int DayOfMonth { get; set; }
    [NotMapped]
    public string Notes { get; set; } = string.Empty;
    [NotMapped]
    public DateTime UpdatedAt { get; set; }
}

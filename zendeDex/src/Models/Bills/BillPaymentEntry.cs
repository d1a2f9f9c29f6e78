namespace zendeDex.Models.Bills;

public class BillPaymentEntry
{
    public Guid Id { get; set; }
    public decimal AmountPaid { get; set; }
    /// <summary>
    /// Id of the BillEntry this payment applies to.
    /// </summary>
    public Guid BillEntryId { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime CreatedAt { get; set; }
    public string Notes { get; set; } = string.Empty;
    public DateTime PaymentDate { get; set; }
    public string PaymentMethod { get; set; } = string.Empty;
}

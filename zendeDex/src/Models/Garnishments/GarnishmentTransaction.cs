/*
 * Records one withholding against a garnishment in a payroll batch, with a remittance status and a
 * timestamp taken in UTC when the object is created.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Garnishments;

public sealed class GarnishmentTransaction
{
    public Guid TransactionId { get; set; } = Guid.NewGuid();
    public Guid GarnishmentId { get; set; }
    public Guid PayrollBatchId { get; set; }
    public decimal AmountWithheld { get; set; }
    public decimal DisposableEarnings { get; set; }
    public GarnishmentRemittanceStatus RemittanceStatus { get; set; }
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// GarnishmentOrderId and PayPeriodDate are write-through aliases of GarnishmentId and PayDate.
    /// Like every NotMapped member here they are left out of the mapped columns, so their values
    /// exist only on the in-memory object.
    /// </summary>
    [NotMapped]
    public Guid GarnishmentOrderId { get => GarnishmentId; set => GarnishmentId = value; }
    [NotMapped]
    public Guid CompanyId { get; set; }
    [NotMapped]
    public Guid EmployeeId { get; set; }
    [NotMapped]
    public DateTime PayDate { get; set; }
    [NotMapped]
    public DateTime PayPeriodDate { get => PayDate; set => PayDate = value; }
    [NotMapped]
    public DateTime? RemittedTimestamp { get; set; }
    [NotMapped]
    public decimal ShortfallAmount { get; set; }
    [NotMapped]
    public string? ShortfallReason { get; set; }
    [NotMapped]
    public string? CreatedBy { get; set; }
}

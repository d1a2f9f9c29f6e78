using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Garnishments;

/// <summary>
/// One withholding from one payroll batch, keeping the disposable earnings it was calculated
/// against.
/// </summary>
public sealed class GarnishmentTransaction
{
    public Guid TransactionId { get; set; } = Guid.NewGuid();
    public Guid GarnishmentId { get; set; }
    public Guid PayrollBatchId { get; set; }
    public decimal AmountWithheld { get; set; }
    public decimal DisposableEarnings { get; set; }
    public GarnishmentRemittanceStatus RemittanceStatus { get; set; }
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>When the remittance status was last set; not stored.</summary>
    [NotMapped]
    public DateTime? RemittedTimestamp { get; set; }
}

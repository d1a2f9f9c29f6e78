using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Payroll;

public class PayrollTaxDeferralBalance
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public Guid EmployeeId { get; set; }
    public DateTime LastAccruedAtUtc { get; set; }
    public DateTime? LastAppliedAtUtc { get; set; }
    public string LastReason { get; set; } = string.Empty;
    public decimal OutstandingAmount { get; set; }
    public string TaxType { get; set; } = string.Empty;

    [NotMapped]
    public decimal AccruedAmount { get; set; }
    [NotMapped]
    public decimal ConsumedAmount { get; set; }
    [NotMapped]
    public List<PayrollTaxDeferralAuditLine> AuditLines { get; set; } = new();
}

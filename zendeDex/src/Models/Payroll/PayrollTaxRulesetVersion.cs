using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models.Payroll;

public class PayrollTaxRulesetVersion
{
    public Guid Id { get; set; }
    public DateTime CapturedAtUtc { get; set; }
    public Guid CompanyId { get; set; }
    public string JurisdictionCode { get; set; } = string.Empty;
    public DateTime? SourceUpdatedAtUtc { get; set; }
    public int TaxYear { get; set; }
    public string VersionKey { get; set; } = string.Empty;

    [NotMapped]
    public DateTime PublishedOnUtc { get => CapturedAtUtc; set => CapturedAtUtc = value; }
    [NotMapped]
    public bool Active { get; set; } = true;
}

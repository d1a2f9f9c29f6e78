namespace zendeDex.Models.Provider;

public class ProviderTaxRuleVersionAudit
{
    public Guid Id { get; set; }
    public DateTime AppliedAtUtc { get; set; }
    public string ChangeSummary { get; set; } = string.Empty;
    public Guid CompanyId { get; set; }
    public string JurisdictionCode { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public int TaxYear { get; set; }
    public string VersionKey { get; set; } = string.Empty;
}

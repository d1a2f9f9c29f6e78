namespace zendeDex.Models.EFW2;

/// <summary>
/// W-3 totals over the W-2s that go into an EFW2 file.
/// </summary>
public sealed class W3SummaryModel
{
    public string EmployerName { get; set; } = string.Empty;
    public string EmployerEin { get; set; } = string.Empty;
    public string EmployerAddress { get; set; } = string.Empty;
    public int TaxYear { get; set; }
    public int NumberOfW2s { get; set; }
    public decimal TotalWages { get; set; }
    public decimal TotalFederalWithholding { get; set; }
    public decimal TotalSocialSecurityWages { get; set; }
    public decimal TotalSocialSecurityTax { get; set; }
    public decimal TotalMedicareWages { get; set; }
    public decimal TotalMedicareTax { get; set; }
}

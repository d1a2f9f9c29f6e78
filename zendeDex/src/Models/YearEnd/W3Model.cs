namespace zendeDex.Models.YearEnd;

/// <summary>
/// A company's Form W-3 transmittal totals for a tax year.
/// </summary>
public class W3Model
{
    public string EmployerName { get; set; } = string.Empty;
    public string EmployerEIN { get; set; } = string.Empty;
    public string EmployerAddress { get; set; } = string.Empty;
    /// <summary>
    /// Each total sums the matching W2Model field over the company's employees for the year.
    /// </summary>
    public decimal TotalWages { get; set; }
    public decimal TotalFederalWithholding { get; set; }
    public decimal TotalSocialSecurityWages { get; set; }
    public decimal TotalSocialSecurityTax { get; set; }
    public decimal TotalMedicareWages { get; set; }
    public decimal TotalMedicareTax { get; set; }
    public decimal TotalStateWages { get; set; }
    public decimal TotalStateTax { get; set; }
    /// <summary>
    /// Number of W-2s the totals cover.
    /// </summary>
    public int EmployeeCount { get; set; }
    public int Year { get; set; }
}

namespace zendeDex.Models.YearEnd;

/// <summary>
/// One employee's Form W-2 figures for a tax year, as YearEndSummaryService totals them.
/// </summary>
public class W2Model
{
    public string EmployeeName { get; set; } = string.Empty;
    /// <summary>
    /// Only a masked SSN is held, unlike the 1099 models, which also keep the raw TIN.
    /// </summary>
    public string SSNMasked { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public string EmployerName { get; set; } = string.Empty;
    public string EmployerEIN { get; set; } = string.Empty;
    public string EmployerAddress { get; set; } = string.Empty;
    public decimal Wages { get; set; }
    public decimal FederalWithholding { get; set; }
    /// <summary>
    /// Can differ from Wages, since Social Security wages are capped at the yearly wage base and
    /// Medicare wages are not.
    /// </summary>
    public decimal SocialSecurityWages { get; set; }
    public decimal SocialSecurityTax { get; set; }
    public decimal MedicareWages { get; set; }
    public decimal MedicareTax { get; set; }
    public decimal StateWages { get; set; }
    public decimal StateTax { get; set; }
    public decimal LocalWages { get; set; }
    public decimal LocalTax { get; set; }
    public bool RetirementPlan { get; set; }
    public bool StatutoryEmployee { get; set; }
    public bool ThirdPartySickPay { get; set; }
    public string OtherCodes { get; set; } = string.Empty;
    public int Year { get; set; }
}

namespace zendeDex.Models.YearEnd;

/// <summary>
/// The Form 1096 transmittal totals over a company's 1099-NEC and 1099-MISC forms for a year.
/// </summary>
public class Form1096Model
{
    public int Year { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string CompanyEIN { get; set; } = string.Empty;
    public string CompanyAddress { get; set; } = string.Empty;
    public int TotalForms { get; set; }
    public decimal TotalFederalWithholding { get; set; }
    public decimal TotalPayments { get; set; }
    public string ContactName { get; set; } = string.Empty;
    public string ContactPhone { get; set; } = string.Empty;
}

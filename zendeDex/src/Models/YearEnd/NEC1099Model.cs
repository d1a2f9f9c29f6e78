namespace zendeDex.Models.YearEnd;

/// <summary>
/// One vendor's Form 1099-NEC for a tax year. VendorTIN is masked for display; VendorTinRaw
/// holds the digits for filing.
/// </summary>
public class NEC1099Model
{
    public Guid VendorId { get; set; }
    public int Year { get; set; }
    public string VendorName { get; set; } = string.Empty;
    public string VendorTIN { get; set; } = string.Empty;
    public string VendorTinRaw { get; set; } = string.Empty;
    public string VendorAddress { get; set; } = string.Empty;
    public decimal NonEmployeeCompensation { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal StateWages { get; set; }
    public decimal StateTax { get; set; }
    public string StateIdNumber { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public string CompanyEIN { get; set; } = string.Empty;
    public string CompanyAddress { get; set; } = string.Empty;
}

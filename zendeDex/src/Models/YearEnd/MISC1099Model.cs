namespace zendeDex.Models.YearEnd;

/// <summary>
/// One vendor's Form 1099-MISC for a tax year (rent, royalties, other income).
/// </summary>
public class MISC1099Model
{
    public Guid VendorId { get; set; }
    public int Year { get; set; }
    public string VendorName { get; set; } = string.Empty;
    public string VendorTIN { get; set; } = string.Empty;
    /// <summary>
    /// Same pair as on NEC1099Model: VendorTIN is masked for display and this holds the digits for
    /// filing.
    /// </summary>
    public string VendorTinRaw { get; set; } = string.Empty;
    public string VendorAddress { get; set; } = string.Empty;
    /// <summary>
    /// Rent, Royalties and OtherIncome are the MISC amounts; nonemployee compensation goes on
    /// NEC1099Model instead.
    /// </summary>
    public decimal Rent { get; set; }
    public decimal Royalties { get; set; }
    public decimal OtherIncome { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal StateWages { get; set; }
    public decimal StateTax { get; set; }
    public string StateIdNumber { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public string CompanyEIN { get; set; } = string.Empty;
    public string CompanyAddress { get; set; } = string.Empty;
}

using static zendeDex.Services.EFW2.Efw2FieldFormatter;

namespace zendeDex.Models.EFW2;

/// <summary>
/// EFW2 total record (RT): the count and federal totals of the RW records before it.
/// </summary>
public sealed class RTRecord
{
    public int TaxYear { get; set; }
    public int NumberOfRWRecords { get; set; }
    public decimal TotalWages { get; set; }
    public decimal TotalFederalWithholding { get; set; }
    public decimal TotalSocialSecurityWages { get; set; }
    public decimal TotalSocialSecurityTax { get; set; }
    public decimal TotalMedicareWages { get; set; }
    public decimal TotalMedicareTax { get; set; }

    // Positions 1-2 id, 3-9 RW count, 10-24 wages, 25-39 federal income tax, 40-54 social
    // security wages, 55-69 social security tax, 70-84 Medicare wages, 85-99 Medicare tax,
    // 100-399 other totals (zero), 400-512 blank.
    public string ToFixedWidth() => Record(
        "RT",
        Number(NumberOfRWRecords, 7),
        Money(TotalWages, 15),
        Money(TotalFederalWithholding, 15),
        Money(TotalSocialSecurityWages, 15),
        Money(TotalSocialSecurityTax, 15),
        Money(TotalMedicareWages, 15),
        Money(TotalMedicareTax, 15),
        Number(0, 300));
}

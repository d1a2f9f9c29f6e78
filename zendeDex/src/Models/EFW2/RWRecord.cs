using static zendeDex.Services.EFW2.Efw2FieldFormatter;

namespace zendeDex.Models.EFW2;

/// <summary>
/// EFW2 employee wage record (RW): one W-2's SSN, name and federal amounts.
/// </summary>
public sealed class RWRecord
{
    public int TaxYear { get; set; }
    public string EmployeeSsn { get; set; } = string.Empty;
    public string EmployeeFirstName { get; set; } = string.Empty;
    public string EmployeeMiddleName { get; set; } = string.Empty;
    public string EmployeeLastName { get; set; } = string.Empty;
    public decimal Wages { get; set; }
    public decimal FederalWithholding { get; set; }
    public decimal SocialSecurityWages { get; set; }
    public decimal SocialSecurityTax { get; set; }
    public decimal MedicareWages { get; set; }
    public decimal MedicareTax { get; set; }
    public decimal Tips { get; set; }
    public bool IsCorrectedW2C { get; set; }

    // Positions 1-2 id, 3-11 SSN, 12-26 first name, 27-41 middle name, 42-61 last name,
    // 62-65 suffix, 66-187 address (blank), 188-198 wages, 199-209 federal income tax,
    // 210-220 social security wages, 221-231 social security tax, 232-242 Medicare wages,
    // 243-253 Medicare tax, 254-264 social security tips, 265-484 other amounts (zero),
    // 485-512 indicators and blank.
    public string ToFixedWidth() => Record(
        "RW",
        Alpha(DigitsOnly(EmployeeSsn), 9),
        Alpha(EmployeeFirstName, 15),
        Alpha(EmployeeMiddleName, 15),
        Alpha(EmployeeLastName, 20),
        Blank(4),
        Blank(122),
        Money(Wages, 11),
        Money(FederalWithholding, 11),
        Money(SocialSecurityWages, 11),
        Money(SocialSecurityTax, 11),
        Money(MedicareWages, 11),
        Money(MedicareTax, 11),
        Money(Tips, 11),
        Number(0, 220),
        Blank(1),
        "0",
        Blank(1),
        "0",
        "0");
}

using static zendeDex.Services.EFW2.Efw2FieldFormatter;

namespace zendeDex.Models.EFW2;

/// <summary>
/// EFW2 employer record (RE): tax year, EIN, name, address and employment code.
/// </summary>
public sealed class RERecord
{
    public int TaxYear { get; set; }
    public string EmployerEin { get; set; } = string.Empty;
    public string EmployerName { get; set; } = string.Empty;
    public string AddressLine { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string ZipCode { get; set; } = string.Empty;
    public string EmploymentCode { get; set; } = "R";

    // Positions 1-2 id, 3-6 tax year, 7 agent indicator, 8-16 EIN, 17-25 agent EIN,
    // 26 terminating business, 27-39 establishment / other EIN, 40-96 name, 97-118 location
    // address, 119-140 delivery address, 141-162 city, 163-164 state, 165-169 ZIP,
    // 170-173 ZIP extension, 174 kind of employer, 175-218 foreign address (blank),
    // 219 employment code, 220 tax jurisdiction, 221 third-party sick pay, 222-512 blank.
    public string ToFixedWidth() => Record(
        "RE",
        Number(TaxYear, 4),
        Blank(1),
        Alpha(DigitsOnly(EmployerEin), 9),
        Blank(9),
        "0",
        Blank(13),
        Alpha(EmployerName, 57),
        Blank(22),
        Alpha(AddressLine, 22),
        Alpha(City, 22),
        Alpha(State, 2),
        Alpha(ZipCode.Length > 5 ? ZipCode[^5..] : ZipCode, 5),
        Blank(4),
        "N",
        Blank(44),
        Alpha(EmploymentCode, 1),
        Blank(1),
        "0");
}

using static zendeDex.Services.EFW2.Efw2FieldFormatter;

namespace zendeDex.Models.EFW2;

/// <summary>
/// State wage record (RV): one employee's state and local amounts.
/// </summary>
public sealed class RVRecord
{
    public int TaxYear { get; set; }
    public string StateCode { get; set; } = string.Empty;
    public string EmployeeSsn { get; set; } = string.Empty;
    public string EmployeeName { get; set; } = string.Empty;
    public decimal StateWages { get; set; }
    public decimal StateIncomeTax { get; set; }
    public decimal LocalWages { get; set; }
    public decimal LocalIncomeTax { get; set; }

    // Positions 1-2 id, 3-6 tax year, 7-8 state, 9-17 SSN, 18-74 employee name,
    // 75-85 state wages, 86-96 state income tax, 97-107 local wages, 108-118 local income
    // tax, 119-512 blank.
    public string ToFixedWidth() => Record(
        "RV",
        Number(TaxYear, 4),
        Alpha(StateCode, 2),
        Alpha(DigitsOnly(EmployeeSsn), 9),
        Alpha(EmployeeName, 57),
        Money(StateWages, 11),
        Money(StateIncomeTax, 11),
        Money(LocalWages, 11),
        Money(LocalIncomeTax, 11));
}

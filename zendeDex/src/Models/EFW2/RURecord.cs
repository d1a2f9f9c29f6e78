using static zendeDex.Services.EFW2.Efw2FieldFormatter;

namespace zendeDex.Models.EFW2;

/// <summary>
/// State employer record (RU): the state, the employer's state withholding account and the
/// state totals of the RV records that follow.
/// </summary>
public sealed class RURecord
{
    public int TaxYear { get; set; }
    public string StateCode { get; set; } = string.Empty;
    public string StateEmployerId { get; set; } = string.Empty;
    public int EmployeeCount { get; set; }
    public decimal TotalStateWages { get; set; }
    public decimal TotalStateIncomeTax { get; set; }

    // Positions 1-2 id, 3-6 tax year, 7-8 state, 9-28 state employer id, 29-35 employee
    // count, 36-50 state wages, 51-65 state income tax, 66-512 blank.
    public string ToFixedWidth() => Record(
        "RU",
        Number(TaxYear, 4),
        Alpha(StateCode, 2),
        Alpha(StateEmployerId, 20),
        Number(EmployeeCount, 7),
        Money(TotalStateWages, 15),
        Money(TotalStateIncomeTax, 15));
}

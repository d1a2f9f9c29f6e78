using static zendeDex.Services.EFW2.Efw2FieldFormatter;

namespace zendeDex.Models.EFW2;

/// <summary>
/// State total record (RS): the count and state and local totals of the RV records before it.
/// </summary>
public sealed class RSRecord
{
    public int TaxYear { get; set; }
    public string StateCode { get; set; } = string.Empty;
    public int NumberOfRVRecords { get; set; }
    public decimal TotalStateWages { get; set; }
    public decimal TotalStateIncomeTax { get; set; }
    public decimal TotalLocalWages { get; set; }
    public decimal TotalLocalIncomeTax { get; set; }

    // Positions 1-2 id, 3-6 tax year, 7-8 state, 9-15 RV count, 16-30 state wages,
    // 31-45 state income tax, 46-60 local wages, 61-75 local income tax, 76-512 blank.
    public string ToFixedWidth() => Record(
        "RS",
        Number(TaxYear, 4),
        Alpha(StateCode, 2),
        Number(NumberOfRVRecords, 7),
        Money(TotalStateWages, 15),
        Money(TotalStateIncomeTax, 15),
        Money(TotalLocalWages, 15),
        Money(TotalLocalIncomeTax, 15));
}

using static zendeDex.Services.EFW2.Efw2FieldFormatter;

namespace zendeDex.Models.EFW2;

/// <summary>
/// EFW2 final record (RF): the counts of the whole file.
/// </summary>
public sealed class RFRecord
{
    public int TaxYear { get; set; }
    public int TotalRecordCount { get; set; }
    public int TotalRwRecordCount { get; set; }
    public int TotalRvRecordCount { get; set; }

    // Positions 1-2 id, 3-7 blank, 8-16 RW count, 17-25 RV count, 26-34 count of all
    // records, 35-512 blank.
    public string ToFixedWidth() => Record(
        "RF",
        Blank(5),
        Number(TotalRwRecordCount, 9),
        Number(TotalRvRecordCount, 9),
        Number(TotalRecordCount, 9));
}

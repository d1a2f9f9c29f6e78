using static zendeDex.Services.EFW2.Efw2FieldFormatter;

namespace zendeDex.Models.EFW2;

/// <summary>
/// EFW2 submitter record (RA): the submitter's EIN, name and contact.
/// </summary>
public sealed class RARecord
{
    public int TaxYear { get; set; }
    public string SubmitterEin { get; set; } = string.Empty;
    public string SubmitterName { get; set; } = string.Empty;
    public string ContactName { get; set; } = string.Empty;
    public string ContactPhone { get; set; } = string.Empty;
    public string ContactEmail { get; set; } = string.Empty;
    public bool TestMode { get; set; }

    // Positions 1-2 id, 3-11 EIN, 12-37 user id / vendor / resubmission fields (blank),
    // 38-94 company name, 95-216 company address (blank here), 217-273 submitter name,
    // 274-395 submitter address (blank), 396-422 contact name, 423-437 phone, 438-445 blank,
    // 446-485 e-mail, 486-499 blank, 500 preparer code, 501-512 blank.
    public string ToFixedWidth() => Record(
        "RA",
        Alpha(DigitsOnly(SubmitterEin), 9),
        Blank(17),
        "0",
        Blank(6),
        "98",
        Alpha(SubmitterName, 57),
        Blank(122),
        Alpha(SubmitterName, 57),
        Blank(122),
        Alpha(ContactName, 27),
        Alpha(DigitsOnly(ContactPhone), 15),
        Blank(8),
        (ContactEmail ?? string.Empty).Trim().PadRight(40)[..40],
        Blank(14),
        "L");
}

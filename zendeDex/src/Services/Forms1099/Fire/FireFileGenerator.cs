/*
 * Builds a fixed-width 1099 filing text file of 750-character records for one company and year.
 * GenerateAsync loads aggregate form data through the mapper and validates the payer EIN and
 * NEC/MISC recipient TINs. It then emits T and A records from the 1096 summary, one B record per
 * form, a C record with the B count and an F record with the total count. Each record passes
 * through Fire750, which lays 1-based fields into a space-filled buffer. Validation or length
 * errors return without writing a file; otherwise the lines go to a timestamped file.
 */
using System.Globalization;
using zendeDex.Models.Forms1099;
using static zendeDex.Services.TinDisplayHelper;

namespace zendeDex.Services.Forms1099.Fire;

public sealed partial class FireFileGenerator
{
    private readonly Forms1099DataMapper _mapper;

    public FireFileGenerator(Forms1099DataMapper mapper)
    {
        _mapper = mapper;
    }

    public async Task<FireGenerationResult> GenerateAsync(Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        // Validation runs before any record is built, so a bad EIN or TIN returns early with
        // RecordCount 0 and no file.
        var data = await _mapper.BuildAsync(companyId, year, cancellationToken);
        var errors = Validate(data);
        if (errors.Count > 0)
        {
            return new FireGenerationResult { ValidationErrors = errors, FilePath = string.Empty, RecordCount = 0 };
        }

        // Record order is fixed: T, A, then B records grouped as NEC, MISC, INT, DIV, then C and
        // F. The counts below depend on this order.
        var lines = new List<string>();
        lines.Add(BuildTRecord(data.Form1096));
        lines.Add(BuildARecord(data.Form1096));

        foreach (var row in data.NecForms)
        {
            lines.Add(BuildBRecordNec(row));
        }

        foreach (var row in data.MiscForms)
        {
            lines.Add(BuildBRecordMisc(row));
        }

        foreach (var row in data.IntForms)
        {
            lines.Add(BuildBRecordInt(row));
        }

        foreach (var row in data.DivForms)
        {
            lines.Add(BuildBRecordDiv(row));
        }

        // At this point lines holds T, A and every B record, so counting lines that begin with 'B'
        // gives the form count. For three forms, the C record carries 00000003.
        lines.Add(BuildCRecord(lines.Count(l => l[0] == 'B')));
        // Adds one so the total includes the F record itself. With three forms, lines holds T, A,
        // three B and C (6), so the F record carries 00000007.
        lines.Add(BuildFRecord(lines.Count + 1));

        foreach (var line in lines)
        {
            if (line.Length != 750)
            {
                errors.Add("FIRE record length validation failed.");
            }
        }

        if (errors.Count > 0)
        {
            return new FireGenerationResult { ValidationErrors = errors, FilePath = string.Empty, RecordCount = lines.Count };
        }

        var directory = YearEndOutputPaths.GetDefaultYearEndDirectory(data.Form1096.PayerName, year);
        Directory.CreateDirectory(directory);

        var filePath = Path.Combine(directory, $"FIRE1099_{year}_{DateTime.UtcNow:yyyyMMddHHmmss}.txt");
        await File.WriteAllLinesAsync(filePath, lines, cancellationToken);

        return new FireGenerationResult
        {
            FilePath = filePath,
            ValidationErrors = [],
            RecordCount = lines.Count
        };
    }

    /// <summary>
    /// Collects every problem instead of stopping at the first one. The payer EIN is checked by its
    /// raw length, while recipient TINs are checked after DigitsOnly.
    /// </summary>
    private static List<string> Validate(Forms1099AggregateData data)
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(data.Form1096.PayerEin) || data.Form1096.PayerEin.Length != 9)
        {
            errors.Add("Payer EIN must be 9 digits.");
        }

        foreach (var row in data.NecForms)
        {
            if (DigitsOnly(row.RecipientTin).Length != 9)
            {
                errors.Add($"Invalid NEC recipient TIN for {row.RecipientName}.");
            }
        }

        foreach (var row in data.MiscForms)
        {
            if (DigitsOnly(row.RecipientTin).Length != 9)
            {
                errors.Add($"Invalid MISC recipient TIN for {row.RecipientName}.");
            }
        }

        return errors;
    }

    /// <summary>
    /// T and A records share the year, payer EIN, name and address layout. The T record also writes
    /// a fixed ITH1099 code at position 200.
    /// </summary>
    private static string BuildTRecord(Form1096 summary)
    {
        return Fire750('T', new[]
        {
            (2, 4, summary.TaxYear.ToString(CultureInfo.InvariantCulture)),
            (6, 9, summary.PayerEin),
            (15, 40, summary.PayerName),
            (55, 40, summary.PayerAddress),
            (200, 8, "ITH1099")
        });
    }

    private static string BuildARecord(Form1096 summary)
    {
        return Fire750('A', new[]
        {
            (2, 4, summary.TaxYear.ToString(CultureInfo.InvariantCulture)),
            (6, 9, summary.PayerEin),
            (15, 40, summary.PayerName),
            (55, 40, summary.PayerAddress)
        });
    }

    /// <summary>
    /// All four B builders write the year, form code, TIN, name, address and withholding at 520.
    /// They differ only in the form code and which amount positions they fill.
    /// </summary>
    private static string BuildBRecordNec(Form1099Nec row)
    {
        return Fire750('B', new[]
        {
            (2, 4, row.TaxYear.ToString(CultureInfo.InvariantCulture)),
            (6, 2, "NE"),
            (12, 9, DigitsOnly(row.RecipientTin)),
            (54, 40, row.RecipientName),
            (94, 40, row.RecipientAddress),
            (500, 12, FormatCents(row.NonEmployeeCompensation)),
            (520, 12, FormatCents(row.FederalWithholding))
        });
    }

    private static string BuildBRecordMisc(Form1099Misc row)
    {
        return Fire750('B', new[]
        {
            (2, 4, row.TaxYear.ToString(CultureInfo.InvariantCulture)),
            (6, 4, "MISC"),
            (12, 9, DigitsOnly(row.RecipientTin)),
            (54, 40, row.RecipientName),
            (94, 40, row.RecipientAddress),
            (400, 12, FormatCents(row.Rent)),
            (420, 12, FormatCents(row.Royalties)),
            (440, 12, FormatCents(row.OtherIncome)),
            (520, 12, FormatCents(row.FederalWithholding))
        });
    }

    private static string BuildBRecordInt(Form1099Int row)
    {
        return Fire750('B', new[]
        {
            (2, 4, row.TaxYear.ToString(CultureInfo.InvariantCulture)),
            (6, 3, "INT"),
            (12, 9, DigitsOnly(row.RecipientTin)),
            (54, 40, row.RecipientName),
            (94, 40, row.RecipientAddress),
            (360, 12, FormatCents(row.InterestIncome)),
            (520, 12, FormatCents(row.FederalWithholding))
        });
    }

    private static string BuildBRecordDiv(Form1099Div row)
    {
        return Fire750('B', new[]
        {
            (2, 4, row.TaxYear.ToString(CultureInfo.InvariantCulture)),
            (6, 3, "DIV"),
            (12, 9, DigitsOnly(row.RecipientTin)),
            (54, 40, row.RecipientName),
            (94, 40, row.RecipientAddress),
            (300, 12, FormatCents(row.OrdinaryDividends)),
            (320, 12, FormatCents(row.QualifiedDividends)),
            (520, 12, FormatCents(row.FederalWithholding))
        });
    }

    private static string BuildCRecord(int bCount)
    {
        return Fire750('C', [
            (8, 8, bCount.ToString(CultureInfo.InvariantCulture).PadLeft(8, '0'))
        ]);
    }

    private static string BuildFRecord(int totalCount)
    {
        return Fire750('F', [
            (8, 8, totalCount.ToString(CultureInfo.InvariantCulture).PadLeft(8, '0'))
        ]);
    }

    /// <summary>
    /// Rounds to whole cents away from zero and zero-pads to 12 characters. For example, 1234.565
    /// becomes 123456.5, rounds to 123457 and is written 000000123457. Values longer than 12 digits
    /// keep only their last 12.
    /// </summary>
    private static string FormatCents(decimal amount)
    {
        var cents = (long)Math.Round(amount * 100m, MidpointRounding.AwayFromZero);
        var value = cents.ToString(CultureInfo.InvariantCulture);
        return value.Length > 12 ? value[^12..] : value.PadLeft(12, '0');
    }

    /// <summary>
    /// Starts from 750 spaces with the record type at position 1. Each field is then copied at its
    /// 1-based Start, cut or space-padded to Length; for example, (6, 9, ein) fills indices 5
    /// through 13.
    /// </summary>
    private static string Fire750(char type, IReadOnlyList<(int Start, int Length, string Value)> fields)
    {
        var chars = new char[750];
        Array.Fill(chars, ' ');
        chars[0] = type;

        foreach (var (start, length, value) in fields)
        {
            // Null becomes empty, and CR/LF become spaces, so a value cannot split a record across
            // lines in the written file.
            var safe = (value ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ');
            if (safe.Length > length)
            {
                safe = safe[..length];
            }

            safe = safe.PadRight(length, ' ');
            // The bound on start - 1 + i stops a field running past position 750 from writing
            // outside the buffer. A later field that overlaps an earlier one overwrites it.
            for (var i = 0; i < length && (start - 1 + i) < chars.Length; i++)
            {
                chars[start - 1 + i] = safe[i];
            }
        }

        return new string(chars);
    }
}

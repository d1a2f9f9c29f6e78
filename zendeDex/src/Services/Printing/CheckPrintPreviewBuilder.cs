/*
 * Turns a saved check layout and up to three paychecks into a positioned preview page, then
 * flattens that page into a render spec for printing. BuildPage gets the field definitions and
 * page size from the catalog and fills each field with text from BuildFieldValues. It places each
 * field through the layout helper using the snapshot's offsets, and applies the font and signature
 * scaling. ToRenderSpec reads only the finished page, so changes made to its fields between the
 * two calls carry into the spec. It drops hidden fields and splits the rest into position, text
 * and image maps whose field-name keys ignore case.
 */
using System.Globalization;
using zendeDex.Models;
using zendeDex.Models.Printing;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace zendeDex.Services.Printing;

public static partial class CheckPrintPreviewBuilder
{
    /// <summary>
    /// Produces one preview field per catalog definition, in catalog order. A definition with no
    /// matching generated value gets empty text unless the snapshot supplies a non-blank override
    /// for it.
    /// </summary>
    public static CheckPrintPreviewPage BuildPage(
        string layoutStorageTemplateName,
        CheckLayoutSnapshot snapshot,
        Company company,
        IReadOnlyList<Paycheck> checks,
        Func<Guid, string> resolveEmployeeName,
        byte[] signaturePngBytes,
        int signatureScalePercent,
        int faceFontScalePercent,
        bool includePayPeriodOnCheck,
        string customBottomText,
        string pageLabel,
        string? paperSize = null)
    {
        var (pageWidth, pageHeight) = CheckPrintFieldCatalog.GetPageDimensions(paperSize);
        var definitions = CheckPrintFieldCatalog.GetDefinitions(layoutStorageTemplateName);
        var values = BuildFieldValues(checks, company, resolveEmployeeName, includePayPeriodOnCheck, customBottomText);
        // Zero or negative means the default of 100%, and the result is then clamped to 75–150. So
        // 0 gives 1.0, 200 gives 1.5 and 50 gives 0.75.
        var scaleFactor = Math.Clamp(faceFontScalePercent <= 0 ? 100 : faceFontScalePercent, 75, 150) / 100d;
        // Uses the same rule with a 50–200 range for the signature, so 300 becomes 2.0 and -5
        // becomes 1.0.
        var sigScale = Math.Clamp(signatureScalePercent <= 0 ? 100 : signatureScalePercent, 50, 200) / 100d;
        ImageSource? signatureSource = null;
        if (signaturePngBytes is { Length: > 0 })
        {
            // The factory opens a new MemoryStream over the same bytes each time the source is
            // read, so the image can load more than once. This one source is shared by every image
            // field on the page.
            signatureSource = ImageSource.FromStream(() => new MemoryStream(signaturePngBytes));
        }

        var previewFields = new List<CheckPrintPreviewField>();
        foreach (var definition in definitions)
        {
            // Values carry slot prefixes, so a second-slot definition only finds text when at
            // least two checks were passed in.
            if (!values.TryGetValue(definition.Name, out var displayText))
            {
                displayText = string.Empty;
            }

            CheckPrintLayoutHelper.TryResolveFieldPosition(
                definition.Name,
                snapshot,
                definition,
                out var layoutPoint);

            // Every field uses the same snapshot offsets, so changing one offset shifts the whole
            // page layout together.
            var (pageX, pageY) = CheckPrintLayoutHelper.ToPagePoint(
                definition,
                layoutPoint,
                snapshot.HorizontalOffset,
                snapshot.VerticalOffset);

            // An override wins only when it is non-blank. An empty or whitespace override leaves
            // the generated value in place.
            if (CheckPrintLayoutHelper.TryResolveFieldTextOverride(definition.Name, snapshot, out var textOverride)
                && !string.IsNullOrWhiteSpace(textOverride))
            {
                displayText = textOverride;
            }

            // Only image fields are resized by the signature scale. Text fields keep the catalog
            // width and height and scale only their font, with a floor of 8. For example, a
            // 10-point definition at 0.75 gives 7.5, which is raised to 8.
            previewFields.Add(new CheckPrintPreviewField
            {
                FieldName = definition.Name,
                DisplayText = displayText,
                IsImage = definition.IsImage,
                ImageSource = definition.IsImage ? signatureSource : null,
                X = pageX,
                Y = pageY,
                Width = definition.IsImage ? definition.Width * sigScale : definition.Width,
                Height = definition.IsImage ? definition.Height * sigScale : definition.Height,
                FontSize = Math.Max(8, definition.FontSize * scaleFactor),
                IsBold = definition.IsBold,
                IsHidden = CheckPrintLayoutHelper.IsFieldHidden(definition.Name, snapshot),
                CanEditText = CheckPrintLayoutHelper.CanEditFieldText(definition.Name),
                SlotIndex = definition.SlotIndex
            });
        }

        // A null label becomes empty. The check bands come from the same template and paper size
        // as the page dimensions.
        return new CheckPrintPreviewPage
        {
            PageWidth = pageWidth,
            PageHeight = pageHeight,
            PageLabel = pageLabel ?? string.Empty,
            Fields = previewFields,
            CheckBands = CheckPrintFieldCatalog.GetCheckBands(layoutStorageTemplateName, paperSize)
        };
    }

    /// <summary>
    /// Hidden fields leave no trace in the spec. Every visible field gets a position. An image
    /// field gets bytes only when signaturePngBytes is non-empty, and a text field gets a value
    /// only when its text is non-blank, so a renderer can meet a position with nothing to draw.
    /// Because the maps ignore case, names that differ only by case collapse to the last one
    /// written.
    /// </summary>
    public static CheckPrintRenderSpec ToRenderSpec(CheckPrintPreviewPage page, byte[]? signaturePngBytes)
    {
        var positions = new Dictionary<string, CheckPrintFieldPosition>(StringComparer.OrdinalIgnoreCase);
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var images = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        foreach (var field in page.Fields.Where(f => !f.IsHidden))
        {
            positions[field.FieldName] = new CheckPrintFieldPosition
            {
                X = field.X,
                Y = field.Y,
                Width = field.Width,
                Height = field.Height,
                FontSize = field.FontSize,
                IsBold = field.IsBold,
                IsImage = field.IsImage
            };

            if (field.IsImage)
            {
                if (signaturePngBytes is { Length: > 0 })
                {
                    images[field.FieldName] = signaturePngBytes;
                }
            }
            else if (!string.IsNullOrWhiteSpace(field.DisplayText))
            {
                values[field.FieldName] = field.DisplayText;
            }
        }

        return new CheckPrintRenderSpec
        {
            Width = page.PageWidth,
            Height = page.PageHeight,
            PageLabel = page.PageLabel,
            Positions = positions,
            Values = values,
            Images = images,
            CheckBands = page.CheckBands
        };
    }

    /// <summary>
    /// Company name and address are written unprefixed first, so they exist even when no checks are
    /// passed; the first check then rewrites them with the same values. Checks after the third are
    /// ignored. With three checks, the first writes keys such as Payee, the second Slot2_Payee and
    /// the third Slot3_Payee.
    /// </summary>
    private static Dictionary<string, string> BuildFieldValues(
        IReadOnlyList<Paycheck> checks,
        Company company,
        Func<Guid, string> resolveEmployeeName,
        bool includePayPeriodOnCheck,
        string customBottomText)
    {
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CompanyName"] = company.Name,
            ["CompanyAddress"] = FormatCompanyAddress(company)
        };

        for (var i = 0; i < Math.Min(3, checks.Count); i++)
        {
            var prefix = i switch
            {
                1 => "Slot2_",
                2 => "Slot3_",
                _ => string.Empty
            };

            foreach (var pair in CreatePreviewValues(checks[i], company, resolveEmployeeName, includePayPeriodOnCheck, customBottomText))
            {
                dict[prefix + pair.Key] = pair.Value;
            }
        }

        return dict;
    }

    private static Dictionary<string, string> CreatePreviewValues(
        Paycheck paycheck,
        Company company,
        Func<Guid, string> resolveEmployeeName,
        bool includePayPeriodOnCheck,
        string customBottomText)
    {
        var netPay = paycheck.NetPay;
        // CheckDate and AmountNumeric follow the current culture, while CheckNumber uses invariant
        // digits, and a null check number prints as 0. AmountWords sends whole dollars to
        // NumberToWords and truncates the fraction to two-digit cents: 1234.56 gives One Thousand
        // Two Hundred Thirty-Four and 56/100, and 10.567 shows 56/100. A blank memo becomes
        // Payroll. The MICR check number is zero-padded to six digits, so 42 becomes C000042, and
        // the routing and account values pass through MaskDigits.
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CompanyName"] = company.Name,
            ["CompanyAddress"] = FormatCompanyAddress(company),
            ["Payee"] = resolveEmployeeName(paycheck.EmployeeId),
            ["CheckDate"] = paycheck.PayDate.ToString("d", CultureInfo.CurrentCulture),
            ["CheckNumber"] = (paycheck.CheckNumber ?? 0).ToString(CultureInfo.InvariantCulture),
            ["AmountNumeric"] = netPay.ToString("C", CultureInfo.CurrentCulture),
            ["AmountWords"] = $"{NumberToWords((long)Math.Floor(netPay))} and {(int)((netPay % 1) * 100):00}/100",
            ["Memo"] = string.IsNullOrWhiteSpace(paycheck.Notes) ? "Payroll" : paycheck.Notes,
            ["BottomNote"] = BuildBottomNote(paycheck, includePayPeriodOnCheck, customBottomText),
            ["MicrLine"] = $"C{(paycheck.CheckNumber ?? 0):000000} A{MaskDigits(company.RoutingNumberEncrypted)} {MaskDigits(company.AccountNumberEncrypted)}"
        };
    }

    /// <summary>
    /// Joins the pay period and the trimmed custom text with " | ", giving "Period: start - end |
    /// text" when both are present and an empty string when neither is. The dates use the current
    /// culture's short date pattern.
    /// </summary>
    private static string BuildBottomNote(
        Paycheck paycheck,
        bool includePayPeriodOnCheck,
        string customBottomText)
    {
        var parts = new List<string>();
        if (includePayPeriodOnCheck)
        {
            parts.Add($"Period: {paycheck.PeriodStart:d} - {paycheck.PeriodEnd:d}");
        }

        if (!string.IsNullOrWhiteSpace(customBottomText))
        {
            parts.Add(customBottomText.Trim());
        }

        return string.Join(" | ", parts);
    }

    /// <summary>
    /// A state without an address yields empty, an address without a state is returned alone, and
    /// otherwise the result is "Address, State".
    /// </summary>
    private static string FormatCompanyAddress(Company company)
    {
        if (string.IsNullOrWhiteSpace(company.Address))
        {
            return string.Empty;
        }

        if (string.IsNullOrWhiteSpace(company.State))
        {
            return company.Address;
        }

        return company.Address + ", " + company.State;
    }

    /// <summary>
    /// Splits off millions, thousands and hundreds, recursing on each quotient, then names the
    /// remaining 1–99 from the tables. Tracing 1234: the 1 gives One Thousand, the remainder 234
    /// gives Two Hundred, and 34 gives Thirty-Four, for One Thousand Two Hundred Thirty-Four.
    /// </summary>
    private static string NumberToWords(long number)
    {
        // Zero is named only at the top level, because recursive calls always pass a positive
        // quotient.
        if (number == 0)
        {
            return "Zero";
        }

        if (number < 0)
        {
            return "Minus " + NumberToWords(Math.Abs(number));
        }

        var words = string.Empty;

        // Each group appends a trailing space, which the final Trim removes; 1000000 builds "One
        // Million " and returns "One Million".
        if (number / 1000000 > 0)
        {
            words += NumberToWords(number / 1000000) + " Million ";
            number %= 1000000;
        }

        if (number / 1000 > 0)
        {
            words += NumberToWords(number / 1000) + " Thousand ";
            number %= 1000;
        }

        if (number / 100 > 0)
        {
            words += NumberToWords(number / 100) + " Hundred ";
            number %= 100;
        }

        if (number > 0)
        {
            var units = new[] { "Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
            var tens = new[] { "Zero", "Ten", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };

            // Below 20 the units table holds the whole word. From 20 up, the tens word is followed
            // by a hyphen and the unit only when the unit is non-zero, so 40 gives Forty and 47
            // gives Forty-Seven.
            if (number < 20)
            {
                words += units[number];
            }
            else
            {
                words += tens[number / 10];
                if (number % 10 > 0)
                {
                    words += "-" + units[number % 10];
                }
            }
        }

        return words.Trim();
    }
}

/// <summary>
/// Absolute placement of one field in a render spec. A position created without size or font falls
/// back to 180 by 18 at 11 points.
/// </summary>
public sealed class CheckPrintFieldPosition
{
    public double X { get; init; }

    public double Y { get; init; }

    public double Width { get; init; } = 180;

    public double Height { get; init; } = 18;

    public double FontSize { get; init; } = 11;

    public bool IsBold { get; init; }

    public bool IsImage { get; init; }
}

/// <summary>
/// Flattened page handed to printing. Any property that is not set falls back to the catalog's
/// standard page size or to an empty map or list.
/// </summary>
public sealed class CheckPrintRenderSpec
{
    public double Width { get; init; } = CheckPrintFieldCatalog.PageWidth;

    public double Height { get; init; } = CheckPrintFieldCatalog.PageHeight;

    public string PageLabel { get; init; } = string.Empty;

    public IReadOnlyDictionary<string, CheckPrintFieldPosition> Positions { get; init; } = new Dictionary<string, CheckPrintFieldPosition>();

    public IReadOnlyDictionary<string, string> Values { get; init; } = new Dictionary<string, string>();

    public IReadOnlyDictionary<string, byte[]> Images { get; init; } = new Dictionary<string, byte[]>();

    public IReadOnlyList<Rect> CheckBands { get; init; } = Array.Empty<Rect>();
}

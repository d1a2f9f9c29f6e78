/*
 * Draws IRS Form 941 field values into the page content and then removes the form's interactivity.
 * TryBake builds a list of draws, each holding a page, a rectangle in PDF space, the text, a
 * layout hint and a field path. Text entries come from the fixed TextBakeSpecs table, and an "X"
 * is added for each checked ReportForQuarter box. Each field's page and rectangle come from its
 * first widget. The list is painted page by page, then reused to delete the matching widget
 * annotations, clear those fields' values and appearance entries, and remove /AcroForm from the
 * catalog. These steps run in that order inside one try block, so an exception partway leaves
 * whatever earlier steps already changed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.Annotations;

namespace zendeDex.Services;

/// <summary>
/// Draws IRS Form 941 field values onto page content using the same backing values as AcroForms.
/// A checked <c>ReportForQuarter</c> box is drawn as an X. The baked widgets, their values and the
/// <c>/AcroForm</c> entry are removed afterwards.
/// </summary>
internal static partial class IrsForm941AcroFormStaticBake
{
    /// <summary>
    /// Accepts /Annots either as a direct array or as an indirect reference to an array. A missing
    /// or null entry, or a reference to anything else, returns false with annots null. Both the
    /// widget-by-rect search and the page-by-reference search depend on this.
    /// </summary>
    internal static bool TryGetPageAnnotsArray(PdfPage page, [NotNullWhen(true)] out PdfArray? annots)
    {
        annots = null;
        if (!page.Elements.TryGetValue("/Annots", out var annItem) || annItem is null)
        {
            return false;
        }

        if (annItem is PdfArray direct)
        {
            annots = direct;
            return true;
        }

        // An indirect /Annots is resolved through the reference's Value. Only a resolved PdfArray
        // counts.
        if (annItem is PdfReference refAnnots && refAnnots.Value is PdfArray via)
        {
            annots = via;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Prefix of every fully qualified field name used here. Fields are looked up by exact path
    /// through PdfAcroForm.Fields, so a path that does not match the form's naming finds nothing
    /// and is skipped.
    /// </summary>
    private const string Root = "topmostSubform[0]";

    /// <summary>
    /// One opaque black brush is shared by every DrawString call.
    /// </summary>
    private static readonly XBrush TextBrush = new XSolidBrush(
        XColor.FromArgb(255, 0, 0, 0));

    /// <summary>
    /// Share of a rectangle given to the dollars part when one box is split into dollars and cents.
    /// In the default layout a 100pt box splits at 62pt, leaving 38pt for cents. It also caps the
    /// width of the tax-column area.
    /// </summary>
    private const double MoneyDollarsFractionOfWidth = 0.62;

    /// <summary>
    /// Wage-column layout draws into the left 48% of the field. Its clamp bounds of 30% and 58%
    /// contain 48%, so any positive width yields exactly 48%.
    /// </summary>
    private const double WageColumnMoneyUsesLeftFractionOfFieldRect = 0.48;

    /// <summary>
    /// Wide tax-column boxes draw into their right half. The clamp bounds of 28% and 62% contain
    /// 50%, so the result is exactly half.
    /// </summary>
    private const double TaxColumnMoneyUsesRightFractionOfFieldRect = 0.50;

    /// <summary>Tax-column boxes at most this wide use the whole field rectangle instead of its right portion.</summary>
    private const double TaxColumnTreatAsNarrowSingleBoxIfWidthLessThanPt = 118;

    /// <summary>
    /// Inside the tax-column area, dollars take the left half and cents take the right half.
    /// </summary>
    private const double TaxColumnDollarsCentsSplitFraction = 0.5;


    /// <summary>
    /// One text field to bake: its full field path, the source of its display text and its money drawing rule.
    /// </summary>
    private readonly record struct TextBakeSpec(
        string Path,
        Func<IReadOnlyDictionary<string, string>, string?> GetDisplayText,
        Form941MoneyDrawHint MoneyHint = Form941MoneyDrawHint.Default);

    /// <summary>How a value is laid out inside its field rectangle.</summary>
    private enum Form941MoneyDrawHint
    {
        /// <summary>
        /// Splits the text into dollars and cents when TrySplitDollarsAndCents accepts it.
        /// Otherwise the whole text is drawn top-left. The non-money specs and the quarter "X" use
        /// this hint.
        /// </summary>
        Default,

        /// <summary>
        /// Draws inside the left part of the field only. See
        /// WageColumnMoneyUsesLeftFractionOfFieldRect.
        /// </summary>
        WageColumnLeft,

        /// <summary>
        /// Draws inside the right part of wide fields, or the whole field when it is narrow. See
        /// TaxColumnTreatAsNarrowSingleBoxIfWidthLessThanPt.
        /// </summary>
        TaxColumnRight,

        /// <summary>Paint <b>dollars only</b> — the left half of a split dollars/cents field pair.</summary>
        SplitFieldDollars,

        /// <summary>Paint <b>cents only</b> — pairs with <see cref="SplitFieldDollars"/>.</summary>
        SplitFieldCents,
    }

    /// <summary>
    /// The EIN fills an f1_1/f1_2 pair on each of three pages, with EinTwo and EinSeven each
    /// re-splitting the same "EIN" value. Each money key feeds a dollars field and a cents field,
    /// both derived from the same normalized amount. Table order has no effect on paint order,
    /// because draws are re-sorted per page.
    /// </summary>
    private static readonly TextBakeSpec[] TextBakeSpecs =
    [
        new(
            $"{Root}.Page1[0].Header[0].EntityArea[0].f1_1[0]",
            d => EinTwo(d)),
        new(
            $"{Root}.Page1[0].Header[0].EntityArea[0].f1_2[0]",
            d => EinSeven(d)),
        new(
            $"{Root}.Page2[0].EIN_Number[0].f1_1[0]",
            d => EinTwo(d)),
        new(
            $"{Root}.Page2[0].EIN_Number[0].f1_2[0]",
            d => EinSeven(d)),
        new(
            $"{Root}.Page3[0].EIN_Number[0].f1_1[0]",
            d => EinTwo(d)),
        new(
            $"{Root}.Page3[0].EIN_Number[0].f1_2[0]",
            d => EinSeven(d)),
        new(
            $"{Root}.Page1[0].Header[0].EntityArea[0].f1_3[0]",
            d => Sanitized(d, "EmployerName")),
        new(
            $"{Root}.Page2[0].Name_ReadOrder[0].f1_3[0]",
            d => Sanitized(d, "EmployerName")),
        new(
            $"{Root}.Page1[0].Header[0].EntityArea[0].f1_5[0]",
            d => Sanitized(d, "EmployerAddressStreet")),
        new(
            $"{Root}.Page1[0].Header[0].EntityArea[0].f1_6[0]",
            d => Sanitized(d, "EmployerCity")),
        new(
            $"{Root}.Page1[0].Header[0].EntityArea[0].f1_7[0]",
            d => Sanitized(d, "EmployerState")),
        new(
            $"{Root}.Page1[0].Header[0].EntityArea[0].f1_8[0]",
            d => Sanitized(d, "EmployerZip")),
        new(
            $"{Root}.Page1[0].f1_12[0]",
            d => Sanitized(d, "Line1NumberOfEmployees")),
        new(
            $"{Root}.Page1[0].f1_13[0]",
            d => MoneyDollarsSegment(d, "TotalWages"),
            Form941MoneyDrawHint.SplitFieldDollars),
        new(
            $"{Root}.Page1[0].f1_14[0]",
            d => MoneyCentsSegment(d, "TotalWages"),
            Form941MoneyDrawHint.SplitFieldCents),
        new(
            $"{Root}.Page1[0].f1_15[0]",
            d => MoneyDollarsSegment(d, "FederalWithholding"),
            Form941MoneyDrawHint.SplitFieldDollars),
        new(
            $"{Root}.Page1[0].f1_16[0]",
            d => MoneyCentsSegment(d, "FederalWithholding"),
            Form941MoneyDrawHint.SplitFieldCents),
        new(
            $"{Root}.Page1[0].f1_17[0]",
            d => MoneyDollarsSegment(d, "SocialSecurityWages"),
            Form941MoneyDrawHint.SplitFieldDollars),
        new(
            $"{Root}.Page1[0].f1_18[0]",
            d => MoneyCentsSegment(d, "SocialSecurityWages"),
            Form941MoneyDrawHint.SplitFieldCents),
        new(
            $"{Root}.Page1[0].f1_19[0]",
            d => MoneyDollarsSegment(d, "SocialSecurityTax"),
            Form941MoneyDrawHint.SplitFieldDollars),
        new(
            $"{Root}.Page1[0].f1_20[0]",
            d => MoneyCentsSegment(d, "SocialSecurityTax"),
            Form941MoneyDrawHint.SplitFieldCents),
        new(
            $"{Root}.Page1[0].f1_21[0]",
            d => MoneyDollarsSegment(d, "MedicareWages"),
            Form941MoneyDrawHint.SplitFieldDollars),
        new(
            $"{Root}.Page1[0].f1_22[0]",
            d => MoneyCentsSegment(d, "MedicareWages"),
            Form941MoneyDrawHint.SplitFieldCents),
        new(
            $"{Root}.Page1[0].f1_23[0]",
            d => MoneyDollarsSegment(d, "MedicareTax"),
            Form941MoneyDrawHint.SplitFieldDollars),
        new(
            $"{Root}.Page1[0].f1_24[0]",
            d => MoneyCentsSegment(d, "MedicareTax"),
            Form941MoneyDrawHint.SplitFieldCents),
    ];

    private static readonly string[] WidgetsToStripWithoutDrawing = [];

    /// <summary>
    /// The four widgets of the ReportForQuarter group. Each one that is checked is baked as an "X"
    /// in its own rectangle.
    /// </summary>
    private static readonly string[] QuarterCheckboxPaths =
    [
        $"{Root}.Page1[0].Header[0].ReportForQuarter[0].c1_1[0]",
        $"{Root}.Page1[0].Header[0].ReportForQuarter[0].c1_1[1]",
        $"{Root}.Page1[0].Header[0].ReportForQuarter[0].c1_1[2]",
        $"{Root}.Page1[0].Header[0].ReportForQuarter[0].c1_1[3]",
    ];

    /// <summary>Never throws; on failure the interactive filled PDF is kept.</summary>
    public static void TryBake(PdfDocument doc, IReadOnlyDictionary<string, string> values)
    {
        // Without an AcroForm nothing is drawn or removed, and the document is returned unchanged.
        var formObj = doc.AcroForm;
        if (formObj is null)
        {
            return;
        }

        try
        {
            // The three cleanup steps reuse this list. Widget removal takes the rectangles and
            // value stripping takes the field paths. A field missing from the list is left fully
            // interactive.
            var draws =
                new List<(
                    PdfPage Page,
                    XRect Rect,
                    string Text,
                    Form941MoneyDrawHint MoneyHint,
                    string FieldPath)>();

            foreach (var spec in TextBakeSpecs)
            {
                // A missing path, or a field that is not a text field, is skipped.
                if (formObj.Fields[spec.Path] is not PdfTextField tf)
                {
                    continue;
                }

                // The caller's value wins. When its getter yields null or whitespace, the field's
                // existing /V string is baked instead, so a value already in the form is not lost.
                var text = spec.GetDisplayText(values);
                if (string.IsNullOrWhiteSpace(text))
                {
                    text = ReadFieldValueString(tf);
                }

                // Fields with no text, or whose widget page and rectangle cannot be resolved,
                // never enter the list. Their widgets and values therefore survive the cleanup
                // steps.
                if (string.IsNullOrWhiteSpace(text) ||
                    !TryGetPrimaryWidgetPageAndRect(doc, tf, out var pg, out var rect, out _))
                {
                    continue;
                }

                draws.Add((pg, rect, text, spec.MoneyHint, spec.Path));
            }

            foreach (var qPath in QuarterCheckboxPaths)
            {
                // Only checked boxes are baked. Unchecked ones are neither drawn nor stripped.
                if (formObj.Fields[qPath] is not PdfCheckBoxField checkedBox || !checkedBox.Checked)
                {
                    continue;
                }

                if (!TryGetPrimaryWidgetPageAndRect(doc, checkedBox, out var pg, out var rect, out _))
                {
                    continue;
                }

                draws.Add((pg, rect, "X", Form941MoneyDrawHint.Default, qPath));
            }

            // One XGraphics is opened per page. Append mode paints on top of the existing page
            // content, and the using statement disposes it before the next page.
            foreach (var pageGroup in draws.GroupBy(d => d.Page))
            {
                using var gfx = XGraphics.FromPdfPage(pageGroup.Key, XGraphicsPdfPageOptions.Append);
                // Draws are painted by descending right edge, then by descending left edge, so
                // right-most boxes go first. The order matters only where drawn text overlaps.
                foreach (var (_, rect, text, hint, _) in pageGroup.OrderByDescending(d => d.Rect.X + d.Rect.Width).ThenByDescending(d => d.Rect.X))
                {
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        continue;
                    }

                    // The rectangle is in bottom-left PDF space; graphics use a top-left origin.
                    var inset = InsetRect(
                        new XRect(rect.X, gfx.PageSize.Height - rect.Y - rect.Height, rect.Width, rect.Height),
                        0.35);
                    // The flip uses the graphics page height. With a 792pt page, a field at Y 700
                    // with height 20 has its top at 792 - 700 - 20 = 72. After the 0.35pt inset on
                    // each side, boxes under 2pt in either dimension are dropped. A 2.5pt wide
                    // field, for example, becomes 1.8pt and is skipped.
                    if (inset.Width < 2 || inset.Height < 2)
                    {
                        continue;
                    }

                    DrawBakedText(gfx, inset, text, hint);
                }
            }

            // Removal matches the unflipped rectangles from the list, which share the bottom-left
            // space of the annotations' /Rect, so no conversion is needed.
            RemoveWidgetsMatchingBakedRectsViaPageAnnotations(draws);

            // Runs after drawing, because the text values were already read from the list and
            // painted.
            StripAcroFormValuesForBakedFieldPaths(formObj, draws);

            // Removed last, because the two steps before it still read fields through formObj.
            TryRemoveAcroForm(doc);
        }
        catch
        {
            // Keep interactive filled PDF
        }
    }

    /// <summary>
    /// Returns null for a missing or blank key. It also returns null when sanitizing leaves
    /// nothing, which makes TryBake fall back to the field's /V.
    /// </summary>
    private static string? Sanitized(IReadOnlyDictionary<string, string> d, string key)
    {
        if (!d.TryGetValue(key, out var raw) || string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        var t = EmployerUsAddressSplit.SanitizeLine(raw).Trim();
        return string.IsNullOrEmpty(t) ? null : t;
    }

    /// <summary>
    /// Formats a money value as <c>0.00</c>, reading a plain invariant decimal first, then parsing with the current culture and then the invariant culture;
    /// text that does not parse is returned trimmed.
    /// </summary>
    private static string? NormalizeMoney(IReadOnlyDictionary<string, string> d, string key)
    {
        // A missing or blank amount returns null. The split helpers then receive null and the spec
        // yields no text.
        if (!d.TryGetValue(key, out var raw) || string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        var noPref = raw.Trim();
        // A plain invariant decimal is read as is. Otherwise the value is parsed with the current
        // culture, so local currency symbols and separators are accepted. It is then written
        // invariantly: "$1,234.5" in en-US becomes "1234.50".
        if (decimal.TryParse(noPref, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var vp))
        {
            // A plain invariant number is accepted here. For example, "-12.5" becomes "-12.50",
            // and digits beyond two places are rounded to two.
            return vp.ToString("0.00", CultureInfo.InvariantCulture);
        }

        if (decimal.TryParse(noPref, NumberStyles.Currency, CultureInfo.CurrentCulture, out var vc))
        {
            return vc.ToString("0.00", CultureInfo.InvariantCulture);
        }

        // This last pass uses the invariant culture with every number style, which allows group
        // separators. Under a culture whose decimal mark is a comma, "1,234.5" fails the first two
        // passes and becomes "1234.50" here.
        if (decimal.TryParse(noPref, NumberStyles.Any, CultureInfo.InvariantCulture, out var vi))
        {
            return vi.ToString("0.00", CultureInfo.InvariantCulture);
        }

        // Text that no pass accepts is returned trimmed, and the split helpers decide what happens
        // to it.
        return noPref;
    }

    /// <summary>IRS pair dollars cell: dollars only.</summary>
    private static string? MoneyDollarsSegment(
        IReadOnlyDictionary<string, string> d,
        string key)
    {
        // Passes the normalized amount, possibly null, to TrySplitMoneyForIrs941PairFields and
        // keeps only the dollars part. A false result yields null, so TryBake falls back to the
        // field's /V.
        return TrySplitMoneyForIrs941PairFields(
            NormalizeMoney(d, key),
            out var dollarsOnly,
            out _)
            ? dollarsOnly
            : null;
    }

    /// <summary>IRS pair cents cell: two-decimal cents only.</summary>
    private static string? MoneyCentsSegment(
        IReadOnlyDictionary<string, string> d,
        string key)
    {
        // Same flow as MoneyDollarsSegment, keeping only the cents part. Each half calls
        // NormalizeMoney and the split on its own.
        return TrySplitMoneyForIrs941PairFields(
            NormalizeMoney(d, key),
            out _,
            out var centsOnly)
            ? centsOnly
            : null;
    }

    /// <summary>
    /// Reads "EIN", passing null when the key is absent, and returns the first part from
    /// TrySplitEin for the f1_1 fields. A failed split yields null, which falls back to /V.
    /// </summary>
    private static string? EinTwo(IReadOnlyDictionary<string, string> d)
    {
        return TrySplitEin(
            d.TryGetValue("EIN", out var e) ? e : null,
            out var f2,
            out _)
            ? f2
            : null;
    }

    /// <summary>
    /// Returns the second part of the same split for the f1_2 fields. It repeats the split
    /// independently of EinTwo.
    /// </summary>
    private static string? EinSeven(IReadOnlyDictionary<string, string> d)
    {
        return TrySplitEin(
            d.TryGetValue("EIN", out var e) ? e : null,
            out _,
            out var f7)
            ? f7
            : null;
    }

    /// <summary>
    /// Shrinks the rectangle by pad on every side, so a 20×10 box with pad 0.35 becomes 19.3×9.3,
    /// shifted 0.35 right and down. When the padding would leave no positive width or height, the
    /// rectangle comes back unchanged.
    /// </summary>
    private static XRect InsetRect(XRect rect, double pad)
    {
        var iw = rect.Width - 2 * pad;
        var ih = rect.Height - 2 * pad;

        if (iw <= 0 || ih <= 0)
        {
            return rect;
        }

        return new XRect(rect.X + pad, rect.Y + pad, iw, ih);
    }

    private static void DrawBakedText(
        XGraphics gfx,
        XRect inset,
        string text,
        Form941MoneyDrawHint hint)
    {
        // Font size is 72% of the box height, kept between 5 and 14. A 9.3pt high box gets
        // 6.696pt, and a 30pt box is capped at 14.
        var fh = Math.Clamp((float)(inset.Height * 0.72), 5f, 14f);
        var font = new XFont("Segoe UI", fh);

        switch (hint)
        {
            case Form941MoneyDrawHint.WageColumnLeft:
            {
                // For a 100pt inset, the wage area is the left 48pt.
                var wPort = Math.Clamp(
                    inset.Width * WageColumnMoneyUsesLeftFractionOfFieldRect,
                    inset.Width * 0.30,
                    inset.Width * 0.58);
                var portRect = new XRect(inset.X, inset.Y, wPort, inset.Height);
                if (portRect.Width >= 4 &&
                    TrySplitDollarsAndCents(text, out var wd, out var wc))
                {
                    // The dollars part takes 62% of the wage area, since 62% lies inside the 42%
                    // to 78% bounds. A 48pt area therefore gives 29.76pt for dollars and 18.24pt
                    // for cents.
                    var wSplit = Math.Clamp(
                        portRect.Width * MoneyDollarsFractionOfWidth,
                        portRect.Width * 0.42,
                        portRect.Width * 0.78);
                    var wDollars = new XRect(
                        portRect.X,
                        portRect.Y,
                        wSplit,
                        portRect.Height);
                    var wCents = new XRect(
                        portRect.X + wSplit,
                        portRect.Y,
                        portRect.Width - wSplit,
                        portRect.Height);
                    // Dollars are right-aligned and cents left-aligned, so both meet at the split
                    // line. If either half is under 2pt, the unsplit text is drawn right-aligned
                    // instead.
                    if (wDollars.Width >= 2 && wCents.Width >= 2)
                    {
                        gfx.DrawString(
                            wd,
                            font,
                            TextBrush,
                            wDollars,
                            XStringFormats.CenterRight);
                        gfx.DrawString(
                            wc,
                            font,
                            TextBrush,
                            wCents,
                            XStringFormats.CenterLeft);
                        break;
                    }
                }

                if (portRect.Width >= 2)
                {
                    gfx.DrawString(text, font, TextBrush, portRect, XStringFormats.CenterRight);
                }

                break;
            }

            case Form941MoneyDrawHint.TaxColumnRight:
            {
                // An inset up to 118pt wide uses the whole box. A 200pt inset uses the area from X
                // + 100 with width 100.
                var taxRight = inset.Width <= TaxColumnTreatAsNarrowSingleBoxIfWidthLessThanPt
                    ? inset
                    : new XRect(
                        inset.X +
                        inset.Width *
                        (1 - TaxColumnMoneyUsesRightFractionOfFieldRect),
                        inset.Y,
                        Math.Clamp(
                            inset.Width * TaxColumnMoneyUsesRightFractionOfFieldRect,
                            inset.Width * 0.28,
                            inset.Width * MoneyDollarsFractionOfWidth),
                        inset.Height);

                if (taxRight.Width >= 4 &&
                    TrySplitDollarsAndCents(text, out var dol, out var cen))
                {
                    // Once the 4pt check has passed, halving gives each part at least 2pt.
                    var taxSplit = taxRight.Width * TaxColumnDollarsCentsSplitFraction;
                    if (taxSplit < 2 || taxRight.Width - taxSplit < 2)
                    {
                        taxSplit = Math.Clamp(taxRight.Width * 0.5, 2, taxRight.Width - 2);
                    }

                    var tdDollars = new XRect(
                        taxRight.X,
                        taxRight.Y,
                        taxSplit,
                        taxRight.Height);
                    var tdCents = new XRect(
                        taxRight.X + taxSplit,
                        taxRight.Y,
                        taxRight.Width - taxSplit,
                        taxRight.Height);
                    // Dollars sit flush right against the split and cents flush left after it,
                    // mirroring the wage layout.
                    gfx.DrawString(
                        dol,
                        font,
                        TextBrush,
                        tdDollars,
                        XStringFormats.CenterRight);
                    gfx.DrawString(
                        cen,
                        font,
                        TextBrush,
                        tdCents,
                        XStringFormats.CenterLeft);
                    break;
                }

                // Used when the text cannot be split or the area is under 4pt wide. The whole text
                // is drawn right-aligned if at least 2pt remain.
                if (taxRight.Width >= 2)
                {
                    gfx.DrawString(
                        text,
                        font,
                        TextBrush,
                        taxRight,
                        XStringFormats.CenterRight);
                }

                break;
            }

            // The text is already dollars only, so no split is tried. Right alignment places it
            // against the inset's right edge.
            case Form941MoneyDrawHint.SplitFieldDollars:
                if (inset.Width >= 2)
                {
                    gfx.DrawString(
                        text,
                        font,
                        TextBrush,
                        inset,
                        XStringFormats.CenterRight);
                }

                break;

            // The text is already cents only and is drawn against the inset's left edge.
            case Form941MoneyDrawHint.SplitFieldCents:
                if (inset.Width >= 2)
                {
                    gfx.DrawString(
                        text,
                        font,
                        TextBrush,
                        inset,
                        XStringFormats.CenterLeft);
                }

                break;

            default:
                if (TrySplitDollarsAndCents(text, out var defD, out var defCe))
                {
                    // In a 100pt box the split falls at 62pt. The 45% to 78% bounds contain 62%,
                    // so they do not change it.
                    var defSplit = Math.Clamp(
                        inset.Width * MoneyDollarsFractionOfWidth,
                        inset.Width * 0.45,
                        inset.Width * 0.78);
                    var defDollars = new XRect(
                        inset.X,
                        inset.Y,
                        defSplit,
                        inset.Height);
                    var defCents = new XRect(
                        inset.X + defSplit,
                        inset.Y,
                        inset.Width - defSplit,
                        inset.Height);
                    if (defDollars.Width >= 2 && defCents.Width >= 2)
                    {
                        gfx.DrawString(
                            defD,
                            font,
                            TextBrush,
                            defDollars,
                            XStringFormats.CenterRight);
                        gfx.DrawString(
                            defCe,
                            font,
                            TextBrush,
                            defCents,
                            XStringFormats.CenterLeft);
                        break;
                    }
                }

                // Used when the text does not split or a half would be under 2pt. The whole text
                // starts at the top-left corner of the inset.
                gfx.DrawString(
                    text,
                    font,
                    TextBrush,
                    inset,
                    XStringFormats.TopLeft);
                break;
        }
    }

    /// <summary>
    /// Only a /V stored directly as a PdfString is read. Any other item type, a blank string, or an
    /// exception while reading gives null.
    /// </summary>
    private static string? ReadFieldValueString(PdfTextField tf)
    {
        try
        {
            if (!tf.Elements.ContainsKey("/V"))
            {
                return null;
            }

            if (tf.Elements["/V"] is PdfString ps)
            {
                var s = ps.Value;
                return string.IsNullOrWhiteSpace(s) ? null : s;
            }

            return null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>Pick <c>/P</c> page + <c>/Rect</c> for the first kid widget, or for a merged field/widget.</summary>
    private static bool TryGetPrimaryWidgetPageAndRect(
        PdfDocument doc,
        PdfAcroField field,
        out PdfPage? page,
        out XRect rect,
        out PdfReference? widgetRef)
    {
        // Outputs are reset first, so every false return leaves null page and reference and a
        // default rectangle.
        page = null;
        rect = default;
        widgetRef = null;

        try
        {
            // A field with kids is located through its first kid only. Any further widgets of the
            // same field are not drawn, and are removed only if their rectangle happens to match.
            if (field.Elements.ContainsKey("/Kids") &&
                field.Elements["/Kids"] is PdfArray kids &&
                kids.Elements.Count > 0)
            {
                // A first kid stored directly rather than by reference is rejected.
                if (kids.Elements[0] is not PdfReference kidRef)
                {
                    return false;
                }

                if (kidRef.Value is not PdfDictionary widget)
                {
                    return false;
                }

                widgetRef = kidRef;

                if (!widget.Elements.TryGetValue("/Rect", out var rectItem) || rectItem is null)
                {
                    return false;
                }

                if (!TryReadRect(rectItem, out var llx, out var lly, out var urx, out var ury))
                {
                    return false;
                }

                // /Rect is read as corners. For [100 700 200 720] this gives X 100, Y 700, width
                // 100, height 20.
                rect = new XRect(llx, lly, urx - llx, ury - lly);

                return TryResolvePageForWidget(doc, widget, kidRef, out page);
            }

            // A field without kids is treated as its own widget, so its /Rect is read directly.
            if (!field.Elements.TryGetValue("/Rect", out var r) || r is null)
            {
                return false;
            }

            if (!TryReadRect(r, out var l, out var b, out var rr, out var top))
            {
                return false;
            }

            rect = new XRect(l, b, rr - l, top - b);

            // Merged field/widget dictionary: the Rect lives on the field itself, so the field's own
            // reference is the widget referenced from the page /Annots.
            widgetRef = field.Reference;

            // /P is matched to a document page by object and generation number, not by object
            // identity.
            if (field.Elements.ContainsKey("/P") &&
                field.Elements["/P"] is PdfReference pageRef)
            {
                foreach (var p in doc.Pages)
                {
                    if (p.Reference is null)
                    {
                        continue;
                    }

                    if (p.Reference.ObjectNumber == pageRef.ObjectNumber &&
                        p.Reference.GenerationNumber == pageRef.GenerationNumber)
                    {
                        page = p;
                        // This only runs when the field has no reference of its own. It then finds
                        // the Tx widget on that page whose rectangle matches.
                        widgetRef ??= TryFindTxWidgetAnnotRefByRect(p, rect);
                        return true;
                    }
                }
            }

            // Without a usable /P, the page is found by looking for the widget reference in each
            // page's /Annots.
            if (widgetRef is not null)
            {
                return TryFindPageContainingAnnotRef(doc, widgetRef, out page);
            }

            // Reached only when the field has no reference and no matching /P. The first page
            // holding a Tx widget within 0.75pt of the rectangle is taken.
            foreach (var pgScan in doc.Pages)
            {
                var inferred = TryFindTxWidgetAnnotRefByRect(pgScan, rect);
                if (inferred is null)
                {
                    continue;
                }

                page = pgScan;
                widgetRef = inferred;
                return true;
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Find the Tx Widget on the page whose Rect matches.</summary>
    private static PdfReference? TryFindTxWidgetAnnotRefByRect(PdfPage page, XRect target)
    {
        if (!TryGetPageAnnotsArray(page, out var arr))
        {
            return null;
        }

        // Entries stored as direct dictionaries are skipped, because only a reference can be
        // returned.
        foreach (var item in arr.Elements)
        {
            if (item is not PdfReference refPerEntry)
            {
                continue;
            }

            if (refPerEntry.Value is not PdfDictionary annotDict)
            {
                continue;
            }

            if (!annotDict.Elements.TryGetValue("/Subtype", out var stSub) || stSub is not PdfName nm ||
                nm != "/Widget")
            {
                continue;
            }

            // A widget without /FT is accepted, since kid widgets take the field type from their
            // parent. Only an explicit non-/Tx type rejects it.
            if (annotDict.Elements.TryGetValue("/FT", out var ftItem) &&
                ftItem is PdfName ftn &&
                ftn != "/Tx")
            {
                continue;
            }

            if (!annotDict.Elements.TryGetValue("/Rect", out var rr) || rr is null)
            {
                continue;
            }

            if (!TryReadRect(rr, out var l, out var b, out var rr2, out var t))
            {
                continue;
            }

            var aRect = new XRect(l, b, rr2 - l, t - b);
            // The tolerance of 0.75pt applies separately to X, Y, width and height.
            if (RectsAlmostEqual(aRect, target, 0.75))
            {
                return refPerEntry;
            }
        }

        return null;
    }

    /// <summary>
    /// Each difference must be within tol, inclusive. With tol 0.75, X values of 100 and 100.7
    /// match.
    /// </summary>
    private static bool RectsAlmostEqual(XRect a, XRect b, double tol)
    {
        return Math.Abs(a.X - b.X) <= tol &&
               Math.Abs(a.Y - b.Y) <= tol &&
               Math.Abs(a.Width - b.Width) <= tol &&
               Math.Abs(a.Height - b.Height) <= tol;
    }

    /// <summary>
    /// Tries the widget's /P first. It falls back to scanning /Annots for widgetRef when /P is
    /// absent or names no page of this document.
    /// </summary>
    private static bool TryResolvePageForWidget(
        PdfDocument doc,
        PdfDictionary widget,
        PdfReference? widgetRef,
        out PdfPage? page)
    {
        page = null;

        if (widget.Elements.ContainsKey("/P") &&
            widget.Elements["/P"] is PdfReference pr)
        {
            foreach (var pg in doc.Pages)
            {
                if (pg.Reference is null)
                {
                    continue;
                }

                if (pg.Reference.ObjectNumber == pr.ObjectNumber &&
                    pg.Reference.GenerationNumber == pr.GenerationNumber)
                {
                    page = pg;
                    return true;
                }
            }
        }

        return TryFindPageContainingAnnotRef(doc, widgetRef, out page);
    }

    /// <summary>
    /// Returns the first page whose /Annots holds a reference with the same object and generation
    /// number as target.
    /// </summary>
    private static bool TryFindPageContainingAnnotRef(
        PdfDocument doc,
        PdfReference? target,
        out PdfPage? page)
    {
        page = null;
        foreach (var pg in doc.Pages)
        {
            if (TryGetPageAnnotsArray(pg, out var arr))
            {
                foreach (var annItem in arr.Elements)
                {
                    if (annItem is not PdfReference r)
                    {
                        continue;
                    }

                    if (r.ObjectNumber == target.ObjectNumber &&
                        r.GenerationNumber == target.GenerationNumber)
                    {
                        page = pg;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Needs an array of at least four numbers, and extra elements are ignored. The corners are
    /// taken as written, so reversed corners produce a negative width or height.
    /// </summary>
    private static bool TryReadRect(
        PdfItem? rectItem,
        out double llx,
        out double lly,
        out double urx,
        out double ury)
    {
        llx = lly = urx = ury = 0;

        if (rectItem is not PdfArray arr || arr.Elements.Count < 4)
        {
            return false;
        }

        if (!TryToDouble(arr.Elements[0], out llx) ||
            !TryToDouble(arr.Elements[1], out lly) ||
            !TryToDouble(arr.Elements[2], out urx) ||
            !TryToDouble(arr.Elements[3], out ury))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only direct PdfInteger and PdfReal items convert. An indirect reference to a number returns
    /// false.
    /// </summary>
    private static bool TryToDouble(PdfItem? item, out double d)
    {
        d = 0;
        if (item is PdfInteger i)
        {
            return !double.IsNaN(d = i.Value);
        }

        if (item is PdfReal r)
        {
            return !double.IsNaN(d = r.Value);
        }

        return false;
    }

    /// <summary>
    /// Removes, page by page, the widget annotations whose rectangles match the baked rectangles.
    /// </summary>
    private static void RemoveWidgetsMatchingBakedRectsViaPageAnnotations(
        List<(PdfPage Page, XRect Rect, string Text, Form941MoneyDrawHint MoneyHint, string FieldPath)> draws)
    {
        foreach (var pageGroup in draws.GroupBy(d => d.Page))
        {
            var pg = pageGroup.Key;
            // Pages without annotations have nothing to remove.
            if (!pg.HasAnnotations)
            {
                continue;
            }

            var xrects = pageGroup.Select(d => d.Rect).ToList();
            var annots = pg.Annotations;

            // The loop walks backwards so that removing entry i does not shift the entries still
            // to visit.
            for (var i = annots.Count - 1; i >= 0; i--)
            {
                PdfAnnotation ann;
                try
                {
                    // An annotation that fails to load is left in place.
                    ann = annots[i];
                }
                catch
                {
                    continue;
                }

                if (!ann.Elements.TryGetValue("/Subtype", out var subtypeItem) ||
                    subtypeItem is not PdfName sn ||
                    sn != "/Widget")
                {
                    continue;
                }

                if (!TryAnnotationWidgetToXRect(ann, out var wRect))
                {
                    continue;
                }

                // Matching uses 2.25pt, looser than the 0.75pt used to find widgets. Any widget on
                // the page within that distance of any baked rectangle is removed, whichever field
                // it belongs to.
                if (!xrects.Any(rectToMatch => RectsAlmostEqual(rectToMatch, wRect, tol: 2.25)))
                {
                    continue;
                }

                try
                {
                    // A failed removal is swallowed, and the remaining annotations are still
                    // processed.
                    annots.Remove(ann);
                }
                catch
                {
                    // keep file decodable
                }
            }
        }
    }

    private static bool TryAnnotationWidgetToXRect(PdfAnnotation ann, out XRect rect)
    {
        rect = default;

        try
        {
            // Prefers the Rectangle property. A zero rectangle, one with a side of 0.5pt or less,
            // or an exception falls back to reading /Rect directly.
            var pr = ann.Rectangle;
            if (!pr.IsZero)
            {
                rect = new XRect(pr.X1, pr.Y1, pr.Width, pr.Height);
                if (rect.Width > 0.5 && rect.Height > 0.5)
                {
                    return true;
                }
            }
        }
        catch
        {
            // fall through to Rect elements
        }

        if (!ann.Elements.TryGetValue("/Rect", out var rectItem) || rectItem is null)
        {
            return false;
        }

        if (!TryReadRect(rectItem, out var llx, out var lly, out var urx, out var ury))
        {
            return false;
        }

        rect = new XRect(llx, lly, urx - llx, ury - lly);
        // Rectangles with a side of 0.5pt or less are rejected, so they never match a baked
        // rectangle.
        return rect.Width > 0.5 && rect.Height > 0.5;
    }

    /// <summary>
    /// Clears the values of the baked fields and removes <c>/RV</c>, <c>/RC</c> and <c>/AP</c> from them and their widget kids.
    /// </summary>
    private static void StripAcroFormValuesForBakedFieldPaths(
        PdfAcroForm form,
        List<(PdfPage Page, XRect Rect, string Text, Form941MoneyDrawHint MoneyHint, string FieldPath)> draws)
    {
        // Removes /RV, /RC and /AP only when present. An error on one dictionary skips the rest of
        // that dictionary only.
        void StripOneDict(PdfDictionary.DictionaryElements el)
        {
            try
            {
                if (el.ContainsKey("/RV"))
                {
                    el.Remove("/RV");
                }

                if (el.ContainsKey("/RC"))
                {
                    el.Remove("/RC");
                }

                if (el.ContainsKey("/AP"))
                {
                    el.Remove("/AP");
                }
            }
            catch
            {
                // ignore unknown dictionary quirks
            }
        }

        // Cleans the field and each kid, whether the kid is stored by reference or directly.
        void StripFieldAndKids(PdfAcroField field)
        {
            StripOneDict(field.Elements);

            if (!field.Elements.ContainsKey("/Kids") ||
                field.Elements["/Kids"] is not PdfArray kids)
            {
                return;
            }

            foreach (var kid in kids.Elements)
            {
                if (kid is PdfReference kr && kr.Value is PdfDictionary kpd)
                {
                    StripOneDict(kpd.Elements);
                    continue;
                }

                if (kid is PdfDictionary kid2)
                {
                    StripOneDict(kid2.Elements);
                }
            }
        }

        // Each baked path is cleaned once, even if several draws share it.
        foreach (var fieldPath in draws.Select(d => d.FieldPath).Distinct())
        {
            try
            {
                if (form.Fields[fieldPath] is PdfTextField tf)
                {
                    // The value is set to an empty Unicode string before the appearance entries
                    // are removed.
                    tf.Value = new PdfString(string.Empty, PdfStringEncoding.Unicode);
                    StripFieldAndKids(tf);
                    continue;
                }

                // Only reached for paths that are not text fields. Checkboxes are unchecked, then
                // cleaned the same way.
                if (form.Fields[fieldPath] is PdfCheckBoxField cb)
                {
                    cb.Checked = false;
                    StripFieldAndKids(cb);
                }
            }
            catch
            {
                // keep filling usable
            }
        }
    }

    /// <summary>Removes <c>/AcroForm</c> from the catalog after baking.</summary>
    private static void TryRemoveAcroForm(PdfDocument doc)
    {
        try
        {
            // Only the catalog's /AcroForm entry is removed. Any error is swallowed, leaving the
            // document as the earlier steps left it.
            var catalog = doc.Internals.Catalog;
            if (catalog.Elements.ContainsKey("/AcroForm"))
            {
                catalog.Elements.Remove("/AcroForm");
            }
        }
        catch
        {
            // keep PDF usable
        }
    }
}

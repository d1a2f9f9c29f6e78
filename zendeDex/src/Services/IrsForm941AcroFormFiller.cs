/*
 * Writes Form 941 values, passed as a key/value dictionary, into a PdfSharp document's AcroForm
 * fields addressed by their full hierarchical names, and reports whether at least one field was
 * set. TryFill drives the work: it turns on NeedAppearances, then writes the EIN, employer name
 * and address, the quarter checkbox, and the dollar/cent pairs for the wage and tax lines. It
 * finishes by removing cached appearance streams from text widgets across all pages. Each text
 * setter drops /RV, /RC and /AP after writing /V so a viewer rebuilds what it shows from the new
 * plain value. Most failures are swallowed and surface only as a false result.
 */
using System.Globalization;
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.Advanced;

namespace zendeDex.Services;

/// <summary>
/// Fills IRS Form 941 AcroForm fields by setting <c>/V</c>, requesting <c>NeedAppearances</c>
/// and removing cached widget <c>/AP</c> streams so viewers regenerate the appearances.
/// </summary>
internal static partial class IrsForm941AcroFormFiller
{
    /// <summary>
    /// Prefix shared by every field path below. Each name must match the form's field tree exactly,
    /// or the lookup finds nothing and that field is skipped.
    /// </summary>
    private const string Root = "topmostSubform[0]";

    public static bool TryFill(PdfDocument doc, IReadOnlyDictionary<string, string> values)
    {
        var form = doc.AcroForm;
        // A PDF without an interactive form cannot be filled, so nothing is touched and false is
        // returned.
        if (form is null)
        {
            return false;
        }

        try
        {
            EnsureNeedAppearances(form);

            // Ends true if any single helper set or cleared a field. Using |= keeps every helper
            // running even after the first success.
            var filled = false;

            // The EIN goes onto all three pages only when the splitter accepts it; otherwise every
            // EIN field is left as it was.
            if (TrySplitEin(V(values, "EIN"), out var ein3, out var ein7))
            {
                filled |= SetText(form, $"{Root}.Page1[0].Header[0].EntityArea[0].f1_1[0]", ein3);
                filled |= SetText(form, $"{Root}.Page1[0].Header[0].EntityArea[0].f1_2[0]", ein7);
                filled |= SetText(form, $"{Root}.Page2[0].EIN_Number[0].f1_1[0]", ein3);
                filled |= SetText(form, $"{Root}.Page2[0].EIN_Number[0].f1_2[0]", ein7);
                filled |= SetText(form, $"{Root}.Page3[0].EIN_Number[0].f1_1[0]", ein3);
                filled |= SetText(form, $"{Root}.Page3[0].EIN_Number[0].f1_2[0]", ein7);
            }

            // A missing or blank key makes SetText return false without touching the field, so
            // absent keys keep whatever the template already holds.
            filled |= SetText(form, $"{Root}.Page1[0].Header[0].EntityArea[0].f1_3[0]", V(values, "EmployerName"));
            filled |= SetText(form, $"{Root}.Page2[0].Name_ReadOrder[0].f1_3[0]", V(values, "EmployerName"));
            filled |= SetText(form, $"{Root}.Page1[0].Header[0].EntityArea[0].f1_5[0]", V(values, "EmployerAddressStreet"));
            filled |= SetText(form, $"{Root}.Page1[0].Header[0].EntityArea[0].f1_6[0]", V(values, "EmployerCity"));
            filled |= SetText(form, $"{Root}.Page1[0].Header[0].EntityArea[0].f1_7[0]", V(values, "EmployerState"));
            filled |= SetText(form, $"{Root}.Page1[0].Header[0].EntityArea[0].f1_8[0]", V(values, "EmployerZip"));

            // Only a quarter from 1 to 4 touches the checkboxes. "5", "Q2" or a missing key leaves
            // all four boxes as they were.
            if (int.TryParse(V(values, "Quarter"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var q1)
                && q1 >= 1
                && q1 <= 4)
            {
                filled |= SetQuarterCheckboxes(form, q1);
            }

            filled |= SetText(form, $"{Root}.Page1[0].f1_12[0]", V(values, "Line1NumberOfEmployees"));
            // Unlike the plain text lines, a missing or blank money key clears both the dollars
            // and the cents field through SetMoneyPair.
            filled |= SetMoneyPair(form, $"{Root}.Page1[0].f1_13[0]", $"{Root}.Page1[0].f1_14[0]", V(values, "TotalWages"));
            filled |= SetMoneyPair(form, $"{Root}.Page1[0].f1_15[0]", $"{Root}.Page1[0].f1_16[0]", V(values, "FederalWithholding"));
            filled |= SetMoneyPair(form, $"{Root}.Page1[0].f1_17[0]", $"{Root}.Page1[0].f1_18[0]", V(values, "SocialSecurityWages"));
            filled |= SetMoneyPair(form, $"{Root}.Page1[0].f1_19[0]", $"{Root}.Page1[0].f1_20[0]", V(values, "SocialSecurityTax"));
            filled |= SetMoneyPair(form, $"{Root}.Page1[0].f1_21[0]", $"{Root}.Page1[0].f1_22[0]", V(values, "MedicareWages"));
            filled |= SetMoneyPair(form, $"{Root}.Page1[0].f1_23[0]", $"{Root}.Page1[0].f1_24[0]", V(values, "MedicareTax"));

            // Runs after all writes so that text widgets that were not filled also lose stale
            // appearances and get redrawn under NeedAppearances.
            StripCachedAppearancesFromAllTextWidgets(doc);

            return filled;
        }
        catch
        {
            // Any exception ends in false, even though fields set before it stay changed in the
            // document.
            return false;
        }
    }

    private static void EnsureNeedAppearances(PdfAcroForm form)
    {
        // Overwrites an existing flag or adds a new one, so the key ends up true either way.
        if (form.Elements.ContainsKey("/NeedAppearances"))
        {
            form.Elements["/NeedAppearances"] = new PdfBoolean(true);
        }
        else
        {
            form.Elements.Add("/NeedAppearances", new PdfBoolean(true));
        }
    }

    private static bool SetQuarterCheckboxes(PdfAcroForm form, int quarter1Based)
    {
        var any = false;
        // The four quarter boxes are widgets 0 to 3 under one field name. For quarter 3 only index
        // 2 is checked and the other three are unchecked, which clears any earlier choice.
        for (var i = 0; i < 4; i++)
        {
            var path = $"{Root}.Page1[0].Header[0].ReportForQuarter[0].c1_1[{i}]";
            if (form.Fields[path] is PdfCheckBoxField cb)
            {
                cb.Checked = (i + 1) == quarter1Based;
                any = true;
            }
        }

        // True when at least one of the four boxes exists, whatever its new state.
        return any;
    }

    private static bool SetMoneyPair(PdfAcroForm form, string dollarsPath, string centsPath, string? raw)
    {
        var normalized = NormalizeMoney(raw);
        if (string.IsNullOrEmpty(normalized))
        {
            // The single | calls both clears even when the first one has already succeeded.
            return ClearTextField(form, dollarsPath) | ClearTextField(form, centsPath);
        }

        // A value the splitter rejects returns false and leaves both fields untouched, unlike an
        // empty value.
        if (!IrsForm941AcroFormStaticBake.TrySplitMoneyForIrs941PairFields(normalized, out var left, out var right))
        {
            return false;
        }

        var a = SetText(form, dollarsPath, left);
        var b = SetText(form, centsPath, right);
        return a || b;
    }

    private static bool SetText(PdfAcroForm form, string fullFieldPath, string? text)
    {
        // Null or whitespace never clears a field here; clearing goes through ClearTextField
        // instead.
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        try
        {
            if (form.Fields[fullFieldPath] is not PdfTextField tf)
            {
                return false;
            }

            var candidate = EmployerUsAddressSplit.SanitizeLine(text).Trim();

            // Truncate to the field's /MaxLen when one is set.
            if (tf.Elements.ContainsKey("/MaxLen") &&
                tf.Elements["/MaxLen"] is PdfInteger mx &&
                mx.Value > 0 &&
                candidate.Length > mx.Value)
            {
                // With a /MaxLen of 9, "1234567890" becomes "123456789". A /MaxLen that is absent,
                // not a PdfInteger or not positive leaves the text whole.
                candidate = candidate[..mx.Value];
            }

            // The value is stored as a Unicode PDF string. Rich-text alternates and cached
            // appearances are removed next so the field and its widgets show this value.
            tf.Value = new PdfString(candidate, PdfStringEncoding.Unicode);
            TryRemoveRichTextAlternateValues(tf);
            TryClearWidgetAppearances(tf);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static bool ClearTextField(PdfAcroForm form, string fullFieldPath)
    {
        try
        {
            if (form.Fields[fullFieldPath] is not PdfTextField tf)
            {
                return false;
            }

            // Clearing writes an empty /V instead of removing the key, then drops the same
            // alternates and appearances as SetText.
            tf.Value = new PdfString(string.Empty, PdfStringEncoding.Unicode);
            TryRemoveRichTextAlternateValues(tf);
            TryClearWidgetAppearances(tf);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static void TryRemoveRichTextAlternateValues(PdfTextField tf)
    {
        try
        {
            // Drop rich-text values so viewers use the plain /V.
            if (tf.Elements.ContainsKey("/RV"))
            {
                tf.Elements.Remove("/RV");
            }

            if (tf.Elements.ContainsKey("/RC"))
            {
                tf.Elements.Remove("/RC");
            }
        }
        catch
        {
        }
    }

    private static void TryClearWidgetAppearances(PdfAcroField field)
    {
        try
        {
            // The field dictionary is cleaned first because a field with a single widget can share
            // one dictionary with it.
            RemoveAppearanceDictionary(field.Elements);
            TryRemoveRichTextAlternateValuesOnDictionary(field);

            if (!field.Elements.ContainsKey("/Kids"))
            {
                return;
            }

            if (field.Elements["/Kids"] is not PdfArray kids)
            {
                return;
            }

            // Each kid is a separate widget. Entries that are neither a dictionary nor a reference
            // to one are skipped.
            foreach (var k in kids)
            {
                if (TryResolveDictionary(k, out var d))
                {
                    RemoveAppearanceDictionary(d.Elements);
                    TryRemoveRichTextAlternateValuesOnDictionary(d);
                }
            }
        }
        catch
        {
        }
    }

    private static void TryRemoveRichTextAlternateValuesOnDictionary(PdfDictionary dict)
    {
        try
        {
            if (dict.Elements.ContainsKey("/RV"))
            {
                dict.Elements.Remove("/RV");
            }

            if (dict.Elements.ContainsKey("/RC"))
            {
                dict.Elements.Remove("/RC");
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Accepts both a direct dictionary and an indirect reference to one. On false the out value is
    /// null and must not be used.
    /// </summary>
    private static bool TryResolveDictionary(PdfItem item, out PdfDictionary dict)
    {
        switch (item)
        {
            case PdfDictionary d:
                dict = d;
                return true;
            case PdfReference r when r.Value is PdfDictionary d2:
                dict = d2;
                return true;
            default:
                dict = null!;
                return false;
        }
    }

    /// <summary>
    /// Removes cached <c>/AP</c> streams on Widget annotations whose field type is text.
    /// </summary>
    private static void StripCachedAppearancesFromAllTextWidgets(PdfDocument doc)
    {
        // Any failure stops the walk silently, leaving later pages untouched while TryFill still
        // returns its own result.
        try
        {
            foreach (var page in doc.Pages)
            {
                if (!IrsForm941AcroFormStaticBake.TryGetPageAnnotsArray(page, out var annotsRoot))
                {
                    continue;
                }

                foreach (var eitem in annotsRoot.Elements)
                {
                    if (!TryResolveDictionary(eitem, out var ann))
                    {
                        continue;
                    }

                    if (ann.Elements["/Subtype"] is not PdfName sub || sub != "/Widget")
                    {
                        continue;
                    }

                    // Only widgets that carry /FT /Tx themselves are cleaned here. A kid whose
                    // field type sits on its parent has no /FT of its own and is skipped.
                    if (ann.Elements["/FT"] is not PdfName ft || ft != "/Tx")
                    {
                        continue;
                    }

                    RemoveAppearanceDictionary(ann.Elements);
                    TryRemoveRichTextAlternateValuesOnDictionary(ann);
                }
            }
        }
        catch
        {
        }
    }

    private static void RemoveAppearanceDictionary(PdfDictionary.DictionaryElements elements)
    {
        if (elements.ContainsKey("/AP"))
        {
            elements.Remove("/AP");
        }
    }

    /// <summary>
    /// Returns null for a missing key; SetText skips such a value, while SetMoneyPair turns it into
    /// a clear.
    /// </summary>
    private static string? V(IReadOnlyDictionary<string, string> d, string key) =>
        d.TryGetValue(key, out var x) ? x : null;

    private static string NormalizeMoney(string? s)
    {
        // Empty or whitespace input yields an empty string, which SetMoneyPair takes as a request
        // to clear the pair.
        if (string.IsNullOrWhiteSpace(s))
        {
            return string.Empty;
        }

        var t = s.Trim();
        // A plain invariant decimal is read as is. Otherwise the current culture is tried so local
        // currency input like "$1,234.50" parses. The invariant culture is the fallback. Either
        // way the result is "1234.50".
        if (decimal.TryParse(
            t,
            NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
            CultureInfo.InvariantCulture,
            out var dp))
        {
            // For "-12.5" this branch gives "-12.50". "1,234.50" fails here because thousands
            // separators are not allowed, so it falls through to the next parse.
            return dp.ToString("0.00", CultureInfo.InvariantCulture);
        }

        if (decimal.TryParse(
            t,
            NumberStyles.Currency,
            CultureInfo.CurrentCulture,
            out var d))
        {
            return d.ToString("0.00", CultureInfo.InvariantCulture);
        }

        if (decimal.TryParse(
            t,
            NumberStyles.Any,
            CultureInfo.InvariantCulture,
            out var d2))
        {
            return d2.ToString("0.00", CultureInfo.InvariantCulture);
        }

        // Text that no parse accepts, such as "N/A", is returned trimmed and otherwise unchanged,
        // and the splitter then decides whether to accept it.
        return t;
    }
}

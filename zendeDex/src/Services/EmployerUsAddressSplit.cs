/*
 * Parses one free-form US address into street, city, two-letter state and ZIP, and cleans text for
 * PDF form fields. Split sanitizes the input, breaks it into trimmed non-empty lines, and on
 * multi-line input tries a "City, ST ZIP" last line, then a bare "ST ZIP" last line, then the tail
 * lines rejoined. Any other input goes to SplitOneLine, which works from commas and a trailing "ST
 * ZIP". A comma-free street may have a city guessed from its last words by
 * TryPeelTrailingCityWords. Every parse then passes through DedupeCityFromStreet, and street, city
 * and ZIP are sanitized once more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace zendeDex.Services;

/// <summary>
/// Splits a single free-form US mailing string into 941 form fields: street, city, state, ZIP.
/// </summary>
internal static partial class EmployerUsAddressSplit
{
    /// <summary>
    /// Whole-string match; the city is everything before the only comma, e.g. "Austin, tx
    /// 78701-1234" gives city "Austin", st "tx", zip "78701-1234".
    /// </summary>
    private static readonly Regex CityCommaStateZip = new(
        @"^(?<city>[^,]+),\s*(?<st>[A-Za-z]{2})\s+(?<zip>\d{5}(?:-\d{4})?)\s*$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Matches a line holding nothing but a state code and ZIP, such as "TX 78701".
    /// </summary>
    private static readonly Regex StateZipLine = new(
        @"^\s*(?<st>[A-Za-z]{2})\s+(?<zip>\d{5}(?:-\d{4})?)\s*$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Finds "ST ZIP" at the end of a longer string; the \b keeps the two letters from being the
    /// tail of a longer word, so "AustinTX 78701" does not match.
    /// </summary>
    private static readonly Regex StateSpaceZipSuffix = new(
        @"\b(?<st>[A-Za-z]{2})\s+(?<zip>\d{5}(?:-\d{4})?)\s*$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Compared case-insensitively; a last word found here is kept in the street instead of being
    /// taken as a city.
    /// </summary>
    private static readonly HashSet<string> StreetSuffixTokens = new(StringComparer.OrdinalIgnoreCase)
    {
        "st", "st.", "street", "ave", "ave.", "avenue", "rd", "rd.", "road", "dr", "dr.", "drive",
        "ln", "ln.", "lane", "blvd", "blvd.", "boulevard", "ct", "ct.", "court", "pl", "pl.", "place",
        "cir", "cir.", "circle", "way", "hwy", "hwy.", "highway", "pkwy", "pkwy.", "parkway",
        "trl", "trail", "run", "path", "pt", "point", "sq", "square", "aly", "alley", "ter", "terrace",
        "cv", "cove", "xing", "crossing", "rte", "route", "loop", "bypass", "fwy", "freeway"
    };

    /// <summary>
    /// defaultState is reduced to two upper-case letters or empty, and is the returned state only
    /// when no state code is parsed from the text.
    /// </summary>
    public static (string Street, string City, string State, string Zip) Split(string? address, string defaultState)
    {
        var stFallback = NormalizeState(defaultState);
        if (string.IsNullOrWhiteSpace(address))
            return (string.Empty, string.Empty, stFallback, string.Empty);

        // Newlines are not \p{Zs}, so sanitizing here keeps the line structure used below;
        // ampersands are dropped.
        var work = SanitizeAddressLineForIrsPdf(address.Trim());
        if (string.IsNullOrWhiteSpace(work))
            return (string.Empty, string.Empty, stFallback, string.Empty);

        // CRLF, CR and LF all split lines, and blank lines are discarded.
        var lines = work.Replace('\t', ' ')
            .Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None)
            .Select(s => s.Trim())
            .Where(s => s.Length > 0)
            .ToArray();

        if (lines.Length == 0)
            return (string.Empty, string.Empty, stFallback, string.Empty);

        (string Street, string City, string State, string Zip) result;

        if (lines.Length >= 2)
        {
            var lastLine = lines[^1];
            if (CityCommaStateZip.IsMatch(lastLine))
            {
                var m = CityCommaStateZip.Match(lastLine);
                var city = m.Groups["city"].Value.Trim();
                var st = m.Groups["st"].Value.ToUpperInvariant();
                var zip = NormalizeZip(m.Groups["zip"].Value);
                // Only the first line is taken as the street; lines between it and the last are
                // added below.
                var streetPart = lines[0];
                if (lines.Length > 2)
                {
                    // Lines between the first and last are folded into the street, e.g. "Suite 4"
                    // and "Bldg B" give a street of "12 Main St, Suite 4, Bldg B".
                    var mid = string.Join(", ", lines.Skip(1).Take(lines.Length - 2));
                    var streetWithMid = string.IsNullOrEmpty(mid) ? streetPart : streetPart + ", " + mid;
                    result = (streetWithMid, city, st, zip);
                }
                else
                    result = (streetPart, city, st, zip);
            }
            else
            {
                var stZipLine = StateZipLine.Match(lastLine);
                if (stZipLine.Success)
                {
                    var st = stZipLine.Groups["st"].Value.ToUpperInvariant();
                    var zip = NormalizeZip(stZipLine.Groups["zip"].Value);
                    // With exactly two lines the city must be found inside the first line; with
                    // more, the middle lines become the city, e.g. "12 Main St" / "Springfield" /
                    // "IL 62701" gives city "Springfield".
                    result = lines.Length == 2
                        ? SplitStreetWhenStateZipOnOwnLine(lines[0], st, zip, stFallback)
                        : (lines[0], string.Join(", ", lines[1..^1]), st, zip);
                }
                else
                {
                    var rest = string.Join(", ", lines.Skip(1));
                    if (CityCommaStateZip.IsMatch(rest))
                    {
                        var m = CityCommaStateZip.Match(rest);
                        result = (lines[0].Trim(), m.Groups["city"].Value.Trim(), m.Groups["st"].Value.ToUpperInvariant(), NormalizeZip(m.Groups["zip"].Value));
                    }
                    else
                    {
                        // Joining with spaces lets a ZIP on its own line rejoin its state, e.g.
                        // "Austin, TX" and "78701" become "Austin, TX 78701".
                        var oneLinish = string.Join(" ", lines.Skip(1));
                        if (CityCommaStateZip.IsMatch(oneLinish))
                        {
                            var m = CityCommaStateZip.Match(oneLinish);
                            result = (lines[0].Trim(), m.Groups["city"].Value.Trim(), m.Groups["st"].Value.ToUpperInvariant(), NormalizeZip(m.Groups["zip"].Value));
                        }
                        else
                            result = SplitOneLine(string.Join(", ", lines), stFallback);
                    }
                }
            }
        }
        else
            result = SplitOneLine(lines[0], stFallback);

        // Runs on every parse path, so a city repeated at the end of the street is removed
        // whichever branch produced it.
        result = DedupeCityFromStreet(result.Street, result.City, result.State, result.Zip);
        // State is not sanitized because it is already two letters from a regex or NormalizeState.
        return (
            SanitizeAddressLineForIrsPdf(result.Street),
            SanitizeAddressLineForIrsPdf(result.City),
            result.State,
            SanitizeAddressLineForIrsPdf(result.Zip));
    }

    /// <summary>
    /// IRS Employer 941 is text-entry XFA: <c>&amp;</c> and invisible Unicode garble output (e.g. ñ, inverted ?).
    /// Use this for street/ZIP (and any PDF address field); ampersands are dropped.
    /// </summary>
    public static string SanitizeAddressLineForIrsPdf(string? s) => SanitizeCore(s, replaceAmpersandWithAndWord: false);

    /// <summary>
    /// City, state, legal name, and other single-line PDF fields (keeps <c>&amp;</c> as space-separated <c>and</c> where appropriate).
    /// </summary>
    public static string SanitizeLine(string? s) => SanitizeCore(s, replaceAmpersandWithAndWord: true);

    /// <summary>
    /// Order matters: entities are decoded first, whitespace is normalized, invisible characters
    /// removed, every ampersand form replaced, and only then are spaces collapsed.
    /// </summary>
    private static string SanitizeCore(string? s, bool replaceAmpersandWithAndWord)
    {
        if (string.IsNullOrWhiteSpace(s))
            return string.Empty;

        var x = s.Trim();
        // Decoding happens only when an '&' is present, so "&amp;" becomes "&" and is handled by
        // the replacements below.
        if (x.Contains('&', StringComparison.Ordinal))
            x = WebUtility.HtmlDecode(x);

        // Collapse any whitespace class to one plain ASCII space (NBSP, ideographic space, etc.).
        x = Regex.Replace(x, @"\p{Zs}+", " ", RegexOptions.CultureInvariant);

        // Zero-width / BOM-like characters break Acrobat's loaded form text.
        x = x
            .Replace("\u200B", string.Empty, StringComparison.Ordinal)
            .Replace("\u200C", string.Empty, StringComparison.Ordinal)
            .Replace("\u200D", string.Empty, StringComparison.Ordinal)
            .Replace("\u2060", string.Empty, StringComparison.Ordinal);

        var andSpaced = replaceAmpersandWithAndWord ? " and " : string.Empty;
        // Covers double-encoded ampersands left after decoding, in hex and decimal form with any
        // leading zeros.
        x = Regex.Replace(x, @"&#x0*26;", andSpaced, RegexOptions.IgnoreCase);
        x = Regex.Replace(x, @"&#0*38;", andSpaced, RegexOptions.IgnoreCase);
        x = x.Replace("&amp;", andSpaced, StringComparison.OrdinalIgnoreCase);
        // Fullwidth ampersand is treated like the ASCII one.
        x = x.Replace("＆", andSpaced, StringComparison.Ordinal);
        x = x.Replace("&", andSpaced, StringComparison.Ordinal);

        // Collapses runs left by removals and padding, e.g. "Smith & Sons" becomes "Smith  and
        // Sons" and then "Smith and Sons", or "Smith Sons" when ampersands are dropped.
        while (x.Contains("  ", StringComparison.Ordinal))
            x = x.Replace("  ", " ", StringComparison.Ordinal);

        // Merges an "and" next to a replaced ampersand, e.g. "R and & D" gives "R and D".
        if (replaceAmpersandWithAndWord)
            x = Regex.Replace(x, @"\s+and\s+and\s+", " and ", RegexOptions.IgnoreCase);

        return x.Trim();
    }

    /// <summary>
    /// Parsing can leave a twin: street ends with city while another field also holds city.
    /// Strip the trailing duplicate from street before first page fields.
    /// </summary>
    private static (string Street, string City, string State, string Zip) DedupeCityFromStreet(
        string street,
        string city,
        string state,
        string zip)
    {
        // With no city there is nothing to strip, so the street is only trimmed.
        if (string.IsNullOrWhiteSpace(city))
            return (street.Trim(), city, state, zip);

        var c = city.Trim();
        var street0 = street.TrimEnd();

        // All three cases compare case-insensitively, e.g. street "12 Main St, Austin" with city
        // "austin" becomes "12 Main St".
        if (street0.EndsWith(", " + c, StringComparison.OrdinalIgnoreCase))
            street0 = street0[..^(", " + c).Length].TrimEnd();
        else if (street0.EndsWith(" " + c, StringComparison.OrdinalIgnoreCase))
            street0 = street0[..^(c.Length + 1)].TrimEnd();
        else if (street0.EndsWith(c, StringComparison.OrdinalIgnoreCase) && street0.Length > c.Length)
        {
            var before = street0[..^c.Length].TrimEnd();
            if (before.Length > 0 && (before[^1] == ',' || char.IsWhiteSpace(before[^1])))
                street0 = before.TrimEnd(',', ' ');
        }

        // The returned city is the trimmed value used for matching.
        return (street0.Trim(), c, state, zip);
    }

    /// <summary>
    /// The last comma divides street from city, e.g. "12 Main St, Suite 4, Austin" gives street "12
    /// Main St, Suite 4" and city "Austin"; a comma at position 0 is not used.
    /// </summary>
    private static (string Street, string City, string State, string Zip) SplitStreetWhenStateZipOnOwnLine(string firstLine, string state, string zip, string stateFallback)
    {
        var ci = firstLine.LastIndexOf(',');
        if (ci > 0)
        {
            var street = firstLine[..ci].Trim();
            var city = firstLine[(ci + 1)..].Trim();
            return (street, city, state, zip);
        }

        if (TryPeelTrailingCityWords(firstLine, out var streetP, out var cityP))
            return (streetP, cityP, state, zip);

        // No city could be found, so the whole line stays the street.
        return (firstLine.Trim(), string.Empty, state, zip);
    }

    private static (string Street, string City, string State, string Zip) SplitOneLine(string line, string stateFallback)
    {
        var segs = line.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        // With three or more comma segments, the last is the state and ZIP, the one before it the
        // city, and the rest the street, e.g. "12 Main St, Apt 2, Austin, TX 78701".
        if (segs.Length >= 3)
        {
            var last = segs[^1];
            var stZip = Regex.Match(last, @"^([A-Za-z]{2})\s+(\d{5}(?:-\d{4})?)\s*$");
            if (stZip.Success)
            {
                var st = stZip.Groups[1].Value.ToUpperInvariant();
                var zip = NormalizeZip(stZip.Groups[2].Value);
                var city = segs[^2];
                var street = string.Join(", ", segs[..^2]);
                return (street, city, st, zip);
            }

            // A last segment of only a state code gives an empty ZIP; every segment between the
            // first and last is joined into the city.
            if (Regex.IsMatch(last, @"^[A-Za-z]{2}$"))
            {
                var st = last.ToUpperInvariant();
                var mid = string.Join(", ", segs.Skip(1).Take(segs.Length - 2));
                return (segs[0], mid, st, string.Empty);
            }
        }

        // Without a usable comma layout, a trailing "ST ZIP" is searched anywhere, e.g. "12 Main
        // St San Jose CA 95112" leaves head "12 Main St San Jose", which is peeled to city "San
        // Jose".
        var m = StateSpaceZipSuffix.Match(line);
        if (m.Success)
        {
            var head = line[..m.Index].TrimEnd(' ', ',');
            var st = m.Groups["st"].Value.ToUpperInvariant();
            var zip = NormalizeZip(m.Groups["zip"].Value);
            var ci = head.LastIndexOf(',');
            if (ci > 0)
            {
                var street = head[..ci].Trim();
                var city = head[(ci + 1)..].Trim();
                return (street, city, st, zip);
            }

            if (TryPeelTrailingCityWords(head, out var streetP, out var cityP))
                return (streetP, cityP, st, zip);

            return (head, string.Empty, st, zip);
        }

        // No state and ZIP were found: the whole line is returned as street with the fallback
        // state and no ZIP.
        return (line, string.Empty, stateFallback, string.Empty);
    }

    /// <summary>
    /// Tries a two-word city first, then one word; on false, street stays the full head and city
    /// stays empty.
    /// </summary>
    private static bool TryPeelTrailingCityWords(string head, out string street, out string city)
    {
        street = head;
        city = string.Empty;
        var tokens = head.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length < 2)
            return false;

        if (tokens.Length >= 3)
        {
            var c1 = tokens[^2];
            var c2 = tokens[^1];
            // The last two words become the city only when both look like city words and the last
            // is not a street suffix, e.g. "100 Oak Rd Eau Claire" gives "Eau Claire".
            if (IsPlausibleCityToken(c1) && IsPlausibleCityToken(c2) && !StreetSuffixTokens.Contains(c2))
            {
                city = c1 + " " + c2;
                street = string.Join(" ", tokens[..^2]).Trim();
                return street.Length > 0;
            }
        }

        // Reached when the two-word test fails, e.g. "Route 66 Kingman": "66" is not a city word,
        // so the city is "Kingman".
        var trailing = tokens[^1];
        // "12 Main St" ends in a suffix, so nothing is peeled.
        if (StreetSuffixTokens.Contains(trailing))
            return false;

        // Unit markers such as "Suite" or "Apt" at the end mean a unit number belongs to the
        // street, not a city.
        if (trailing.Equals("apt", StringComparison.OrdinalIgnoreCase) ||
            trailing.Equals("suite", StringComparison.OrdinalIgnoreCase) ||
            trailing.Equals("ste", StringComparison.OrdinalIgnoreCase) ||
            trailing.Equals("unit", StringComparison.OrdinalIgnoreCase) ||
            trailing.StartsWith('#'))
            return false;

        if (!IsPlausibleCityToken(trailing))
            return false;

        city = trailing;
        street = string.Join(" ", tokens[..^1]).Trim();
        return street.Length > 0;
    }

    /// <summary>
    /// A city word starts with a letter and holds only letters, periods, hyphens and apostrophes,
    /// so house numbers, unit numbers and "#4" never become a city.
    /// </summary>
    private static bool IsPlausibleCityToken(string token) =>
        token.Length > 0
        && char.IsLetter(token[0])
        && token.All(ch => char.IsLetter(ch) || ch is '.' or '-' or '\'');

    /// <summary>
    /// Accepts only exactly two letters after trimming; "Texas" or "T1" yields empty.
    /// </summary>
    private static string NormalizeState(string? s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return string.Empty;

        var t = s.Trim();
        if (t.Length == 2 && char.IsLetter(t[0]) && char.IsLetter(t[1]))
            return t.ToUpperInvariant();

        return string.Empty;
    }

    /// <summary>
    /// Keeps digits and hyphens and caps the result at 10 characters, the length of "12345-6789".
    /// </summary>
    private static string NormalizeZip(string? zip)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var ch in zip ?? string.Empty)
        {
            if (char.IsDigit(ch) || ch == '-')
                sb.Append(ch);
        }

        var z = sb.ToString();
        return z.Length <= 10 ? z : z[..10];
    }
}

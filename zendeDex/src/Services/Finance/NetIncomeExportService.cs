/*
 * Writes a list of objects to a CSV file, a SpreadsheetML XML workbook or a PDF under the user's
 * Documents folder, and returns the file path. Each export reads the public properties of T by
 * reflection and uses their names as the header. Every value goes through FormatValue, so dates
 * and decimals look the same in all three formats. BuildPath builds the file name from the
 * caller's base name plus a local timestamp and creates the folder when needed. The methods keep
 * no state and can be called in any order.
 */
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace zendeDex.Services.Finance;

public sealed class NetIncomeExportService
{
    public async Task<string> ExportCsvAsync<T>(IReadOnlyList<T> rows, string baseFileName, CancellationToken ct = default)
    {
        var path = BuildPath(baseFileName, "csv");
        var props = typeof(T).GetProperties();
        var sb = new StringBuilder();
        // The header and the rows use the same property array, so the columns line up.
        sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(p.Name))));
        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(FormatValue(p.GetValue(row))))));
        }

        // The whole file is built in memory and written at once, so cancelling during the row loop
        // leaves no file behind.
        await File.WriteAllTextAsync(path, sb.ToString(), ct);
        return path;
    }

    public async Task<string> ExportExcelAsync<T>(IReadOnlyList<T> rows, string baseFileName, CancellationToken ct = default)
    {
        // Excel-compatible XML workbook without external OpenXML dependency.
        var path = BuildPath(baseFileName, "xml");
        var props = typeof(T).GetProperties();
        // Passing false for append overwrites any file already at the path.
        await using var writer = new StreamWriter(path, false, Encoding.UTF8);
        await writer.WriteLineAsync("<?xml version=\"1.0\"?>");
        await writer.WriteLineAsync("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\">");
        await writer.WriteLineAsync("<Worksheet ss:Name=\"NetIncome\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Table>");
        await writer.WriteLineAsync("<Row>");
        foreach (var p in props)
        {
            await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(p.Name)}</Data></Cell>");
        }

        await writer.WriteLineAsync("</Row>");
        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            await writer.WriteLineAsync("<Row>");
            foreach (var p in props)
            {
                // Every cell is typed String, so numbers and dates reach the spreadsheet as text
                // in FormatValue's form, e.g. 1234.5m becomes "1,234.50" in an English culture.
                await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(FormatValue(p.GetValue(row)))}</Data></Cell>");
            }

            await writer.WriteLineAsync("</Row>");
        }

        await writer.WriteLineAsync("</Table></Worksheet></Workbook>");
        return path;
    }

    public Task<string> ExportPdfAsync<T>(IReadOnlyList<T> rows, string baseFileName, string title, CancellationToken ct = default)
    {
        // The work runs synchronously on the caller's thread, and a completed task carries the
        // path back.
        ct.ThrowIfCancellationRequested();
        var path = BuildPath(baseFileName, "pdf");
        var props = typeof(T).GetProperties();
        var doc = new PdfDocument();
        var page = doc.AddPage();
        var gfx = XGraphics.FromPdfPage(page);
        var titleFont = new XFont("Segoe UI", 12, XFontStyleEx.Bold);
        var font = new XFont("Segoe UI", 9);
        var y = 24d;
        gfx.DrawString(title, titleFont, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 20), XStringFormats.TopLeft);
        y += 22;
        gfx.DrawString(string.Join(" | ", props.Select(x => x.Name)), font, XBrushes.DimGray, new XRect(20, y, page.Width.Point - 40, 16), XStringFormats.TopLeft);
        y += 16;
        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            var line = string.Join(" | ", props.Select(p => FormatValue(p.GetValue(row))));
            gfx.DrawString(line, font, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 14), XStringFormats.TopLeft);
            y += 14;
            // After each row, a new page starts once fewer than 20 points remain at the bottom.
            // The new page has no title or header line, and rows resume at 24.
            if (y < page.Height.Point - 20)
            {
                continue;
            }

            page = doc.AddPage();
            gfx = XGraphics.FromPdfPage(page);
            y = 24;
        }

        doc.Save(path);
        doc.Close();
        return Task.FromResult(path);
    }

    private static string BuildPath(string baseFileName, string ext)
    {
        // Invalid file-name characters split the name and the pieces are rejoined with
        // underscores, e.g. "Q1/2024" becomes "Q1_2024". If nothing usable is left, the fixed
        // default name is used.
        var safe = string.Join("_", baseFileName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)).Trim();
        if (string.IsNullOrWhiteSpace(safe))
        {
            safe = "NetIncome_Export";
        }

        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Exports");
        Directory.CreateDirectory(dir);
        // Local time in yyyyMMdd_HHmmss form is appended before the extension, so exports with the
        // same base name made in different seconds get separate files.
        return Path.Combine(dir, $"{safe}_{DateTime.Now:yyyyMMdd_HHmmss}.{ext}");
    }

    /// <summary>
    /// Dates drop their time part. Decimals get thousands separators and two places in the current
    /// culture, other values use ToString, and null gives an empty cell.
    /// </summary>
    private static string FormatValue(object? value) =>
        value switch
        {
            null => string.Empty,
            DateTime dt => dt.ToString("yyyy-MM-dd"),
            decimal dec => dec.ToString("N2"),
            _ => value.ToString() ?? string.Empty
        };

    /// <summary>
    /// &amp; is replaced first so that the entities added by the later replacements are not escaped
    /// a second time.
    /// </summary>
    private static string EscapeXml(string value) =>
        value.Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal)
            .Replace("\"", "&quot;", StringComparison.Ordinal)
            .Replace("'", "&apos;", StringComparison.Ordinal);

    private static string EscapeCsv(string value)
    {
        // Only values containing a comma, a double quote or a line feed are quoted, with inner
        // quotes doubled, e.g. a"b becomes "a""b".
        if (!value.Contains(',') && !value.Contains('"') && !value.Contains('\n'))
        {
            return value;
        }

        return "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
    }
}

/*
 * Writes cashflow data to disk as CSV, SpreadsheetML XML or a paged PDF, and each export returns
 * the full path of the file it created. The two generic exports read T's public properties once,
 * write a header row of property names, then one row per item through FormatValue and a
 * format-specific escaper. The PDF export draws statement sections line by line with PdfSharp,
 * moving a vertical cursor down and adding pages as it goes. All three get their path from
 * BuildPath.
 */
namespace zendeDex.Services.Reports;

using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

public sealed class CashflowExportService
{
    public async Task<string> ExportCsvAsync<T>(IReadOnlyList<T> rows, string baseFileName, CancellationToken ct = default)
    {
        var path = BuildPath(baseFileName, "csv");
        var props = typeof(T).GetProperties();
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(p.Name))));
        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(FormatValue(p.GetValue(row))))));
        }

        // The whole CSV is built in memory first, so a cancellation during the row loop leaves no
        // file behind.
        await File.WriteAllTextAsync(path, sb.ToString(), ct);
        return path;
    }

    public async Task<string> ExportExcelAsync<T>(IReadOnlyList<T> rows, string baseFileName, CancellationToken ct = default)
    {
        var path = BuildPath(baseFileName, "xml");
        var props = typeof(T).GetProperties();
        // Passing false overwrites any existing file; a cancellation inside the row loop disposes
        // the writer and leaves a truncated file on disk.
        await using var writer = new StreamWriter(path, false, Encoding.UTF8);
        await writer.WriteLineAsync("<?xml version=\"1.0\"?>");
        await writer.WriteLineAsync("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\">");
        // Every cell is typed String, so numbers and dates land as already formatted text rather
        // than spreadsheet values.
        await writer.WriteLineAsync("<Worksheet ss:Name=\"Cashflow\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Table>");
        await writer.WriteLineAsync("<Row>");
        foreach (var prop in props)
            await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(prop.Name)}</Data></Cell>");
        await writer.WriteLineAsync("</Row>");
        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            await writer.WriteLineAsync("<Row>");
            foreach (var prop in props)
                await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(FormatValue(prop.GetValue(row)))}</Data></Cell>");
            await writer.WriteLineAsync("</Row>");
        }
        await writer.WriteLineAsync("</Table></Worksheet></Workbook>");
        return path;
    }

    public Task<string> ExportPdfAsync(
        string companyName,
        DateTime startDate,
        DateTime endDate,
        CashflowStatementData statement,
        IReadOnlyList<CashflowDetailRow> rows,
        string baseFileName,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        var path = BuildPath(baseFileName, "pdf");
        var document = new PdfDocument();
        var page = document.AddPage();
        var gfx = XGraphics.FromPdfPage(page);
        var titleFont = new XFont("Segoe UI", 13, XFontStyleEx.Bold);
        var bodyFont = new XFont("Segoe UI", 10, XFontStyleEx.Regular);
        var tableFont = new XFont("Segoe UI", 9, XFontStyleEx.Regular);

        // y is the top of the next line in points; each draw advances it by roughly that line's
        // height.
        double y = 24;
        gfx.DrawString($"{companyName} - Cashflow Statement", titleFont, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 24), XStringFormats.TopLeft);
        y += 22;
        gfx.DrawString($"{startDate:yyyy-MM-dd} to {endDate:yyyy-MM-dd}", bodyFont, XBrushes.DimGray, new XRect(20, y, page.Width.Point - 40, 18), XStringFormats.TopLeft);
        y += 24;

        foreach (var section in statement.Sections)
        {
            gfx.DrawString(section.SectionName, bodyFont, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 16), XStringFormats.TopLeft);
            y += 14;
            foreach (var row in section.Rows)
            {
                ct.ThrowIfCancellationRequested();
                gfx.DrawString($"{row.Label}: In {row.CashIn:N2} | Out {row.CashOut:N2} | Net {row.NetAmount:N2}", tableFont, XBrushes.Black, new XRect(28, y, page.Width.Point - 56, 14), XStringFormats.TopLeft);
                y += 13;
                // Only detail rows trigger a page break: once y passes 50 points above the bottom
                // edge, drawing restarts at 24 on a new page.
                if (y > page.Height.Point - 50)
                {
                    page = document.AddPage();
                    // An XGraphics draws onto a single page, so a new one is needed for each added
                    // page.
                    gfx = XGraphics.FromPdfPage(page);
                    y = 24;
                }
            }
            gfx.DrawString($"Net {section.SectionName}: {section.NetCashflow:N2}", bodyFont, XBrushes.Black, new XRect(28, y, page.Width.Point - 56, 16), XStringFormats.TopLeft);
            y += 18;
        }

        gfx.DrawString($"Ending Cash Balance: {statement.Summary.EndingCashBalance:N2}", bodyFont, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 16), XStringFormats.TopLeft);
        y += 16;
        // The detail rows contribute only their count; none of them is drawn.
        gfx.DrawString($"Detail rows exported: {rows.Count:N0}", tableFont, XBrushes.DimGray, new XRect(20, y, page.Width.Point - 40, 14), XStringFormats.TopLeft);

        document.Save(path);
        document.Close();
        // All work above runs synchronously, so the path is returned in an already completed task.
        return Task.FromResult(path);
    }

    private static string BuildPath(string baseFileName, string ext)
    {
        // Invalid characters split the name and the pieces are rejoined with underscores, empty
        // pieces dropped, so "Q1/North:Cash" becomes "Q1_North_Cash".
        var safeName = string.Join("_", baseFileName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)).Trim();
        if (string.IsNullOrWhiteSpace(safeName))
            safeName = "Cashflow";
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Exports");
        Directory.CreateDirectory(folder);
        // The second-resolution local timestamp keeps names apart only across different seconds.
        return Path.Combine(folder, $"{safeName}_{DateTime.Now:yyyyMMdd_HHmmss}.{ext}");
    }

    /// <summary>
    /// Dates drop their time part, decimals get two places with group separators in the current
    /// culture, and null becomes an empty string.
    /// </summary>
    private static string FormatValue(object? value)
        => value switch
        {
            DateTime dt => dt.ToString("yyyy-MM-dd"),
            decimal d => d.ToString("N2"),
            _ => value?.ToString() ?? string.Empty
        };

    private static string EscapeXml(string value)
        => value.Replace("&", "&amp;", StringComparison.Ordinal)
                .Replace("<", "&lt;", StringComparison.Ordinal)
                .Replace(">", "&gt;", StringComparison.Ordinal)
                .Replace("\"", "&quot;", StringComparison.Ordinal)
                .Replace("'", "&apos;", StringComparison.Ordinal);

    private static string EscapeCsv(string value)
        => value.Contains(',') || value.Contains('"') || value.Contains('\n')
            ? $"\"{value.Replace("\"", "\"\"", StringComparison.Ordinal)}\""
            : value;
}

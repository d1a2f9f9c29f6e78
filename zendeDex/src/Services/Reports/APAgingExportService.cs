/*
 * Writes accounts-payable aging data to new files under the user's Documents folder, in a
 * zendeDex/Exports subfolder. The CSV and XML spreadsheet exporters are generic. Each reads the
 * public properties of T once and writes a header row of property names. It then writes one row
 * per item, passing every value through FormatValue and then the format's escaper. The PDF
 * exporter instead draws a fixed summary layout from the report object and starts new pages by
 * hand as the vendor list grows. All three get their target from BuildPath, so two calls only
 * collide when they share a base name within the same second.
 */
using System.Reflection;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace zendeDex.Services.Reports;

public sealed class APAgingExportService
{
    /// <summary>
    /// Builds the whole text in memory and writes it with one call, so a cancellation while rows
    /// are being formatted leaves no file behind. The same props array drives the header and every
    /// row, which keeps the columns aligned.
    /// </summary>
    public async Task<string> ExportCsvAsync<T>(IReadOnlyList<T> rows, string baseFileName, CancellationToken ct = default)
    {
        var path = BuildPath(baseFileName, "csv");
        var props = typeof(T).GetProperties();
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(p.Name))));
        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            // Each value is formatted and then escaped. For example, a decimal 1234.5 becomes
            // 1,234.50 in a culture that groups with commas. Because that text contains a comma,
            // EscapeCsv wraps it in double quotes.
            sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(FormatValue(p.GetValue(row))))));
        }

        await File.WriteAllTextAsync(path, sb.ToString(), ct);
        return path;
    }

    public async Task<string> ExportExcelAsync<T>(IReadOnlyList<T> rows, string baseFileName, CancellationToken ct = default)
    {
        // Lightweight Excel-compatible XML worksheet export.
        var path = BuildPath(baseFileName, "xml");
        var props = typeof(T).GetProperties();
        // Unlike the CSV path, rows are streamed to disk as they are produced. A cancellation
        // mid-loop therefore leaves a partly written file without the closing tags.
        await using var writer = new StreamWriter(path, false, Encoding.UTF8);
        await writer.WriteLineAsync("<?xml version=\"1.0\"?>");
        await writer.WriteLineAsync("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\">");
        await writer.WriteLineAsync("<Worksheet ss:Name=\"APAging\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Table>");
        await writer.WriteLineAsync("<Row>");
        foreach (var p in props)
            await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(p.Name)}</Data></Cell>");
        await writer.WriteLineAsync("</Row>");
        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            await writer.WriteLineAsync("<Row>");
            foreach (var p in props)
                await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(FormatValue(p.GetValue(row)))}</Data></Cell>");
            await writer.WriteLineAsync("</Row>");
        }
        await writer.WriteLineAsync("</Table></Worksheet></Workbook>");
        return path;
    }

    /// <summary>
    /// Drawing and saving run synchronously on the calling thread, and the result is wrapped in a
    /// completed task. Cancellation is checked only before starting and between vendor rows.
    /// </summary>
    public Task<string> ExportPdfAsync(
        string companyName,
        DateTime startDate,
        DateTime endDate,
        APAgingReportData report,
        IReadOnlyList<APAgingDetailRow> detailRows,
        string baseFileName,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        var path = BuildPath(baseFileName, "pdf");
        var document = new PdfDocument();
        var page = document.AddPage();
        var gfx = XGraphics.FromPdfPage(page);
        var title = new XFont("Segoe UI", 13, XFontStyleEx.Bold);
        var header = new XFont("Segoe UI", 10);
        var row = new XFont("Segoe UI", 9);
        // y is the top edge of the next line, in points from the top of the page. Each draw is
        // followed by a fixed step: 22, 20, 18 and 14 for the heading lines, then 13 per vendor.
        double y = 24;
        gfx.DrawString($"{companyName} - AP Aging (30/60/90)", title, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 24), XStringFormats.TopLeft);
        y += 22;
        gfx.DrawString($"{startDate:yyyy-MM-dd} to {endDate:yyyy-MM-dd}", header, XBrushes.DimGray, new XRect(20, y, page.Width.Point - 40, 18), XStringFormats.TopLeft);
        y += 20;
        gfx.DrawString($"Outstanding: {report.Summary.TotalOutstandingAp:N2} | Overdue: {report.Summary.TotalOverdue:N2} | 90+ Days: {report.Summary.BillsOver90Days:N2}", row, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 16), XStringFormats.TopLeft);
        y += 18;
        gfx.DrawString("Vendors", header, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 16), XStringFormats.TopLeft);
        y += 14;
        foreach (var v in report.VendorRows)
        {
            ct.ThrowIfCancellationRequested();
            gfx.DrawString($"{v.Vendor}: Cur {v.Current0To30:N2}, 31-60 {v.Days31To60:N2}, 61-90 {v.Days61To90:N2}, 90+ {v.Days90Plus:N2}, Total {v.TotalBalance:N2}", row, XBrushes.Black, new XRect(24, y, page.Width.Point - 48, 14), XStringFormats.TopLeft);
            y += 13;
            // The check runs after a row is drawn. On a page 792 points tall, a new page starts
            // once y exceeds 742, and drawing resumes at y = 24. The title and heading lines are
            // not repeated on later pages.
            if (y > page.Height.Point - 50)
            {
                page = document.AddPage();
                gfx = XGraphics.FromPdfPage(page);
                y = 24;
            }
        }

        y += 4;
        // Only the count of detail rows is printed, not the rows themselves. It lands on whichever
        // page the vendor loop ended on.
        gfx.DrawString($"Detail rows exported: {detailRows.Count:N0}", row, XBrushes.DimGray, new XRect(20, y, page.Width.Point - 40, 14), XStringFormats.TopLeft);

        document.Save(path);
        document.Close();
        return Task.FromResult(path);
    }

    private static string BuildPath(string baseFileName, string ext)
    {
        // Splitting on invalid file-name characters and rejoining with underscores turns each run
        // of them into one underscore and drops them at the ends. For example, "AP/Aging//Q1"
        // becomes "AP_Aging_Q1". Which characters count as invalid depends on the operating
        // system.
        var safe = string.Join("_", baseFileName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)).Trim();
        // Covers input that was empty, whitespace, or made only of invalid characters.
        if (string.IsNullOrWhiteSpace(safe))
            safe = "APAging";
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Exports");
        Directory.CreateDirectory(dir);
        // Local time to the second is appended, giving names like Vendors_yyyyMMdd_HHmmss.csv. A
        // second call with the same base name in the same second overwrites the first file.
        return Path.Combine(dir, $"{safe}_{DateTime.Now:yyyyMMdd_HHmmss}.{ext}");
    }

    private static string FormatValue(object? value)
    {
        // DateTime? properties box to either a DateTime or null, so they reach the first two arms.
        // Decimals use the current culture's N2 format, and everything else uses its own ToString.
        return value switch
        {
            null => string.Empty,
            DateTime d => d.ToString("yyyy-MM-dd"),
            decimal m => m.ToString("N2"),
            _ => value.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// &amp; must be replaced first. If it ran later, the &amp;lt; produced by an earlier step
    /// would become &amp;amp;lt;.
    /// </summary>
    private static string EscapeXml(string value) =>
        value.Replace("&", "&amp;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;")
            .Replace("\"", "&quot;")
            .Replace("'", "&apos;");

    private static string EscapeCsv(string value)
    {
        // A field is quoted only when it holds a comma, a double quote or a line feed, and
        // embedded quotes are doubled. For example, say "hi" becomes "say ""hi""" with outer
        // quotes.
        if (!value.Contains(',') && !value.Contains('"') && !value.Contains('\n'))
            return value;
        return $"\"{value.Replace("\"", "\"\"")}\"";
    }
}

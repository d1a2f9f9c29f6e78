/*
 * Writes a list of rows to a timestamped file in a zendeDex/Exports folder under the user's
 * Documents folder, and returns that file's full path. The CSV and spreadsheet exports read the
 * row type's public properties by reflection, and both use FormatValue so values look the same in
 * each. The PDF export draws one text line per row with PdfSharp. Every export first calls
 * BuildPath and checks for cancellation before each row.
 */
using System.Reflection;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace zendeDex.Services.AR;

public sealed class ARExportService
{
    public async Task<string> ExportCsvAsync<T>(
        IReadOnlyList<T> rows,
        string baseFileName,
        CancellationToken ct = default)
    {
        var path = BuildPath(baseFileName, "csv");
        // The same props array drives the header and every row, so the columns stay aligned.
        var props = typeof(T).GetProperties();
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(p.Name))));

        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            // Values are formatted before they are escaped; for example, 1234.5m becomes 1,234.50
            // under a culture that groups with commas, and so gets quoted.
            sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(FormatValue(p.GetValue(row))))));
        }

        // The text is built fully in memory and written once, so a cancellation inside the loop
        // leaves no file.
        await File.WriteAllTextAsync(path, sb.ToString(), ct);
        return path;
    }

    public async Task<string> ExportExcelAsync<T>(
        IReadOnlyList<T> rows,
        string baseFileName,
        CancellationToken ct = default)
    {
        // The output is a SpreadsheetML workbook with an .xml extension, and every cell is typed
        // String, so numbers stay as formatted text.
        var path = BuildPath(baseFileName, "xml");
        var props = typeof(T).GetProperties();

        // await using flushes and closes the file both on return and on an exception.
        await using var writer = new StreamWriter(path, false, Encoding.UTF8);
        await writer.WriteLineAsync("<?xml version=\"1.0\"?>");
        await writer.WriteLineAsync("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\">");
        await writer.WriteLineAsync("<Worksheet ss:Name=\"AR\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Table>");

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

    public Task<string> ExportPdfAsync(
        string companyName,
        DateTime startDate,
        DateTime endDate,
        IReadOnlyList<ARInvoiceDetailRow> rows,
        string title,
        string baseFileName,
        CancellationToken ct = default)
    {
        // The work runs synchronously, and the result is wrapped with Task.FromResult.
        ct.ThrowIfCancellationRequested();
        var path = BuildPath(baseFileName, "pdf");

        var document = new PdfDocument();
        var page = document.AddPage();
        var gfx = XGraphics.FromPdfPage(page);
        var f1 = new XFont("Segoe UI", 13, XFontStyleEx.Bold);
        var f2 = new XFont("Segoe UI", 9);

        // y is the top offset in points; the title and date lines each advance it by 20.
        double y = 24;
        gfx.DrawString($"{companyName} - {title}", f1, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 22), XStringFormats.TopLeft);
        y += 20;
        gfx.DrawString($"{startDate:yyyy-MM-dd} to {endDate:yyyy-MM-dd}", f2, XBrushes.DimGray, new XRect(20, y, page.Width.Point - 40, 16), XStringFormats.TopLeft);
        y += 20;

        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            gfx.DrawString($"{row.DueDate:yyyy-MM-dd} | {row.Customer} | {row.AgingBucket} | Balance {row.BalanceRemaining:N2}",
                f2, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 14), XStringFormats.TopLeft);
            y += 13;
            // Each row advances 13 points, and once y passes 40 points above the page bottom, a
            // new page starts at y = 24 without repeating the title.
            if (y > page.Height.Point - 40)
            {
                page = document.AddPage();
                gfx = XGraphics.FromPdfPage(page);
                y = 24;
            }
        }

        document.Save(path);
        document.Close();
        return Task.FromResult(path);
    }

    private static string BuildPath(string baseFileName, string ext)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // RemoveEmptyEntries collapses runs of invalid characters, so on Windows "Jan/:AR" becomes
        // "Jan_AR".
        var safe = string.Join("_", baseFileName.Split(invalid, StringSplitOptions.RemoveEmptyEntries)).Trim();
        // A name made only of invalid characters or whitespace falls back to "AR".
        if (string.IsNullOrWhiteSpace(safe))
            safe = "AR";

        var exportDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex", "Exports");
        Directory.CreateDirectory(exportDir);
        // The timestamp has one-second resolution, so two exports of the same name within a second
        // target the same path.
        return Path.Combine(exportDir, $"{safe}_{DateTime.Now:yyyyMMdd_HHmmss}.{ext}");
    }

    /// <summary>
    /// Dates drop the time of day, decimals use the current culture's N2 format, and null becomes
    /// an empty string.
    /// </summary>
    private static string FormatValue(object? value) =>
        value switch
        {
            DateTime d => d.ToString("yyyy-MM-dd"),
            decimal d => d.ToString("N2"),
            _ => value?.ToString() ?? string.Empty
        };

    private static string EscapeXml(string value) =>
        value.Replace("&", "&amp;")
             .Replace("<", "&lt;")
             .Replace(">", "&gt;")
             .Replace("\"", "&quot;")
             .Replace("'", "&apos;");

    private static string EscapeCsv(string value)
    {
        // Quoting applies only to values with a comma, quote or newline; for example, say "hi"
        // becomes "say ""hi""" wrapped in quotes.
        if (!value.Contains(',') && !value.Contains('"') && !value.Contains('\n'))
            return value;

        return "\"" + value.Replace("\"", "\"\"") + "\"";
    }
}

/*
 * Exports profit-and-loss data in three formats and returns the full path of each file it writes.
 * The CSV and spreadsheet methods are generic: they read the public properties of the row type by
 * reflection, so each property becomes a column and each row becomes a line. The PDF method draws
 * a fixed statement layout from section and summary data. All three share BuildPath for a
 * timestamped file name, and the tabular formats share FormatValue for turning cell values into
 * text before format-specific escaping.
 */
using System.Reflection;
using System.Text;

namespace zendeDex.Services.Reports;

/// <summary>
/// Writes profit-and-loss exports into a Desktop "zendeDex/Exports" folder and returns the full
/// path of the file written.
/// </summary>
public sealed class ProfitAndLossExportService
{
    /// <summary>
    /// Builds the whole file in memory and writes it in one call, so no file is created if
    /// cancellation is requested while rows are being formatted.
    /// </summary>
    public async Task<string> ExportCsvAsync<T>(
        IReadOnlyList<T> rows,
        string baseFileName,
        CancellationToken ct = default)
    {
        var path = BuildPath(baseFileName, "csv");
        // Column order is the order GetProperties returns, and the header row and every data row
        // use the same array, so cells stay aligned with their headers.
        var props = typeof(T).GetProperties();
        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(p.Name))));
        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            // For example, a decimal of 1234.5 formats as 1,234.50 in a culture that groups with
            // commas, so EscapeCsv wraps it in quotes to keep it in one column.
            sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(FormatValue(p.GetValue(row))))));
        }

        await File.WriteAllTextAsync(path, sb.ToString(), ct);
        return path;
    }

    /// <summary>
    /// Writes SpreadsheetML XML row by row to a .xml file rather than building the content in
    /// memory, and types every cell as String.
    /// </summary>
    public async Task<string> ExportExcelAsync<T>(
        IReadOnlyList<T> rows,
        string baseFileName,
        CancellationToken ct = default)
    {
        var path = BuildPath(baseFileName, "xml");
        var props = typeof(T).GetProperties();

        // Passing false replaces any existing file at the path, and await using disposes the
        // writer, which flushes it, before the returned task completes.
        await using var writer = new StreamWriter(path, false, Encoding.UTF8);
        await writer.WriteLineAsync("<?xml version=\"1.0\"?>");
        await writer.WriteLineAsync("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\">");
        await writer.WriteLineAsync("<Worksheet ss:Name=\"ProfitLoss\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Table>");
        await writer.WriteLineAsync("<Row>");
        foreach (var prop in props)
        {
            await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(prop.Name)}</Data></Cell>");
        }
        await writer.WriteLineAsync("</Row>");

        foreach (var row in rows)
        {
            ct.ThrowIfCancellationRequested();
            await writer.WriteLineAsync("<Row>");
            foreach (var prop in props)
            {
                // Values pass through FormatValue before EscapeXml, so numbers and dates reach the
                // sheet as already-formatted text, not as numeric cells.
                await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(FormatValue(prop.GetValue(row)))}</Data></Cell>");
            }
            await writer.WriteLineAsync("</Row>");
        }

        await writer.WriteLineAsync("</Table></Worksheet></Workbook>");
        return path;
    }

    /// <summary>
    /// Does its work synchronously and returns a completed task. The rows list is only counted, and
    /// only the statement's sections and summary are drawn.
    /// </summary>
    public Task<string> ExportPdfAsync(
        string companyName,
        DateTime startDate,
        DateTime endDate,
        ProfitAndLossStatementData statement,
        IReadOnlyList<ProfitAndLossDetailRow> rows,
        string baseFileName,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        var path = BuildPath(baseFileName, "pdf");

        var document = new PdfSharp.Pdf.PdfDocument();
        var page = document.AddPage();
        var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);

        var titleFont = new PdfSharp.Drawing.XFont("Segoe UI", 14, PdfSharp.Drawing.XFontStyleEx.Bold);
        var normalFont = new PdfSharp.Drawing.XFont("Segoe UI", 10);
        var smallFont = new PdfSharp.Drawing.XFont("Segoe UI", 9);

        // The vertical cursor starts at 24 points, then moves 22 points after the title and 24
        // after the date range, so the first section heading is drawn at 70.
        var y = 24d;
        gfx.DrawString($"{companyName} - Profit & Loss Statement", titleFont,
            PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(20, y, page.Width.Point - 40, 24),
            PdfSharp.Drawing.XStringFormats.TopLeft);
        y += 22;

        gfx.DrawString($"{startDate:yyyy-MM-dd} to {endDate:yyyy-MM-dd}", normalFont,
            PdfSharp.Drawing.XBrushes.DimGray, new PdfSharp.Drawing.XRect(20, y, page.Width.Point - 40, 18),
            PdfSharp.Drawing.XStringFormats.TopLeft);
        y += 24;

        foreach (var section in statement.Sections)
        {
            gfx.DrawString(section.SectionName, normalFont, PdfSharp.Drawing.XBrushes.Black,
                new PdfSharp.Drawing.XRect(20, y, page.Width.Point - 40, 16), PdfSharp.Drawing.XStringFormats.TopLeft);
            y += 14;

            // Only the first 12 category rows of each section are drawn, while the subtotal comes
            // from the section as given and is not recomputed from the drawn rows.
            foreach (var line in section.Rows.Take(12))
            {
                ct.ThrowIfCancellationRequested();
                // A new page starts once the cursor passes 80 points above the bottom edge. The
                // new graphics object replaces the old one, so later drawing goes to the new page.
                if (y > page.Height.Point - 80)
                {
                    page = document.AddPage();
                    gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                    y = 24;
                }
                gfx.DrawString($"{line.Category}: {line.Amount:N2}", smallFont, PdfSharp.Drawing.XBrushes.Black,
                    new PdfSharp.Drawing.XRect(28, y, page.Width.Point - 56, 14), PdfSharp.Drawing.XStringFormats.TopLeft);
                y += 13;
            }

            if (y > page.Height.Point - 80)
            {
                page = document.AddPage();
                gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                y = 24;
            }
            gfx.DrawString($"Subtotal: {section.Subtotal:N2}", normalFont, PdfSharp.Drawing.XBrushes.Black,
                new PdfSharp.Drawing.XRect(28, y, page.Width.Point - 56, 16), PdfSharp.Drawing.XStringFormats.TopLeft);
            y += 18;

            // The page-break check also runs after each section, so the next section starts on a
            // new page when the current one is near the bottom margin.
            if (y > page.Height.Point - 80)
            {
                page = document.AddPage();
                gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                y = 24;
            }
        }

        // The break check at the end of each section leaves at least 80 points, enough for these
        // two lines at y and y+20, so they need no check of their own.
        gfx.DrawString($"Net Profit: {statement.Summary.NetProfit:N2} ({statement.Summary.NetMarginPercent:N2}%)", normalFont,
            PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(20, y, page.Width.Point - 40, 18),
            PdfSharp.Drawing.XStringFormats.TopLeft);
        y += 20;
        gfx.DrawString($"Detail rows exported: {rows.Count:N0}", smallFont, PdfSharp.Drawing.XBrushes.DimGray,
            new PdfSharp.Drawing.XRect(20, y, page.Width.Point - 40, 14), PdfSharp.Drawing.XStringFormats.TopLeft);

        document.Save(path);
        document.Close();
        return Task.FromResult(path);
    }

    private static string BuildPath(string baseFileName, string ext)
    {
        // Splits on characters that are invalid in file names and joins the pieces with
        // underscores, so "Q1/Q2" becomes "Q1_Q2". A name that is empty or only whitespace after
        // cleaning falls back to ProfitLoss.
        var safeName = string.Join("_", baseFileName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)).Trim();
        if (string.IsNullOrWhiteSpace(safeName)) safeName = "ProfitLoss";

        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "zendeDex", "Exports");
        Directory.CreateDirectory(folder);
        // The timestamp has one-second resolution, so two exports with the same name and format in
        // the same second get the same path and the later one replaces the earlier.
        return Path.Combine(folder, $"{safeName}_{DateTime.Now:yyyyMMdd_HHmmss}.{ext}");
    }

    /// <summary>
    /// Dates drop their time part and decimals get two places with the current culture's grouping.
    /// Null becomes an empty cell, and other values use their own ToString.
    /// </summary>
    private static string FormatValue(object? value) => value switch
    {
        null => string.Empty,
        DateTime d => d.ToString("yyyy-MM-dd"),
        decimal m => m.ToString("N2"),
        _ => value.ToString() ?? string.Empty
    };

    private static string EscapeXml(string value)
    {
        return value
            .Replace("&", "&amp;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;")
            .Replace("\"", "&quot;")
            .Replace("'", "&apos;");
    }

    private static string EscapeCsv(string value)
    {
        // A value is quoted only if it contains a comma, a double quote or a newline, and inner
        // quotes are doubled, so a"b becomes "a""b".
        if (!value.Contains(',') && !value.Contains('"') && !value.Contains('\n'))
            return value;
        return "\"" + value.Replace("\"", "\"\"") + "\"";
    }
}

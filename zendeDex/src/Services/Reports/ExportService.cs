/*
 * Turns a ReportDataTable into a file on disk as comma-separated text, a SpreadsheetML 2003 XML
 * workbook, or a paginated PDF drawn with PdfSharp. Each export method first sends the requested
 * path through EnsurePath, which picks a default location, adds the extension and creates the
 * folder. It then writes the rows cell by cell following the column list and returns the final
 * path. The PDF layout puts a header card, watermark and footer on every page, a bar-chart
 * snapshot on the first page, and a table header on each page. If that drawing throws, the same
 * path is rewritten with a plain one-line-per-row layout.
 */
using System.Text;
using System.Globalization;
using System.Xml;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace zendeDex.Services.Reports;

/// <summary>
/// Holds no fields; every method works only on its arguments.
/// </summary>
public sealed class ExportService
{
    /// <summary>
    /// The whole file is built in memory before one write. A cell missing from a row becomes an
    /// empty field, so every line has one field per column. The token is only passed to the final
    /// write and is not checked while rows are built.
    /// </summary>
    public async Task<string> ExportCsvAsync(ReportDataTable table, string outputPath, CancellationToken cancellationToken = default)
    {
        var path = EnsurePath(outputPath, ".csv");
        var builder = new StringBuilder();
        // Header names go through the same escaping as data, so a column name containing a comma
        // stays one field.
        builder.AppendLine(string.Join(",", table.Columns.Select(EscapeCsv)));
        foreach (var row in table.Rows)
        {
            builder.AppendLine(string.Join(",", table.Columns.Select(c => EscapeCsv(row.GetValueOrDefault(c, string.Empty)))));
        }

        await File.WriteAllTextAsync(path, builder.ToString(), cancellationToken);
        return path;
    }

    /// <summary>
    /// Writes the SpreadsheetML 2003 XML tree (Workbook, Worksheet, Table, Row, Cell) rather than a
    /// binary workbook, hence the .xml extension. Every cell, numbers included, is typed String.
    /// </summary>
    public async Task<string> ExportExcelAsync(ReportDataTable table, string outputPath, CancellationToken cancellationToken = default)
    {
        var path = EnsurePath(outputPath, ".xml");

        // Declaration order matters: at end of scope the writer is disposed before the file
        // stream, so it flushes into a stream that is still open.
        await using var fs = File.Create(path);
        await using var writer = XmlWriter.Create(
            fs,
            new XmlWriterSettings
            {
                Async = true,
                Indent = true,
                Encoding = Encoding.UTF8
            });

        await writer.WriteStartDocumentAsync();
        await writer.WriteStartElementAsync(null, "Workbook", "urn:schemas-microsoft-com:office:spreadsheet");
        await writer.WriteStartElementAsync(null, "Worksheet", "urn:schemas-microsoft-com:office:spreadsheet");
        // The ss prefix is bound to the same namespace URI the elements use as their default, so
        // the attribute belongs to the spreadsheet schema.
        await writer.WriteAttributeStringAsync("ss", "Name", "urn:schemas-microsoft-com:office:spreadsheet", "Report");

        await writer.WriteStartElementAsync(null, "Table", "urn:schemas-microsoft-com:office:spreadsheet");

        await writer.WriteStartElementAsync(null, "Row", "urn:schemas-microsoft-com:office:spreadsheet");
        foreach (var header in table.Columns)
        {
            await WriteCellAsync(writer, header, "String");
        }
        await writer.WriteEndElementAsync();

        foreach (var row in table.Rows)
        {
            // Cancellation is checked once per row; a cancelled export leaves the rows written so
            // far in the file at the path.
            cancellationToken.ThrowIfCancellationRequested();
            await writer.WriteStartElementAsync(null, "Row", "urn:schemas-microsoft-com:office:spreadsheet");
            foreach (var header in table.Columns)
            {
                await WriteCellAsync(writer, row.GetValueOrDefault(header, string.Empty), "String");
            }
            await writer.WriteEndElementAsync();
        }

        await writer.WriteEndElementAsync(); // Table
        await writer.WriteEndElementAsync(); // Worksheet
        await writer.WriteEndElementAsync(); // Workbook
        await writer.WriteEndDocumentAsync();
        await writer.FlushAsync();

        return path;
    }

    /// <summary>
    /// Synchronous despite the Task return: drawing and saving run on the caller's thread and the
    /// path is wrapped with Task.FromResult. Any exception in the try block, cancellation included,
    /// is caught and the legacy layout is written to the same path; a caught cancellation reaches
    /// the legacy writer with the same token, which throws again at its first row check.
    /// </summary>
    public Task<string> ExportPdfAsync(ReportDataTable table, string outputPath, CancellationToken cancellationToken = default)
    {
        var path = EnsurePath(outputPath, ".pdf");
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var document = new PdfDocument();
            var headingFont = new XFont("Segoe UI", 15, XFontStyleEx.Bold);
            var subHeadingFont = new XFont("Segoe UI", 9, XFontStyleEx.Regular);
            var tableHeaderFont = new XFont("Segoe UI", 8, XFontStyleEx.Bold);
            var tableRowFont = new XFont("Segoe UI", 8, XFontStyleEx.Regular);
            var footerFont = new XFont("Segoe UI", 7, XFontStyleEx.Regular);
            var watermarkFont = new XFont("Segoe UI", 42, XFontStyleEx.Bold);

            // The PDF table is capped at the first 8 columns. With no columns a single "Message"
            // column is used, whose cells come out empty unless rows carry that key.
            var columns = table.Columns.Count == 0 ? new List<string> { "Message" } : table.Columns.Take(8).ToList();
            const double margin = 24;
            var pageNumber = 1;

            var page = document.AddPage();
            var gfx = XGraphics.FromPdfPage(page);
            // The header card fills the top of the page and returns 82, the y where content
            // starts.
            var y = DrawPageHeader(gfx, page, table, headingFont, subHeadingFont);
            // The watermark is drawn before the rows, so rows paint over it.
            DrawWatermark(gfx, page, table.ConfidentialityLabel, watermarkFont);
            DrawFooter(gfx, page, footerFont, pageNumber);

            // The chart appears only on the first page; later pages go straight from header to
            // table header.
            y = DrawChartSection(gfx, page, table, y, margin, subHeadingFont, tableRowFont);
            y = DrawTableHeader(gfx, page, columns, y, margin, tableHeaderFont);
            // Columns share the width equally: on a page 595 points wide with 8 columns, (595 −
            // 48) / 8 ≈ 68.4 points each. This matches DrawTableHeader's computation, so cells
            // line up under their headings.
            var columnWidth = (page.Width.Point - (margin * 2)) / columns.Count;

            foreach (var row in table.Rows)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Checked before each 14-point row. Once y passes 32 points above the bottom edge,
                // a new page gets its own header, watermark, footer and table header, which keeps
                // rows above the footer rule at height − 20.
                if (y > page.Height.Point - 32)
                {
                    pageNumber++;
                    page = document.AddPage();
                    gfx = XGraphics.FromPdfPage(page);
                    y = DrawPageHeader(gfx, page, table, headingFont, subHeadingFont);
                    DrawWatermark(gfx, page, table.ConfidentialityLabel, watermarkFont);
                    DrawFooter(gfx, page, footerFont, pageNumber);

                    y = DrawTableHeader(gfx, page, columns, y, margin, tableHeaderFont);
                }

                for (var i = 0; i < columns.Count; i++)
                {
                    var column = columns[i];
                    var cell = row.GetValueOrDefault(column, string.Empty);
                    // Cells are cut to 24 characters: 23 plus an ellipsis.
                    var text = TruncateText(cell, 24);
                    var x = margin + (i * columnWidth);
                    var brush = i % 2 == 0 ? XBrushes.Black : XBrushes.DarkSlateGray;
                    gfx.DrawString(text, tableRowFont, brush, new XRect(x + 2, y, columnWidth - 4, 12), XStringFormats.TopLeft);
                }

                y += 14;
            }

            document.Save(path);
            return Task.FromResult(path);
        }
        catch
        {
            // An exception thrown by the fallback writer is not caught here.
            ExportPdfLegacy(table, path, cancellationToken);
            return Task.FromResult(path);
        }
    }

    /// <summary>
    /// Plain layout: title, footer, a " | "-joined header line, then one monospaced line per row
    /// with every column and no truncation. When y passes 20 points above the bottom, a new page
    /// starts at y = 20 with only a footer; the header line is not repeated.
    /// </summary>
    private static void ExportPdfLegacy(ReportDataTable table, string path, CancellationToken cancellationToken)
    {
        var document = new PdfDocument();
        var page = document.AddPage();
        var gfx = XGraphics.FromPdfPage(page);
        var titleFont = new XFont("Segoe UI", 13, XFontStyleEx.Bold);
        var rowFont = new XFont("Consolas", 8, XFontStyleEx.Regular);
        var footerFont = new XFont("Segoe UI", 7, XFontStyleEx.Regular);

        var pageNumber = 1;

        double y = 24;
        gfx.DrawString(
            string.IsNullOrWhiteSpace(table.ReportTitle) ? "Report" : table.ReportTitle,
            titleFont,
            XBrushes.Black,
            new XPoint(20, y));
        DrawFooter(gfx, page, footerFont, pageNumber);
        y += 20;

        // Unlike the main layout, all columns are kept.
        var columns = table.Columns.Count == 0 ? new[] { "Message" } : table.Columns;
        var header = string.Join(" | ", columns);
        gfx.DrawString(header, rowFont, XBrushes.DarkSlateGray, new XPoint(20, y));
        y += 14;

        foreach (var row in table.Rows)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var line = string.Join(" | ", columns.Select(c => row.GetValueOrDefault(c, string.Empty)));
            if (y > page.Height.Point - 20)
            {
                pageNumber++;
                page = document.AddPage();
                gfx = XGraphics.FromPdfPage(page);
                DrawFooter(gfx, page, footerFont, pageNumber);
                y = 20;
            }

            gfx.DrawString(line, rowFont, XBrushes.Black, new XPoint(20, y));
            y += 11;
        }

        document.Save(path);
    }

    /// <summary>
    /// The footer band sits near the bottom: a light grey rule at height − 20 and two strings in
    /// the same rectangle, one centered and one right-aligned page number. Both PDF layouts keep
    /// their content above this band.
    /// </summary>
    private static void DrawFooter(XGraphics gfx, PdfPage page, XFont footerFont, int pageNumber)
    {
        var y = page.Height.Point - 14;
        gfx.DrawLine(new XPen(XColor.FromArgb(220, 220, 220), 0.6), 24, y - 6, page.Width.Point - 24, y - 6);
        gfx.DrawString(
            "Generated by brameTiaTech, LLC (zendeDex) | brameTiaTech.example",
            footerFont,
            XBrushes.Gray,
            new XRect(24, y - 2, page.Width.Point - 48, 10),
            XStringFormats.TopCenter);
        gfx.DrawString(
            $"Page {pageNumber}",
            footerFont,
            XBrushes.Gray,
            new XRect(24, y - 2, page.Width.Point - 48, 10),
            XStringFormats.TopRight);
    }

    /// <summary>
    /// Returns the y for the next content. A blank title shows "Report", a missing company or
    /// period reads "N/A", and an unset GeneratedAtLocal (default DateTime) is replaced with the
    /// current local time. The card spans x 20 to page width − 20.
    /// </summary>
    private static double DrawPageHeader(
        XGraphics gfx,
        PdfPage page,
        ReportDataTable table,
        XFont titleFont,
        XFont metaFont)
    {
        const double margin = 24;
        const double topY = margin;
        const double cardY = topY - 8;
        var card = new XSolidBrush(XColor.FromArgb(240, 247, 255));
        gfx.DrawRoundedRectangle(card, 20, cardY, page.Width.Point - 48 + 8, 54, 8, 8);
        gfx.DrawString(
            string.IsNullOrWhiteSpace(table.ReportTitle) ? "Report" : table.ReportTitle,
            titleFont,
            XBrushes.Black,
            new XPoint(margin, topY + 10));

        var line1 = string.IsNullOrWhiteSpace(table.CompanyName) ? "Company: N/A" : $"Company: {table.CompanyName}";
        var line2 = string.IsNullOrWhiteSpace(table.ReportPeriodLabel) ? "Period: N/A" : table.ReportPeriodLabel;
        var line3 = $"Generated: {(table.GeneratedAtLocal == default ? DateTime.Now : table.GeneratedAtLocal):yyyy-MM-dd HH:mm:ss}";

        gfx.DrawString(line1, metaFont, XBrushes.DarkSlateGray, new XPoint(margin, topY + 28));
        // The period shares the company line's baseline, 190 points to its right.
        gfx.DrawString(line2, metaFont, XBrushes.DarkSlateGray, new XPoint(margin + 190, topY + 28));
        gfx.DrawString(line3, metaFont, XBrushes.DarkSlateGray, new XPoint(margin, topY + 42));

        return topY + 58;
    }

    /// <summary>
    /// Does nothing when the label is blank. The origin moves to the page center and the text is
    /// rotated by −28 degrees, starting 220 points left of center. An alpha of 24 out of 255 keeps
    /// it faint. Saving and restoring the state keeps the rotation from affecting later drawing on
    /// the page.
    /// </summary>
    private static void DrawWatermark(
        XGraphics gfx,
        PdfPage page,
        string watermarkText,
        XFont watermarkFont)
    {
        if (string.IsNullOrWhiteSpace(watermarkText))
        {
            return;
        }

        var state = gfx.Save();
        gfx.TranslateTransform(page.Width.Point / 2, page.Height.Point / 2);
        gfx.RotateTransform(-28);
        gfx.DrawString(
            watermarkText,
            watermarkFont,
            new XSolidBrush(XColor.FromArgb(24, 220, 38, 38)),
            new XPoint(-220, 0));
        gfx.Restore(state);
    }

    /// <summary>
    /// Draws up to 6 bars from BuildChartRows, which supplies up to 8, and returns the y below
    /// them. With no chart data nothing is drawn and y is returned unchanged. Bars scale to the
    /// largest value: with a max of 200 and a value of 50, the bar is 50 / 200 × 280 = 70 points.
    /// </summary>
    private static double DrawChartSection(
        XGraphics gfx,
        PdfPage page,
        ReportDataTable table,
        double y,
        double margin,
        XFont metaFont,
        XFont valueFont)
    {
        var chartRows = BuildChartRows(table);
        if (chartRows.Count == 0)
        {
            return y;
        }

        var labelX = margin;
        var barX = margin + 88;
        const double barMaxWidth = 280;

        gfx.DrawString("Data Snapshot", metaFont, XBrushes.DimGray, new XPoint(margin, y + 2));
        y += 10;

        // Rows arrive sorted in descending order, so the first bar is the maximum and is drawn at
        // the full 280 points.
        var max = chartRows.Max(x => x.Value);
        foreach (var row in chartRows.Take(6))
        {
            var width = max <= 0 ? 0 : (double)(row.Value / max) * barMaxWidth;
            gfx.DrawString(TruncateText(row.Label, 18), valueFont, XBrushes.Black, new XPoint(labelX, y + 10));
            gfx.DrawRectangle(new XSolidBrush(XColor.FromArgb(69, 149, 255)), barX, y + 2, width, 8);
            gfx.DrawString(row.Value.ToString("N2"), valueFont, XBrushes.DarkSlateGray, new XPoint(barX + barMaxWidth + 6, y + 10));
            y += 14;
        }

        return y + 6;
    }

    /// <summary>
    /// Picks a value column and a label column and parses each row's value. Rows with a zero,
    /// negative or unparseable value are dropped; the rest are summed by label and the 8 largest
    /// totals kept. Example: (East, 100), (West, 40), (East, 20) give East 120, then West 40.
    /// </summary>
    private static List<(string Label, decimal Value)> BuildChartRows(ReportDataTable table)
    {
        var result = new List<(string Label, decimal Value)>();
        if (table.Rows.Count == 0 || table.Columns.Count == 0)
        {
            return result;
        }

        var valueColumn = ResolveValueColumn(table.Columns);
        if (string.IsNullOrWhiteSpace(valueColumn))
        {
            return result;
        }

        // The label column is the first column whose name differs from the value column, ignoring
        // case; in a single-column table it is the value column itself.
        var dimension = table.Columns.FirstOrDefault(c => !string.Equals(c, valueColumn, StringComparison.OrdinalIgnoreCase))
                        ?? table.Columns[0];

        return table.Rows
            .Select(r => new
            {
                Label = r.GetValueOrDefault(dimension, "(Blank)"),
                Value = ParseDecimal(r.GetValueOrDefault(valueColumn, "0"))
            })
            .Where(x => x.Value > 0)
            .GroupBy(x => x.Label)
            .Select(g => (g.Key, g.Sum(x => x.Value)))
            .OrderByDescending(x => x.Item2)
            .Take(8)
            .ToList();
    }

    /// <summary>
    /// Priority follows the keywords, not the column order: each keyword is matched as a
    /// case-insensitive substring against all columns before the next keyword is tried. With "Net
    /// Pay" before "Gross Pay", "Gross Pay" wins. If nothing matches, the first column is used.
    /// </summary>
    private static string ResolveValueColumn(IReadOnlyList<string> columns)
    {
        var preferred = new[] { "Gross", "Net", "Tax", "Amount", "Total", "Wages", "Liability" };
        foreach (var key in preferred)
        {
            var column = columns.FirstOrDefault(c => c.Contains(key, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(column))
            {
                return column;
            }
        }

        return columns.FirstOrDefault() ?? string.Empty;
    }

    private static double DrawTableHeader(
        XGraphics gfx,
        PdfPage page,
        IReadOnlyList<string> columns,
        double y,
        double margin,
        XFont font)
    {
        var width = (page.Width.Point - (margin * 2)) / columns.Count;
        gfx.DrawRectangle(
            new XSolidBrush(XColor.FromArgb(233, 239, 246)),
            margin,
            y,
            page.Width.Point - (margin * 2),
            14);

        for (var i = 0; i < columns.Count; i++)
        {
            var x = margin + (i * width);
            gfx.DrawString(
                TruncateText(columns[i], 20),
                font,
                XBrushes.Black,
                new XRect(x + 2, y + 2, width - 4, 10),
                XStringFormats.TopLeft);
        }

        return y + 16;
    }

    /// <summary>
    /// Strips dollar signs and commas, then tries the invariant culture and then the current
    /// culture: "$1,234.50" becomes 1234.50. Anything still unparseable returns 0, which
    /// BuildChartRows drops.
    /// </summary>
    private static decimal ParseDecimal(string value)
    {
        var cleaned = value.Replace("$", string.Empty).Replace(",", string.Empty).Trim();
        if (decimal.TryParse(cleaned, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed))
        {
            return parsed;
        }

        if (decimal.TryParse(cleaned, NumberStyles.Any, CultureInfo.CurrentCulture, out parsed))
        {
            return parsed;
        }

        return 0;
    }

    /// <summary>
    /// Null, empty and short-enough strings are returned as is. Longer ones keep max − 1 characters
    /// plus an ellipsis, so the result is exactly max long: a 30-character value with max 24
    /// becomes 23 characters and "…".
    /// </summary>
    private static string TruncateText(string value, int max)
    {
        if (string.IsNullOrEmpty(value) || value.Length <= max)
        {
            return value;
        }

        return value[..Math.Max(0, max - 1)] + "…";
    }

    /// <summary>
    /// Writes one Cell/Data pair with an ss:Type attribute; WriteStringAsync escapes XML special
    /// characters in the value.
    /// </summary>
    private static async Task WriteCellAsync(XmlWriter writer, string value, string type)
    {
        await writer.WriteStartElementAsync(null, "Cell", "urn:schemas-microsoft-com:office:spreadsheet");
        await writer.WriteStartElementAsync(null, "Data", "urn:schemas-microsoft-com:office:spreadsheet");
        await writer.WriteAttributeStringAsync("ss", "Type", "urn:schemas-microsoft-com:office:spreadsheet", type);
        await writer.WriteStringAsync(value);
        await writer.WriteEndElementAsync();
        await writer.WriteEndElementAsync();
    }

    /// <summary>
    /// A field containing a comma, double quote or newline is quoted, with embedded quotes doubled:
    /// say "a" becomes "say ""a""". Other values are written bare.
    /// </summary>
    private static string EscapeCsv(string value)
    {
        if (value.Contains(',') || value.Contains('"') || value.Contains('\n'))
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        return value;
    }

    /// <summary>
    /// A blank path gives a timestamped report file on the user's desktop. The extension is added
    /// only when the path has none, so "out" becomes "out.csv" but "out.txt" stays. The parent
    /// directory is created if missing; a bare file name has no directory part.
    /// </summary>
    private static string EnsurePath(string outputPath, string extension)
    {
        var path = string.IsNullOrWhiteSpace(outputPath)
            ? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                $"report_{DateTime.Now:yyyyMMdd_HHmmss}{extension}")
            : outputPath;

        if (!Path.HasExtension(path))
        {
            path += extension;
        }

        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        return path;
    }
}

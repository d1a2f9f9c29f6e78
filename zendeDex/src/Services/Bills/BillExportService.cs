/*
 * Writes a list of objects to a file under the user's Documents folder, as CSV, an XML spreadsheet
 * or a PDF table. Each export reads T's public properties once and writes a header from their
 * names. It then writes one line per item, with cells from FormatValue escaped for that format.
 * BuildPath names the file and creates the folder before any writing. Every export checks
 * cancellation before each row and returns the path it wrote.
 */
using System.Reflection;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
namespace zendeDex.Services.Bills
{
    /// <summary>
    /// Writes exports under Documents/zendeDex/Exports. Columns are the public properties
    /// of T, in reflection order.
    /// </summary>
    public sealed class BillExportService
    {
        /// <summary>
        /// The whole text is built in memory and written in one call, so cancelling during the row
        /// loop leaves no file behind.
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
                // A decimal 1234.5 formats as 1,234.50 under a culture that groups digits with
                // commas, so EscapeCsv wraps it in quotes to keep it one column.
                sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(FormatValue(p.GetValue(row))))));
            }
            await File.WriteAllTextAsync(path, sb.ToString(), ct);
            return path;
        }

        public async Task<string> ExportExcelAsync<T>(IReadOnlyList<T> rows, string baseFileName, CancellationToken ct = default)
        {
            var path = BuildPath(baseFileName, "xml");
            var props = typeof(T).GetProperties();
            // Every cell is typed String, so numbers and dates reach the spreadsheet as text in
            // FormatValue's form.
            await using var writer = new StreamWriter(path, false, Encoding.UTF8);
            await writer.WriteLineAsync("<?xml version=\"1.0\"?>");
            await writer.WriteLineAsync("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\">");
            await writer.WriteLineAsync("<Worksheet ss:Name=\"Bills\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Table>");
            await writer.WriteLineAsync("<Row>");
            foreach (var p in props) await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(p.Name)}</Data></Cell>");
            await writer.WriteLineAsync("</Row>");
            foreach (var row in rows)
            {
                ct.ThrowIfCancellationRequested();
                await writer.WriteLineAsync("<Row>");
                foreach (var p in props) await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(FormatValue(p.GetValue(row)))}</Data></Cell>");
                await writer.WriteLineAsync("</Row>");
            }
            await writer.WriteLineAsync("</Table></Worksheet></Workbook>");
            return path;
        }

        public Task<string> ExportPdfAsync<T>(IReadOnlyList<T> rows, string baseFileName, string title, CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            var path = BuildPath(baseFileName, "pdf");
            var props = typeof(T).GetProperties();
            var document = new PdfDocument();
            var page = document.AddPage();
            var gfx = XGraphics.FromPdfPage(page);
            var fontTitle = new XFont("Segoe UI", 12, XFontStyleEx.Bold);
            var font = new XFont("Segoe UI", 9);
            var y = 24d;
            gfx.DrawString(title, fontTitle, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 20), XStringFormats.TopLeft);
            y += 22;
            gfx.DrawString(string.Join(" | ", props.Select(x => x.Name)), font, XBrushes.DimGray, new XRect(20, y, page.Width.Point - 40, 16), XStringFormats.TopLeft);
            y += 16;
            foreach (var row in rows)
            {
                ct.ThrowIfCancellationRequested();
                var line = string.Join(" | ", props.Select(p => FormatValue(p.GetValue(row))));
                gfx.DrawString(line, font, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 14), XStringFormats.TopLeft);
                y += 14;
                // While y is more than 20 points above the bottom, the next row fits; otherwise a
                // new page starts at y 24 with neither title nor header line. On a page 842 points
                // high, the break comes once y reaches 822.
                if (y < page.Height.Point - 20) continue;
                page = document.AddPage();
                gfx = XGraphics.FromPdfPage(page);
                y = 24;
            }
            document.Save(path);
            document.Close();
            return Task.FromResult(path);
        }

        private static string BuildPath(string baseFileName, string ext)
        {
            // Invalid file-name characters are dropped and the remaining pieces are joined with
            // underscores. So a/b becomes a_b, and /// becomes empty, which falls back to
            // Bill_Export.
            var safe = string.Join("_", baseFileName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)).Trim();
            if (string.IsNullOrWhiteSpace(safe)) safe = "Bill_Export";
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Exports");
            Directory.CreateDirectory(root);
            // The local timestamp only goes down to the second, so two exports with the same name
            // in the same second share one path.
            return Path.Combine(root, $"{safe}_{DateTime.Now:yyyyMMdd_HHmmss}.{ext}");
        }

        /// <summary>
        /// Decimals use the current culture's group and decimal separators, and null becomes an
        /// empty cell.
        /// </summary>
        private static string FormatValue(object? value) => value switch
        {
            null => string.Empty,
            DateTime d => d.ToString("yyyy-MM-dd"),
            decimal m => m.ToString("N2"),
            _ => value.ToString() ?? string.Empty
        };

        /// <summary>
        /// Ampersands are replaced first so the ones added by later entities are not escaped twice:
        /// a&lt;b&amp;c becomes a&amp;lt;b&amp;amp;c.
        /// </summary>
        private static string EscapeXml(string value)
            => value.Replace("&", "&amp;", StringComparison.Ordinal)
                .Replace("<", "&lt;", StringComparison.Ordinal)
                .Replace(">", "&gt;", StringComparison.Ordinal)
                .Replace("\"", "&quot;", StringComparison.Ordinal)
                .Replace("'", "&apos;", StringComparison.Ordinal);

        /// <summary>
        /// Values containing a comma, a double quote or a line feed are quoted, with inner quotes
        /// doubled: say "hi" becomes "say ""hi""".
        /// </summary>
        private static string EscapeCsv(string value)
            => value.Contains(',') || value.Contains('"') || value.Contains('\n')
                ? "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\""
                : value;
    }
}

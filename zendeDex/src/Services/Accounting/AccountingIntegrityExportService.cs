/*
 * Writes integrity-run rows to a timestamped file in the temp folder, as CSV or as a paged PDF,
 * and returns that file's path. The CSV path passes free-text fields through Escape. The PDF path
 * draws one line per run, shortens it with Trim, and starts a new page when the cursor nears the
 * bottom margin.
 */
using System.Linq;
using System.Text;
using zendeDex.Models.Accounting;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace zendeDex.Services.Accounting;

public sealed class AccountingIntegrityExportService
{
    public async Task<string> ExportRunHistoryCsvAsync(string companyName, IEnumerable<AccountingIntegrityRun> rows, CancellationToken ct = default)
    {
        // The name uses local time to the second, so two CSV exports made within the same second
        // get the same path.
        var path = Path.Combine(Path.GetTempPath(), $"accounting-integrity-history-{DateTime.Now:yyyyMMdd-HHmmss}.csv");
        var b = new StringBuilder();
        b.AppendLine("RunAtUtc,RunType,StartDate,EndDate,Critical,Warning,Info,Fixed,TriggeredBy");

        foreach (var r in rows)
        {
            b.AppendLine(string.Join(",",
                r.CreatedAtUtc.ToString("yyyy-MM-dd HH:mm:ss"),
                Escape(r.RunType),
                r.StartDate.ToString("yyyy-MM-dd"),
                r.EndDate.ToString("yyyy-MM-dd"),
                r.CriticalCount.ToString(),
                r.WarningCount.ToString(),
                r.InfoCount.ToString(),
                r.FixedCount.ToString(),
                Escape(r.TriggeredBy)));
        }

        await File.WriteAllTextAsync(path, b.ToString(), Encoding.UTF8, ct);
        return path;
    }

    public Task<string> ExportRunHistoryPdfAsync(string companyName, IEnumerable<AccountingIntegrityRun> rows, CancellationToken ct = default)
    {
        var path = Path.Combine(Path.GetTempPath(), $"accounting-integrity-history-{DateTime.Now:yyyyMMdd-HHmmss}.pdf");
        using var doc = new PdfDocument();
        var page = doc.AddPage();
        var gfx = XGraphics.FromPdfPage(page);
        var titleFont = new XFont("Segoe UI", 14, XFontStyleEx.Bold);
        var bodyFont = new XFont("Segoe UI", 9);

        double x = 28, y = 28;
        // The usable width leaves a 28-point margin on each side, matching the starting x.
        double pageWidth = page.Width.Point - 56;

        gfx.DrawString($"{companyName} - Accounting Integrity History", titleFont, XBrushes.Black, new XRect(x, y, pageWidth, 24), XStringFormats.TopLeft);
        y += 22;
        gfx.DrawString($"Generated: {System.DateTime.Now:yyyy-MM-dd HH:mm}", bodyFont, XBrushes.DarkSlateGray, new XRect(x, y, pageWidth, 16), XStringFormats.TopLeft);
        y += 20;

        // Only the first 200 runs are drawn; the CSV export has no such cap.
        foreach (var r in rows.Take(200))
        {
            var line = $"{r.CreatedAtUtc:yyyy-MM-dd HH:mm} | {r.RunType} | {r.StartDate:yyyy-MM-dd}..{r.EndDate:yyyy-MM-dd} | C:{r.CriticalCount} W:{r.WarningCount} I:{r.InfoCount} F:{r.FixedCount} | {r.TriggeredBy}";
            gfx.DrawString(Trim(line, 160), bodyFont, XBrushes.Black, new XRect(x, y, pageWidth, 14), XStringFormats.TopLeft);
            y += 13;

            // Each row moves y down 13 points. Once y passes the bottom margin, a fresh page and
            // graphics context are created and drawing resumes at y = 28.
            if (y > page.Height.Point - 28)
            {
                page = doc.AddPage();
                gfx = XGraphics.FromPdfPage(page);
                y = 28;
            }
        }

        doc.Save(path);
        return Task.FromResult(path);
    }

    private static string Escape(string value)
    {
        if (string.IsNullOrEmpty(value)) return string.Empty;
        // Fields containing a comma, quote or newline are quoted, with inner quotes doubled, so
        // say "hi", x becomes "say ""hi"", x".
        if (value.Contains(',') || value.Contains('"') || value.Contains('\n'))
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        return value;
    }

    private static string Trim(string text, int maxLength)
    {
        if (text.Length <= maxLength) return text;
        // Room is kept for the ellipsis so the result is exactly maxLength long: a 200-character
        // line with limit 160 becomes its first 157 characters plus "...".
        return text[..(maxLength - 3)] + "...";
    }
}

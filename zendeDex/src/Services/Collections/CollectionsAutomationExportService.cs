/*
 * Writes collections data to CSV or PDF files in the user's temp folder and returns each file's
 * path. The dashboard CSV stacks a header block, then AR and AP sections separated by blank lines.
 * The run-history exports write one line per run, and the PDF adds pages as rows fill each one.
 * Text fields in the CSVs pass through Esc, and file names carry the local time to the second.
 */
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using zendeDex.Services.Accounting;

namespace zendeDex.Services.Collections;

public sealed class CollectionsAutomationExportService
{
    public async Task<string> ExportDashboardCsvAsync(string companyName, CollectionsAutomationData data, CancellationToken ct = default)
    {
        var fileName = $"collections-automation-{DateTime.Now:yyyyMMdd-HHmmss}.csv";
        var path = Path.Combine(Path.GetTempPath(), fileName);

        var sb = new StringBuilder();
        sb.AppendLine($"Company,{Esc(companyName)}");
        sb.AppendLine($"Generated,{DateTime.Now:yyyy-MM-dd HH:mm}");
        // Amounts are formatted with N2 before escaping because the group separator can add
        // commas. In cultures that group with commas, 1234.5 becomes 1,234.50 and is written
        // quoted.
        sb.AppendLine($"TotalAROutstanding,{Esc(data.TotalArOutstanding.ToString("N2"))}");
        sb.AppendLine($"TotalAPOutstanding,{Esc(data.TotalApOutstanding.ToString("N2"))}");
        sb.AppendLine();

        sb.AppendLine("AR Reminders");
        sb.AppendLine("Customer,DueDate,Balance,DaysOverdue,Cadence,Escalation,Dispute,SuggestedAction");
        // Dates and integer columns skip Esc, since their formats produce no commas, quotes or
        // newlines.
        foreach (var row in data.ArReminders)
            sb.AppendLine($"{Esc(row.Customer)},{row.DueDate:yyyy-MM-dd},{Esc(row.Balance.ToString("N2"))},{row.DaysOverdue},{Esc(row.ReminderCadence)},{Esc(row.EscalationLevel)},{Esc(row.DisputeState)},{Esc(row.SuggestedAction)}");

        sb.AppendLine();
        sb.AppendLine("AP Planner");
        sb.AppendLine("Vendor,DueDate,Balance,RiskScore,Priority,RecommendedPayment,Batch");
        foreach (var row in data.ApPlanner)
            sb.AppendLine($"{Esc(row.Vendor)},{row.DueDate:yyyy-MM-dd},{Esc(row.Balance.ToString("N2"))},{Esc(row.RiskScore.ToString("N2"))},{Esc(row.Priority)},{Esc(row.RecommendedPayment.ToString("N2"))},{Esc(row.SuggestedBatch)}");

        sb.AppendLine();
        sb.AppendLine("Automation Run History");
        sb.AppendLine("RunAtUtc,RunType,TriggeredByRole,ItemCount,TotalAmount,Notes");

        await File.WriteAllTextAsync(path, sb.ToString(), Encoding.UTF8, ct);
        return path;
    }

    public Task<string> ExportRunHistoryCsvAsync(string companyName, IReadOnlyList<CollectionsAutomationRunRow> rows, CancellationToken ct = default)
    {
        var path = Path.Combine(Path.GetTempPath(), $"collections-automation-runs-{DateTime.Now:yyyyMMdd-HHmmss}.csv");
        var sb = new StringBuilder();
        sb.AppendLine("RunAtUtc,RunType,TriggeredByRole,ItemCount,TotalAmount,Notes");
        foreach (var row in rows)
        {
            sb.AppendLine($"{row.CreatedAtUtc:yyyy-MM-dd HH:mm:ss},{Esc(row.RunType)},{Esc(row.TriggeredByRole)},{row.ItemCount},{Esc(row.TotalAmount.ToString("N2"))},{Esc(row.Notes)}");
        }
        // The file is written synchronously and an already completed task is returned, so the
        // token is never checked.
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        return Task.FromResult(path);
    }

    public Task<string> ExportRunHistoryPdfAsync(string companyName, IReadOnlyList<CollectionsAutomationRunRow> rows, CancellationToken ct = default)
    {
        var path = Path.Combine(Path.GetTempPath(), $"collections-automation-runs-{DateTime.Now:yyyyMMdd-HHmmss}.pdf");

        using var doc = new PdfDocument();
        var page = doc.AddPage();
        var gfx = XGraphics.FromPdfPage(page);
        var titleFont = new XFont("Segoe UI", 14, XFontStyleEx.Bold);
        var bodyFont = new XFont("Segoe UI", 9);

        // Layout is in points. There is a 28-point margin on each side (hence width minus 56). The
        // title advances y by 22, the generated line by 20, and each row by 13.
        var y = 28d;
        var width = page.Width.Point - 56;

        gfx.DrawString($"{companyName} - Collections Automation Runs", titleFont, XBrushes.Black, new XRect(28, y, width, 24), XStringFormats.TopLeft);
        y += 22;
        gfx.DrawString($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm}", bodyFont, XBrushes.DarkSlateGray, new XRect(28, y, width, 16), XStringFormats.TopLeft);
        y += 20;

        // Only the first 220 runs are drawn. Each line is cut to at most 170 characters by Trim.
        foreach (var row in rows.Take(220))
        {
            var line = $"{row.CreatedAtUtc:yyyy-MM-dd HH:mm} | {row.RunType} | {row.TriggeredByRole} | Items:{row.ItemCount} | Amt:{row.TotalAmount:N2} | {row.Notes}";
            gfx.DrawString(Trim(line, 170), bodyFont, XBrushes.Black, new XRect(28, y, width, 14), XStringFormats.TopLeft);
            y += 13;
            // Once y passes the 28-point bottom margin, a new page is added and drawing resumes at
            // the top margin. On a page 842 points high, that happens when y exceeds 814.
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

    private static string Esc(string? value)
    {
        // Null, empty or whitespace-only values become an empty field.
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;
        // Fields containing a comma, quote or newline are wrapped in quotes with inner quotes
        // doubled. For example, Acme "East" is written as "Acme ""East""".
        if (value.Contains(',') || value.Contains('"') || value.Contains('\n'))
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        return value;
    }

    private static string Trim(string text, int maxLength)
    {
        // A 200-character line with a max of 170 keeps its first 167 characters plus "...", 170 in
        // all. A maxLength below 3 makes Substring throw for any text longer than it.
        if (text.Length <= maxLength) return text;
        return text.Substring(0, maxLength - 3) + "...";
    }
}

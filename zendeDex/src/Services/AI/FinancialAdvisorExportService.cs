/*
 * Writes a financial advisor report to a file in the system temp folder, either as a sectioned CSV
 * or as a one-page PDF, and returns the file path. Both exports take the same summary and lists.
 * The CSV writes every row with each field quoted through Number and Escape, while the PDF draws a
 * shortened version through DrawBlock, which moves a shared vertical cursor down the page. All
 * work runs synchronously and is handed back in an already completed task.
 */
using System.Text;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace zendeDex.Services.AI;

public sealed class FinancialAdvisorExportService
{
    public Task<string> ExportCsvAsync(
        string companyName,
        DateTime generatedOn,
        FinancialAdvisorSummary summary,
        IReadOnlyList<FinancialAdvisorAlert> alerts,
        IReadOnlyList<FinancialAdvisorRecommendation> recommendations,
        IReadOnlyList<FinancialAdvisorPrediction> predictions,
        IReadOnlyList<FinancialAdvisorStoreInsight> stores,
        CancellationToken ct = default)
    {
        // Cancellation is checked only here, before any work starts.
        ct.ThrowIfCancellationRequested();

        // The name uses the local clock to the second, not generatedOn, so two CSV exports in the
        // same second get one path and the later write replaces the earlier file.
        var path = Path.Combine(Path.GetTempPath(), $"financial-advisor-{DateTime.Now:yyyyMMdd-HHmmss}.csv");
        var sb = new StringBuilder();

        sb.AppendLine($"Financial Advisor Report,{Escape(companyName)}");
        sb.AppendLine($"Generated On,{generatedOn:yyyy-MM-dd HH:mm}");
        sb.AppendLine();
        sb.AppendLine("Summary");
        sb.AppendLine("Narrative,Income Change %,Expense Variance %,Cashflow Pressure,Store Gap %");
        // Decimals go through Number, so in a culture with comma grouping 1234.5 becomes the
        // quoted field "1,234.50" and stays one column.
        sb.AppendLine($"{Escape(summary.Narrative)},{Number(summary.IncomeChangePercent)},{Number(summary.ExpenseBudgetVariancePercent)},{Number(summary.CashflowPressureRatio)},{Number(summary.StorePerformanceGapPercent)}");

        sb.AppendLine();
        sb.AppendLine("Alerts");
        sb.AppendLine("Severity,Title,Description,Suggested Action");
        foreach (var a in alerts)
            sb.AppendLine($"{a.Severity},{Escape(a.Title)},{Escape(a.Description)},{Escape(a.SuggestedAction)}");

        sb.AppendLine();
        sb.AppendLine("Recommendations");
        sb.AppendLine("Category,Title,Description,Suggested Action");
        foreach (var r in recommendations)
            sb.AppendLine($"{Escape(r.Category)},{Escape(r.Title)},{Escape(r.Description)},{Escape(r.SuggestedAction)}");

        sb.AppendLine();
        sb.AppendLine("Predictions");
        sb.AppendLine("Metric,Current,Predicted,Change %,Confidence %");
        foreach (var p in predictions)
            sb.AppendLine($"{Escape(p.Metric)},{Number(p.CurrentValue)},{Number(p.PredictedValue)},{Number(p.ChangePercent)},{Number(p.ConfidencePercent)}");

        sb.AppendLine();
        sb.AppendLine("Store Insights");
        sb.AppendLine("Rank,Store,Profitability,Labor Efficiency %,Revenue Per Employee,Risk Score,Insight");
        foreach (var s in stores)
            sb.AppendLine($"{s.Rank},{Escape(s.StoreName)},{Number(s.Profitability)},{Number(s.LaborCostEfficiency)},{Number(s.RevenuePerEmployee)},{Number(s.RiskScore)},{Escape(s.Insight)}");

        // Encoding.UTF8 makes File.WriteAllText write a UTF-8 byte order mark before the text.
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        return Task.FromResult(path);
    }

    public Task<string> ExportPdfAsync(
        string companyName,
        DateTime generatedOn,
        FinancialAdvisorSummary summary,
        IReadOnlyList<FinancialAdvisorAlert> alerts,
        IReadOnlyList<FinancialAdvisorRecommendation> recommendations,
        IReadOnlyList<FinancialAdvisorPrediction> predictions,
        IReadOnlyList<FinancialAdvisorStoreInsight> stores,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var path = Path.Combine(Path.GetTempPath(), $"financial-advisor-{DateTime.Now:yyyyMMdd-HHmmss}.pdf");

        using (var document = new PdfDocument())
        {
            var page = document.AddPage();
            page.Orientation = PageOrientation.Portrait;

            using var gfx = XGraphics.FromPdfPage(page);
            var title = new XFont("Segoe UI", 16, XFontStyleEx.Bold);
            var h2 = new XFont("Segoe UI", 11, XFontStyleEx.Bold);
            var body = new XFont("Segoe UI", 9, XFontStyleEx.Regular);

            // y is the top of the next drawing in points; the title and subtitle move it by 22 and
            // 24, and each DrawBlock moves it further. Boxes start 28 points in and are 56
            // narrower than the page, leaving 28 points each side.
            var y = 28.0;
            var pageWidth = page.Width.Point;

            gfx.DrawString("AI Financial Advisor", title, XBrushes.Black, new XRect(28, y, pageWidth - 56, 24), XStringFormats.TopLeft);
            y += 22;
            gfx.DrawString($"{companyName}  |  Generated {generatedOn:yyyy-MM-dd HH:mm}", body, XBrushes.DimGray, new XRect(28, y, pageWidth - 56, 18), XStringFormats.TopLeft);
            y += 24;

            DrawBlock(gfx, "Summary", summary.Narrative, h2, body, ref y, pageWidth);

            // Alerts and recommendations are capped at 5 and stores at 6, while every prediction
            // is listed; items are joined with Environment.NewLine, which DrawBlock splits on
            // again.
            DrawBlock(gfx, "Top Alerts", string.Join(Environment.NewLine, alerts.Take(5).Select(a => $"[{a.Severity}] {a.Title} - {a.SuggestedAction}")), h2, body, ref y, pageWidth);
            DrawBlock(gfx, "Top Recommendations", string.Join(Environment.NewLine, recommendations.Take(5).Select(r => $"{r.Title} - {r.SuggestedAction}")), h2, body, ref y, pageWidth);
            // The format always shows a sign: 3.456 prints +3.46, -2 prints -2.00 and zero prints
            // 0.00.
            DrawBlock(gfx, "Predictions", string.Join(Environment.NewLine, predictions.Select(p => $"{p.Metric}: {p.PredictedValue:N2} ({p.ChangePercent:+0.00;-0.00;0.00}%)")), h2, body, ref y, pageWidth);
            DrawBlock(gfx, "Store Insights", string.Join(Environment.NewLine, stores.Take(6).Select(s => $"#{s.Rank} {s.StoreName}: Profit {s.Profitability:N2}, Risk {s.RiskScore:N2}")), h2, body, ref y, pageWidth);

            document.Save(path);
        }

        return Task.FromResult(path);
    }

    /// <summary>
    /// Moves y by 14 after the heading, 12 per line and 8 after the block, so a heading with three
    /// lines moves it 14 + 36 + 8 = 58 points. Lines sit 4 points inside the heading's box on both
    /// sides.
    /// </summary>
    private static void DrawBlock(XGraphics gfx, string title, string text, XFont h2, XFont body, ref double y, double pageWidth)
    {
        gfx.DrawString(title, h2, XBrushes.Black, new XRect(28, y, pageWidth - 56, 16), XStringFormats.TopLeft);
        y += 14;

        // Null, empty or whitespace-only text draws one dash, so a block with no items still shows
        // a line under its heading.
        var lines = string.IsNullOrWhiteSpace(text)
            ? new[] { "-" }
            : text.Split(Environment.NewLine, StringSplitOptions.None);

        foreach (var line in lines)
        {
            gfx.DrawString(line, body, XBrushes.Black, new XRect(32, y, pageWidth - 64, 14), XStringFormats.TopLeft);
            y += 12;
        }

        y += 8;
    }

    /// <summary>
    /// N2 follows the current culture's separators; quoting the result keeps any grouping comma
    /// from splitting the field.
    /// </summary>
    private static string Number(decimal value)
        => Escape(value.ToString("N2"));

    /// <summary>
    /// Null, empty and whitespace-only values all become an empty quoted field; anything else has
    /// each double quote doubled and is wrapped in quotes, so a"b becomes "a""b".
    /// </summary>
    private static string Escape(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "\"\"";

        var escaped = value.Replace("\"", "\"\"");
        return $"\"{escaped}\"";
    }
}

/*
 * Writes a list of pricing recommendations to a new file in the temp folder, as CSV, as an Excel
 * 2003 XML spreadsheet or as a PDF, and returns the file path. Each export names its file with a
 * timestamp to the second, so two exports of the same format in the same second write to the same
 * path. CSV and XML cells pass through the escaping helpers at the end of the class. The PDF is
 * drawn line by line with PdfSharp, and a new page starts when a page fills.
 */
using System.Globalization;
using System.Text;

namespace zendeDex.Services.AI;

public sealed class PricingOptimizationExportService
{
    /// <summary>
    /// Numbers are written with the invariant culture in "0.00" form, so 12.5 becomes "12.50"
    /// whatever the machine's locale.
    /// </summary>
    public async Task<string> ExportCsvAsync(string companyName, IEnumerable<PricingRecommendation> rows, CancellationToken ct = default)
    {
        var path = Path.Combine(
            Path.GetTempPath(),
            $"pricing-optimization-{DateTime.Now:yyyyMMdd-HHmmss}.csv");

        var sb = new StringBuilder();
        // The header has twelve columns, matching the twelve values joined for each row.
        sb.AppendLine("Item,Category,Store,CurrentPrice,RecommendedPrice,MarginPercent,DemandScore,Inventory,Elasticity,RevenueImpactPercent,MarginImpactPercent,Risk");

        foreach (var row in rows)
        {
            sb.AppendLine(string.Join(",",
                Escape(row.ItemName),
                Escape(row.Category),
                Escape(row.Store),
                row.CurrentPrice.ToString("0.00", CultureInfo.InvariantCulture),
                row.RecommendedPrice.ToString("0.00", CultureInfo.InvariantCulture),
                row.MarginPercent.ToString("0.00", CultureInfo.InvariantCulture),
                row.DemandScore.ToString("0.00", CultureInfo.InvariantCulture),
                row.InventoryLevel.ToString("0.00", CultureInfo.InvariantCulture),
                row.ElasticityScore.ToString("0.00", CultureInfo.InvariantCulture),
                row.ExpectedRevenueImpactPercent.ToString("0.00", CultureInfo.InvariantCulture),
                row.ExpectedMarginImpactPercent.ToString("0.00", CultureInfo.InvariantCulture),
                Escape(row.RiskWarning)));
        }

        await File.WriteAllTextAsync(path, sb.ToString(), Encoding.UTF8, ct);
        return path;
    }

    /// <summary>
    /// Writes SpreadsheetML that Excel can open; every cell is typed as a string, including the
    /// numbers.
    /// </summary>
    public async Task<string> ExportExcelAsync(string companyName, IEnumerable<PricingRecommendation> rows, CancellationToken ct = default)
    {
        var path = Path.Combine(
            Path.GetTempPath(),
            $"pricing-optimization-{DateTime.Now:yyyyMMdd-HHmmss}.xml");

        var sb = new StringBuilder();
        sb.AppendLine("<?xml version=\"1.0\"?>");
        sb.AppendLine("<?mso-application progid=\"Excel.Sheet\"?>");
        sb.AppendLine("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\">");
        sb.AppendLine("<Worksheet ss:Name=\"Pricing\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Table>");

        AddExcelRow(sb, ["Item", "Category", "Store", "Current Price", "Recommended Price", "Margin %", "Demand", "Inventory", "Elasticity", "Revenue Impact %", "Margin Impact %", "Risk"]);

        foreach (var row in rows)
        {
            AddExcelRow(sb,
            [
                row.ItemName,
                row.Category,
                row.Store,
                row.CurrentPrice.ToString("0.00"),
                row.RecommendedPrice.ToString("0.00"),
                row.MarginPercent.ToString("0.00"),
                row.DemandScore.ToString("0.00"),
                row.InventoryLevel.ToString("0.00"),
                row.ElasticityScore.ToString("0.00"),
                row.ExpectedRevenueImpactPercent.ToString("0.00"),
                row.ExpectedMarginImpactPercent.ToString("0.00"),
                row.RiskWarning
            ]);
        }

        sb.AppendLine("</Table></Worksheet></Workbook>");
        await File.WriteAllTextAsync(path, sb.ToString(), Encoding.UTF8, ct);
        return path;
    }

    public Task<string> ExportPdfAsync(string companyName, IEnumerable<PricingRecommendation> rows, CancellationToken ct = default)
    {
        var path = Path.Combine(
            Path.GetTempPath(),
            $"pricing-optimization-{DateTime.Now:yyyyMMdd-HHmmss}.pdf");

        // Pages are filled from the top with a 28-point margin, and text width is the page width
        // minus 56 points, 28 on each side.
        using var document = new PdfSharp.Pdf.PdfDocument();
        var page = document.AddPage();
        var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);

        var titleFont = new PdfSharp.Drawing.XFont("Segoe UI", 14, PdfSharp.Drawing.XFontStyleEx.Bold);
        var bodyFont = new PdfSharp.Drawing.XFont("Segoe UI", 9);

        double y = 28;
        var left = 28d;
        var maxWidth = page.Width.Point - 56;

        gfx.DrawString(
            $"{companyName} - AI Pricing Optimization",
            titleFont,
            PdfSharp.Drawing.XBrushes.Black,
            new PdfSharp.Drawing.XRect(left, y, maxWidth, 24),
            PdfSharp.Drawing.XStringFormats.TopLeft);

        // The title and the generated line each take 22 points, so the first row starts at y = 72.
        y += 22;
        gfx.DrawString(
            $"Generated: {DateTime.Now:yyyy-MM-dd HH:mm}",
            bodyFont,
            PdfSharp.Drawing.XBrushes.DarkSlateGray,
            new PdfSharp.Drawing.XRect(left, y, maxWidth, 16),
            PdfSharp.Drawing.XStringFormats.TopLeft);

        y += 22;

        // At most 150 rows are drawn; any rows after that are left out of the PDF.
        foreach (var row in rows.Take(150))
        {
            var line = $"{row.ItemName} ({row.Store})  {row.CurrentPrice:0.00} -> {row.RecommendedPrice:0.00} | Margin {row.MarginPercent:0.00}% | Rev {row.ExpectedRevenueImpactPercent:0.00}%";
            // Lines longer than 140 characters are cut by Trim: a 150-character line keeps its
            // first 137 characters plus "...".
            gfx.DrawString(Trim(line, 140), bodyFont, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(left, y, maxWidth, 14), PdfSharp.Drawing.XStringFormats.TopLeft);
            y += 13;

            // After each row, a new page starts once y passes the bottom margin, and the next row
            // is drawn at y = 28 with no title repeated.
            if (y > page.Height.Point - 28)
            {
                page = document.AddPage();
                gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                y = 28;
            }
        }

        document.Save(path);
        return Task.FromResult(path);
    }

    private static void AddExcelRow(StringBuilder sb, IEnumerable<string> cells)
    {
        sb.Append("<Row>");
        foreach (var cell in cells)
        {
            sb.Append($"<Cell><Data ss:Type=\"String\">{EscapeXml(cell)}</Data></Cell>");
        }
        sb.AppendLine("</Row>");
    }

    /// <summary>
    /// Quotes a value only when it holds a comma, a double quote or a newline, doubling inner
    /// quotes: say "A" B becomes "say ""A"" B". Null or empty becomes an empty field.
    /// </summary>
    private static string Escape(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        return value.Contains(',') || value.Contains('"') || value.Contains('\n')
            ? $"\"{value.Replace("\"", "\"\"")}\""
            : value;
    }

    /// <summary>
    /// The ampersand is replaced first so that the entities added by the later replacements are not
    /// escaped twice. Quotes are left as they are, which is valid inside element text.
    /// </summary>
    private static string EscapeXml(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        return value
            .Replace("&", "&amp;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;");
    }

    private static string Trim(string text, int maxLength) => text.Length <= maxLength
        ? text
        : text[..(maxLength - 3)] + "...";
}

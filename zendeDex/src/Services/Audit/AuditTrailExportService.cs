/*
 * Writes audit rows to a temporary file as CSV, SpreadsheetML XML or a one-page PDF, and returns
 * the file path. Each file is named from the prefix plus the local time to the second. Two exports
 * of the same kind and prefix within one second therefore target the same path, and the later one
 * overwrites the earlier. The methods do their work synchronously and return already-completed
 * tasks.
 */
using System.Globalization;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace zendeDex.Services.Audit;

/// <summary>
/// Exports the filtered Audit Trail to CSV / Excel (XML spreadsheet) / PDF.
/// </summary>
public sealed class AuditTrailExportService
{
    public Task<string> ExportCsvAsync(IReadOnlyList<AuditEntry> rows, string filePrefix = "AuditTrail")
    {
        var path = Path.Combine(Path.GetTempPath(), $"{filePrefix}-{DateTime.Now:yyyyMMdd-HHmmss}.csv");
        var sb = new StringBuilder();
        // The header's column order must match the field order in the row line below.
        sb.AppendLine("Timestamp,User,Module,Action,Field,Old Value,New Value,Store,Device/IP,Reference,Risk Level,Risk Score");
        foreach (var row in rows)
        {
            // Every text field goes through Esc, so commas and line breaks stay inside one cell.
            // The timestamp is written unquoted. The score uses invariant F2, so 55 gives 55.00 in
            // any culture.
            sb.AppendLine(
                $"{row.TimestampUtc:yyyy-MM-dd HH:mm:ss},{Esc(row.User)},{Esc(row.Module)},{Esc(row.ActionType)},{Esc(row.FieldChanged)},{Esc(row.OldValue)},{Esc(row.NewValue)},{Esc(row.StoreLocation)},{Esc(row.DeviceIp)},{Esc(row.Reference)},{Esc(row.RiskLevel)},{row.RiskScore.ToString("F2", CultureInfo.InvariantCulture)}");
        }
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        return Task.FromResult(path);
    }

    /// <summary>
    /// SpreadsheetML 2003 XML — Excel 2003+ reads this natively.
    /// </summary>
    public Task<string> ExportExcelAsync(IReadOnlyList<AuditEntry> rows, string filePrefix = "AuditTrail")
    {
        var path = Path.Combine(Path.GetTempPath(), $"{filePrefix}-{DateTime.Now:yyyyMMdd-HHmmss}.xml");
        var sb = new StringBuilder();
        sb.AppendLine("<?xml version=\"1.0\"?>");
        sb.AppendLine("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\">");
        sb.AppendLine(
            "<Worksheet ss:Name=\"Audit\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Table>");
        // Uses the same twelve columns as the CSV. Every cell is typed String, so the score,
        // formatted with N2 in the current culture, stays text in the sheet.
        WriteExcelRow(sb, ["Timestamp", "User", "Module", "Action", "Field", "Old Value", "New Value", "Store", "Device/IP", "Reference", "Risk Level", "Risk Score"]);
        foreach (var row in rows)
        {
            WriteExcelRow(sb,
            [
                row.TimestampUtc.ToString("yyyy-MM-dd HH:mm:ss"),
                row.User, row.Module, row.ActionType, row.FieldChanged, row.OldValue, row.NewValue,
                row.StoreLocation, row.DeviceIp, row.Reference, row.RiskLevel, row.RiskScore.ToString("N2")
            ]);
        }
        sb.AppendLine("</Table></Worksheet></Workbook>");
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        return Task.FromResult(path);
    }

    /// <summary>
    /// Single-page PDF summary (PdfSharp). Writes at most 60 rows and stops at the end of the page.
    /// </summary>
    public Task<string> ExportPdfAsync(string companyName, IReadOnlyList<AuditEntry> rows, string filePrefix = "AuditTrail")
    {
        var path = Path.Combine(Path.GetTempPath(), $"{filePrefix}-{DateTime.Now:yyyyMMdd-HHmmss}.pdf");
        using var document = new PdfDocument();
        var page = document.AddPage();
        using var gfx = XGraphics.FromPdfPage(page);
        var pageWidth = page.Width.Point;
        var titleFont = new XFont("Segoe UI", 14, XFontStyleEx.Bold);
        var headerFont = new XFont("Segoe UI", 10, XFontStyleEx.Bold);
        var rowFont = new XFont("Segoe UI", 8, XFontStyleEx.Regular);
        // Rows start below the title and the generated line, at y = 56. Each row takes 32 points:
        // a bold summary line, an Old line, and a New line with store and device.
        double y = 20;
        gfx.DrawString(companyName + " - Audit Trail Summary", titleFont, XBrushes.Black, new XRect(20, y, pageWidth - 40, 20), XStringFormats.TopLeft);
        y += 16;
        gfx.DrawString($"Generated {DateTime.Now:yyyy-MM-dd HH:mm}", rowFont, XBrushes.DimGray, new XRect(20, y, pageWidth - 40, 16), XStringFormats.TopLeft);
        y += 20;

        foreach (var row in rows.Take(60))
        {
            // Rows begin at 56, 88, 120 and so on. On a page 842 points tall, the limit is 814, so
            // the 25th row, which would start at 824, stops the loop and 24 rows fit.
            if (y > page.Height.Point - 28)
            {
                break;
            }
            gfx.DrawString(
                $"{row.TimestampUtc:MM-dd HH:mm} | {row.User} | {row.Module} | {row.ActionType} | {row.FieldChanged}",
                headerFont, XBrushes.Black, new XRect(20, y, pageWidth - 40, 14), XStringFormats.TopLeft);
            y += 10;
            gfx.DrawString($"Old: {Trim(row.OldValue)}", rowFont, XBrushes.DimGray, new XRect(24, y, pageWidth - 44, 12), XStringFormats.TopLeft);
            y += 10;
            gfx.DrawString($"New: {Trim(row.NewValue)} | Store: {row.StoreLocation} | Device/IP: {row.DeviceIp}", rowFont, XBrushes.DimGray, new XRect(24, y, pageWidth - 44, 12), XStringFormats.TopLeft);
            y += 12;
        }
        document.Save(path);
        return Task.FromResult(path);
    }

    private static void WriteExcelRow(StringBuilder sb, IReadOnlyList<string> values)
    {
        sb.AppendLine("<Row>");
        foreach (var value in values)
        {
            sb.AppendLine($"<Cell><Data ss:Type=\"String\">{Xml(value)}</Data></Cell>");
        }
        sb.AppendLine("</Row>");
    }

    /// <summary>
    /// Wraps every value in quotes and doubles any inner quote: He said "hi" becomes "He said
    /// ""hi""". Null becomes an empty quoted field.
    /// </summary>
    private static string Esc(string value) => "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
    /// <summary>
    /// Escapes &amp;, &lt; and &gt; for element text. Null, blank or whitespace-only values become
    /// empty cells.
    /// </summary>
    private static string Xml(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }
        return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
    }
    /// <summary>
    /// Keeps PDF lines short: a 150-character value becomes its first 117 characters plus ..., 120
    /// characters in all. Blank values print as nothing.
    /// </summary>
    private static string Trim(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }
        return value.Length > 120 ? value[..117] + "..." : value;
    }
}

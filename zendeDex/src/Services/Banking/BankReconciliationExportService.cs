/*
 * Writes a bank reconciliation to a timestamped file in the temp folder and returns that file's
 * path. The output is a quoted CSV, a SpreadsheetML workbook with one worksheet per section, or a
 * one-page PDF drawn with PdfSharp. Each export does its work synchronously and hands back an
 * already completed task, so awaiting it adds no asynchrony. The reconciliation exports take a
 * summary plus matched, unmatched-bank and unmatched-ledger lists, and the exception exports take
 * a list of exception items. Shared helpers quote CSV fields, escape XML text and draw label/value
 * rows on the PDF while advancing a vertical cursor passed by ref.
 */
using System.Text;

namespace zendeDex.Services.Banking;

public sealed class BankReconciliationExportService
{
    public Task<string> ExportCsvAsync(ReconciliationSummary summary, IReadOnlyList<BankTransaction> matched, IReadOnlyList<BankTransaction> unmatchedBank, IReadOnlyList<LedgerBookTransaction> unmatchedLedger, string filePrefix = "BankReconciliation")
    {
        // The name is stamped with local time to the second. Two exports with the same prefix in
        // the same second get the same path, and the later write replaces the earlier file.
        var path = Path.Combine(Path.GetTempPath(), $"{filePrefix}-{DateTime.Now:yyyyMMdd-HHmmss}.csv");
        var sb = new StringBuilder();
        sb.AppendLine("Bank Reconciliation Summary");
        // N2 formats with the current culture's group separator, so 1234.5 becomes "1,234.50". In
        // this CSV the value is quoted so that comma stays inside a single column.
        sb.AppendLine($"Beginning Balance,{Esc($"{summary.BeginningBalance:N2}")}");
        sb.AppendLine($"Ending Balance,{Esc($"{summary.EndingBalance:N2}")}");
        sb.AppendLine($"Cleared Balance,{Esc($"{summary.ClearedBalance:N2}")}");
        sb.AppendLine($"Deposits In Transit,{Esc($"{summary.DepositsInTransit:N2}")}");
        sb.AppendLine($"Outstanding Checks,{Esc($"{summary.OutstandingChecks:N2}")}");
        sb.AppendLine($"Adjusted Book Balance,{Esc($"{summary.AdjustedBookBalance:N2}")}");
        sb.AppendLine($"Difference,{Esc($"{summary.Difference:N2}")}");
        // An int interpolates with no group separator, so this value needs no quoting.
        sb.AppendLine($"Unmatched Transactions,{summary.UnmatchedTransactions}");
        // Blank lines separate the sections, so the file reads as stacked tables, each under its
        // own title and header row.
        sb.AppendLine();

        sb.AppendLine("Matched Bank Transactions");
        sb.AppendLine("Date,Description,Amount,Type,Status,Confidence");
        foreach (var tx in matched)
        {
            // Text fields and the N2 amount go through Esc. Confidence is formatted with N2 unquoted,
            // so a confidence of 1,000 or more would pick up an unquoted thousands separator and
            // shift the later columns.
            sb.AppendLine($"{tx.TransactionDate:yyyy-MM-dd},{Esc(tx.Description)},{Esc($"{tx.Amount:N2}")},{Esc(tx.TransactionType)},{tx.ReviewStatus},{tx.MatchConfidence:N2}");
        }
        sb.AppendLine();

        sb.AppendLine("Unmatched Bank Transactions");
        sb.AppendLine("Date,Description,Amount,Type,Status");
        foreach (var tx in unmatchedBank)
        {
            sb.AppendLine($"{tx.TransactionDate:yyyy-MM-dd},{Esc(tx.Description)},{Esc($"{tx.Amount:N2}")},{Esc(tx.TransactionType)},{tx.ReviewStatus}");
        }
        sb.AppendLine();

        sb.AppendLine("Unmatched Ledger Transactions");
        sb.AppendLine("Date,Description,Amount,Source,Store,Category");
        foreach (var tx in unmatchedLedger)
        {
            sb.AppendLine($"{tx.TransactionDate:yyyy-MM-dd},{Esc(tx.Description)},{Esc($"{tx.Amount:N2}")},{Esc(tx.SourceType)},{Esc(tx.StoreLocation)},{Esc(tx.Category)}");
        }

        // With Encoding.UTF8 the file starts with a byte order mark, which lets spreadsheet tools
        // detect the encoding.
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        // All writing is done by this point, so the returned task is already complete.
        return Task.FromResult(path);
    }

    public Task<string> ExportExcelAsync(ReconciliationSummary summary, IReadOnlyList<BankTransaction> matched, IReadOnlyList<BankTransaction> unmatchedBank, IReadOnlyList<LedgerBookTransaction> unmatchedLedger, string filePrefix = "BankReconciliation")
    {
        // The .xml extension holds an XML Spreadsheet workbook, with one Worksheet element for
        // each section written below.
        var path = Path.Combine(Path.GetTempPath(), $"{filePrefix}-{DateTime.Now:yyyyMMdd-HHmmss}.xml");
        var sb = new StringBuilder();
        sb.AppendLine("<?xml version=\"1.0\"?>");
        sb.AppendLine("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\">");

        // Numbers are pre-formatted as N2 text, so 1234.5 becomes the string "1,234.50" rather
        // than a numeric cell.
        WriteSheet(sb, "Summary", new List<string[]>
        {
            new[] { "Metric", "Value" },
            new[] { "Beginning Balance", summary.BeginningBalance.ToString("N2") },
            new[] { "Ending Balance", summary.EndingBalance.ToString("N2") },
            new[] { "Cleared Balance", summary.ClearedBalance.ToString("N2") },
            new[] { "Deposits In Transit", summary.DepositsInTransit.ToString("N2") },
            new[] { "Outstanding Checks", summary.OutstandingChecks.ToString("N2") },
            new[] { "Adjusted Book Balance", summary.AdjustedBookBalance.ToString("N2") },
            new[] { "Difference", summary.Difference.ToString("N2") },
            new[] { "Unmatched Transactions", summary.UnmatchedTransactions.ToString() }
        });

        // Concat puts the header row first, followed by one row per transaction. ToList
        // materialises the sequence because WriteSheet takes an IReadOnlyList.
        WriteSheet(sb, "MatchedBank", new List<string[]>
        {
            new[] { "Date", "Description", "Amount", "Type", "Status", "Confidence %" }
        }.Concat(matched.Select(x => new[]
        {
            x.TransactionDate.ToString("yyyy-MM-dd"), x.Description, x.Amount.ToString("N2"), x.TransactionType, x.ReviewStatus.ToString(), x.MatchConfidence.ToString("N2")
        })).ToList());

        WriteSheet(sb, "UnmatchedBank", new List<string[]>
        {
            new[] { "Date", "Description", "Amount", "Type", "Status" }
        }.Concat(unmatchedBank.Select(x => new[] { x.TransactionDate.ToString("yyyy-MM-dd"), x.Description, x.Amount.ToString("N2"), x.TransactionType, x.ReviewStatus.ToString() })).ToList());

        WriteSheet(sb, "UnmatchedLedger", new List<string[]>
        {
            new[] { "Date", "Description", "Amount", "Source", "Store", "Category" }
        }.Concat(unmatchedLedger.Select(x => new[] { x.TransactionDate.ToString("yyyy-MM-dd"), x.Description, x.Amount.ToString("N2"), x.SourceType, x.StoreLocation, x.Category })).ToList());

        // This closes the root element after the four sheets, which appear in the order Summary,
        // MatchedBank, UnmatchedBank, UnmatchedLedger.
        sb.AppendLine("</Workbook>");
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        return Task.FromResult(path);
    }

    public Task<string> ExportPdfAsync(string companyName, ReconciliationSummary summary, IReadOnlyList<BankTransaction> matched, IReadOnlyList<BankTransaction> unmatchedBank, IReadOnlyList<LedgerBookTransaction> unmatchedLedger, string filePrefix = "BankReconciliation")
    {
        var path = Path.Combine(Path.GetTempPath(), $"{filePrefix}-{DateTime.Now:yyyyMMdd-HHmmss}.pdf");
        // The using declarations dispose both the document and the graphics at method end, after
        // Save has run.
        using var doc = new PdfSharp.Pdf.PdfDocument();
        var page = doc.AddPage();
        using var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
        var width = page.Width.Point;
        var titleFont = new PdfSharp.Drawing.XFont("Segoe UI", 15, PdfSharp.Drawing.XFontStyleEx.Bold);
        var labelFont = new PdfSharp.Drawing.XFont("Segoe UI", 11, PdfSharp.Drawing.XFontStyleEx.Bold);
        var bodyFont = new PdfSharp.Drawing.XFont("Segoe UI", 9, PdfSharp.Drawing.XFontStyleEx.Regular);
        // y is the top of the next text line in points, measured down from the page top. Every
        // draw advances it.
        var y = 24d;

        // The 20-point margins on both sides give a text box that is width - 40 wide.
        gfx.DrawString(companyName + " - Bank Reconciliation", titleFont, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(20, y, width - 40, 20), PdfSharp.Drawing.XStringFormats.TopLeft);
        y += 20;
        gfx.DrawString($"Generated {DateTime.Now:yyyy-MM-dd HH:mm}", bodyFont, PdfSharp.Drawing.XBrushes.DimGray, new PdfSharp.Drawing.XRect(20, y, width - 40, 16), PdfSharp.Drawing.XStringFormats.TopLeft);
        y += 20;

        // Trace of y: it starts at 24, each header line adds 20 to reach 64, and seven metrics at
        // 14 points each bring it to 162.
        DrawMetric(gfx, "Beginning Balance", summary.BeginningBalance, labelFont, bodyFont, width, ref y);
        DrawMetric(gfx, "Ending Balance", summary.EndingBalance, labelFont, bodyFont, width, ref y);
        DrawMetric(gfx, "Cleared Balance", summary.ClearedBalance, labelFont, bodyFont, width, ref y);
        DrawMetric(gfx, "Deposits In Transit", summary.DepositsInTransit, labelFont, bodyFont, width, ref y);
        DrawMetric(gfx, "Outstanding Checks", summary.OutstandingChecks, labelFont, bodyFont, width, ref y);
        DrawMetric(gfx, "Adjusted Book Balance", summary.AdjustedBookBalance, labelFont, bodyFont, width, ref y);
        DrawMetric(gfx, "Difference", summary.Difference, labelFont, bodyFont, width, ref y);
        // The extra 6 points put the counts line at y = 168.
        y += 6;
        // Only the three list counts appear here, not the rows themselves. With a single AddPage
        // the result is always one page.
        gfx.DrawString($"Matched: {matched.Count} | Unmatched Bank: {unmatchedBank.Count} | Unmatched Ledger: {unmatchedLedger.Count}", bodyFont, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(20, y, width - 40, 16), PdfSharp.Drawing.XStringFormats.TopLeft);
        doc.Save(path);
        return Task.FromResult(path);
    }

    /// <summary>
    /// Draws the label at the left margin and the value right-aligned in a 120-point box ending 20
    /// points from the right edge, then moves y down 14 so the next call draws below it.
    /// </summary>
    private static void DrawMetric(PdfSharp.Drawing.XGraphics gfx, string label, decimal value, PdfSharp.Drawing.XFont labelFont, PdfSharp.Drawing.XFont bodyFont, double width, ref double y)
    {
        gfx.DrawString(label, labelFont, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(20, y, width - 40, 16), PdfSharp.Drawing.XStringFormats.TopLeft);
        gfx.DrawString($"{value:N2}", bodyFont, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(width - 140, y, 120, 16), PdfSharp.Drawing.XStringFormats.TopRight);
        y += 14;
    }

    /// <summary>
    /// This int overload formats with N0, so a count of 1500 shows as "1,500" with no decimals.
    /// Overload resolution picks it for the exception counts.
    /// </summary>
    private static void DrawMetric(PdfSharp.Drawing.XGraphics gfx, string label, int value, PdfSharp.Drawing.XFont labelFont, PdfSharp.Drawing.XFont bodyFont, double width, ref double y)
    {
        gfx.DrawString(label, labelFont, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(20, y, width - 40, 16), PdfSharp.Drawing.XStringFormats.TopLeft);
        gfx.DrawString($"{value:N0}", bodyFont, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(width - 140, y, 120, 16), PdfSharp.Drawing.XStringFormats.TopRight);
        y += 14;
    }

    /// <summary>
    /// Every cell is written as a String-typed Data element, so spreadsheets show the values as
    /// text. The header is simply the first row.
    /// </summary>
    private static void WriteSheet(StringBuilder sb, string name, IReadOnlyList<string[]> rows)
    {
        // The root only declares the default namespace, so each worksheet binds the ss prefix
        // itself to make ss:Name valid.
        sb.AppendLine($"<Worksheet ss:Name=\"{name}\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Table>");
        foreach (var row in rows)
        {
            sb.AppendLine("<Row>");
            foreach (var value in row)
            {
                sb.AppendLine($"<Cell><Data ss:Type=\"String\">{Xml(value)}</Data></Cell>");
            }
            sb.AppendLine("</Row>");
        }
        sb.AppendLine("</Table></Worksheet>");
    }

    /// <summary>
    /// Wraps the value in double quotes and doubles any embedded quote, so He said "hi" becomes "He
    /// said ""hi""". Null produces an empty quoted field.
    /// </summary>
    private static string Esc(string value) => "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
    private static string Xml(string value)
    {
        // Null, empty and whitespace-only values all give an empty cell, so a value of spaces is
        // dropped.
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;
        // & is replaced first so the ampersands in the entities added afterwards are not escaped
        // again. Quotes are left as they are, which element content allows.
        return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
    }

    /// <summary>
    /// The CSV starts with two metadata lines, company and generation time, above the column header
    /// row.
    /// </summary>
    public Task<string> ExportExceptionsCsvAsync(string companyName, IReadOnlyList<BankReconciliationExceptionItem> exceptions, string filePrefix = "BankReconciliation_Exceptions")
    {
        var path = Path.Combine(Path.GetTempPath(), $"{filePrefix}-{DateTime.Now:yyyyMMdd-HHmmss}.csv");
        var sb = new StringBuilder();
        sb.AppendLine($"Company,{Esc(companyName)}");
        sb.AppendLine($"Generated,{DateTime.Now:yyyy-MM-dd HH:mm}");
        sb.AppendLine("Type,Severity,Message,SuggestedAction,TransactionDate,Amount,BankTransactionId,LedgerTransactionId");
        foreach (var item in exceptions)
        {
            // Type is written as its enum name without quotes. A null TransactionDate or null Guid
            // interpolates as an empty string, which leaves that column blank.
            sb.AppendLine($"{item.Type},{Esc(item.Severity)},{Esc(item.Message)},{Esc(item.SuggestedAction)},{item.TransactionDate:yyyy-MM-dd},{Esc($"{item.Amount:N2}")},{item.BankTransactionId},{item.LedgerTransactionId}");
        }

        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        return Task.FromResult(path);
    }

    public Task<string> ExportExceptionsPdfAsync(string companyName, IReadOnlyList<BankReconciliationExceptionItem> exceptions, string filePrefix = "BankReconciliation_Exceptions")
    {
        var path = Path.Combine(Path.GetTempPath(), $"{filePrefix}-{DateTime.Now:yyyyMMdd-HHmmss}.pdf");
        using var doc = new PdfSharp.Pdf.PdfDocument();
        var page = doc.AddPage();
        using var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
        var width = page.Width.Point;
        var titleFont = new PdfSharp.Drawing.XFont("Segoe UI", 15, PdfSharp.Drawing.XFontStyleEx.Bold);
        var bodyFont = new PdfSharp.Drawing.XFont("Segoe UI", 9, PdfSharp.Drawing.XFontStyleEx.Regular);
        var labelFont = new PdfSharp.Drawing.XFont("Segoe UI", 11, PdfSharp.Drawing.XFontStyleEx.Bold);
        var y = 24d;
        gfx.DrawString(companyName + " - Reconciliation Exceptions", titleFont, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(20, y, width - 40, 20), PdfSharp.Drawing.XStringFormats.TopLeft);
        y += 20;
        gfx.DrawString($"Generated {DateTime.Now:yyyy-MM-dd HH:mm}", bodyFont, PdfSharp.Drawing.XBrushes.DimGray, new PdfSharp.Drawing.XRect(20, y, width - 40, 16), PdfSharp.Drawing.XStringFormats.TopLeft);
        y += 20;
        // Trace of y: the title and date lines take it from 24 to 64, four metrics add 56 to reach
        // 120, and the gap below makes 128.
        DrawMetric(gfx, "Total Exceptions", exceptions.Count, labelFont, bodyFont, width, ref y);
        // Severity is compared case-insensitively. An item whose severity is not one of High,
        // Medium or Low counts toward the total only.
        DrawMetric(gfx, "High Severity", exceptions.Count(x => x.Severity.Equals("High", StringComparison.OrdinalIgnoreCase)), labelFont, bodyFont, width, ref y);
        DrawMetric(gfx, "Medium Severity", exceptions.Count(x => x.Severity.Equals("Medium", StringComparison.OrdinalIgnoreCase)), labelFont, bodyFont, width, ref y);
        DrawMetric(gfx, "Low Severity", exceptions.Count(x => x.Severity.Equals("Low", StringComparison.OrdinalIgnoreCase)), labelFont, bodyFont, width, ref y);
        y += 8;
        // At most 15 items are drawn, each taking two 12-point lines. Fifteen items move y from
        // 128 to 488.
        foreach (var item in exceptions.Take(15))
        {
            // A null TransactionDate prints as nothing, leaving a double space before the amount.
            gfx.DrawString($"{item.Type} [{item.Severity}] {item.TransactionDate:yyyy-MM-dd} {item.Amount:N2}", bodyFont, PdfSharp.Drawing.XBrushes.Black, new PdfSharp.Drawing.XRect(20, y, width - 40, 14), PdfSharp.Drawing.XStringFormats.TopLeft);
            y += 12;
            gfx.DrawString(item.Message, bodyFont, PdfSharp.Drawing.XBrushes.DimGray, new PdfSharp.Drawing.XRect(28, y, width - 48, 14), PdfSharp.Drawing.XStringFormats.TopLeft);
            y += 12;
            // The check runs after both lines are drawn, so the item that crosses the bottom limit
            // still appears in full. The loop then stops.
            if (y > page.Height.Point - 28)
            {
                break;
            }
        }

        doc.Save(path);
        return Task.FromResult(path);
    }
}

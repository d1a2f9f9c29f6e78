/*
 * Three services feed an executive dashboard. BudgetService derives a budget from actual totals
 * and measures the variance against it. StorePerformanceService merges per-store income with
 * expense ledger rows into scored, ranked store summaries. ExecutiveExportService writes rows to
 * CSV or SpreadsheetML, or writes a dashboard summary to PDF. All three exports name their file
 * through BuildPath, and the CSV and spreadsheet exports print cell values through FormatValue.
 * None of the classes keeps state between calls.
 */
using System.Reflection;
using System.Text;
using zendeDex.Services.Expenses;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace zendeDex.Services.Executive;

internal sealed class BudgetService
{
    /// <summary>
    /// The budget is derived from the actuals themselves: income is budgeted at 95% and expenses at
    /// 90%, each rounded to cents. For example, actual income 1000 gives budget 950 and an income
    /// variance of 50/950*100 = 5.263%. Actual expenses 1000 give budget 900 and an expense
    /// variance of 11.111%.
    /// </summary>
    public ExecutiveBudgetSnapshot BuildSnapshot(decimal actualIncome, decimal actualExpenses)
    {
        decimal budgetIncome = Math.Round(actualIncome * 0.95m, 2, MidpointRounding.AwayFromZero);
        decimal budgetExpenses = Math.Round(actualExpenses * 0.90m, 2, MidpointRounding.AwayFromZero);

        decimal incomeVariance = budgetIncome == 0m ? 0m : ((actualIncome - budgetIncome) / budgetIncome) * 100m;
        decimal expenseVariance = budgetExpenses == 0m ? 0m : ((actualExpenses - budgetExpenses) / budgetExpenses) * 100m;
        // The overall variance is the mean of the income variance and the negated expense
        // variance. With the figures above, (5.263 - 11.111) / 2 = -2.924, which is stored as
        // -2.92.
        decimal budgetVariance = (incomeVariance - expenseVariance) / 2m;

        string alert = "Budget tracking is on target.";
        // The expense check comes first, so when both thresholds are crossed only the expense
        // alert is reported.
        if (expenseVariance > 12m)
        {
            alert = "Alert: expenses are trending above budget.";
        }
        else if (incomeVariance < -10m)
        {
            alert = "Alert: income is underperforming versus budget.";
        }

        return new ExecutiveBudgetSnapshot
        {
            BudgetedIncome = budgetIncome,
            ActualIncome = actualIncome,
            IncomeVariancePercent = Math.Round(incomeVariance, 2, MidpointRounding.AwayFromZero),
            BudgetedExpenses = budgetExpenses,
            ActualExpenses = actualExpenses,
            ExpenseVariancePercent = Math.Round(expenseVariance, 2, MidpointRounding.AwayFromZero),
            BudgetVariancePercent = Math.Round(budgetVariance, 2, MidpointRounding.AwayFromZero),
            AlertMessage = alert
        };
    }
}

internal sealed class StorePerformanceService
{
    public IReadOnlyList<ExecutiveStoreSummary> Build(
        IReadOnlyDictionary<string, decimal> incomeByStore,
        IReadOnlyList<ExpenseLedgerRow> expenseRows)
    {
        // Rows with a blank store location are pooled under "Main". Grouping ignores case, so
        // keys that differ only by case, such as "Store A" and "store a", share one group.
        Dictionary<string, List<ExpenseLedgerRow>> expenseByStore = expenseRows
            .GroupBy(x => string.IsNullOrWhiteSpace(x.StoreLocation) ? "Main" : x.StoreLocation, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.ToList(), StringComparer.OrdinalIgnoreCase);

        // Distinct keeps the first spelling it meets, and income keys come before expense keys, so
        // an income key's casing names the store. The later income lookup then depends on the
        // comparer of the incomeByStore dictionary that was passed in. OrderBy with no comparer
        // sorts with the default culture-aware string comparison.
        List<string> stores = incomeByStore.Keys
            .Concat(expenseByStore.Keys)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();

        var result = new List<ExecutiveStoreSummary>();
        foreach (string store in stores)
        {
            decimal income = incomeByStore.GetValueOrDefault(store);
            decimal expenses = expenseByStore.GetValueOrDefault(store)?.Sum(x => x.Amount) ?? 0m;
            decimal net = income - expenses;

            // Labor cost is every expense whose category contains "labor", "payroll" or "wage"
            // anywhere, ignoring case. For example, both "Payroll Taxes" and "Hourly Wages" count.
            decimal laborCost = expenseByStore.GetValueOrDefault(store)?
                .Where(x => x.Category.Contains("labor", StringComparison.OrdinalIgnoreCase)
                         || x.Category.Contains("payroll", StringComparison.OrdinalIgnoreCase)
                         || x.Category.Contains("wage", StringComparison.OrdinalIgnoreCase))
                .Sum(x => x.Amount) ?? 0m;
            // When income is zero or negative, both percentages are set to 0 instead of dividing,
            // so such a store scores exactly 50 before clamping.
            decimal laborPercent = income <= 0m ? 0m : (laborCost / income) * 100m;

            decimal netMargin = income <= 0m ? 0m : (net / income) * 100m;
            // For example, income 1000, expenses 800 and labor 300 give a net margin of 20% and
            // labor of 30%. The score is 50 + 12 - 7.5 = 54.5.
            decimal score = 50m + (netMargin * 0.6m) - (laborPercent * 0.25m);
            score = Math.Clamp(score, 0m, 100m);

            result.Add(new ExecutiveStoreSummary
            {
                StoreName = store,
                Income = Math.Round(income, 2, MidpointRounding.AwayFromZero),
                Expenses = Math.Round(expenses, 2, MidpointRounding.AwayFromZero),
                NetProfit = Math.Round(net, 2, MidpointRounding.AwayFromZero),
                LaborCostPercent = Math.Round(laborPercent, 2, MidpointRounding.AwayFromZero),
                StoreScore = Math.Round(score, 2, MidpointRounding.AwayFromZero)
            });
        }

        // OrderByDescending is a stable sort, so stores with equal scores stay in the alphabetical
        // order built above.
        return result.OrderByDescending(x => x.StoreScore).ToList();
    }
}

public sealed class ExecutiveExportService
{
    /// <summary>
    /// Columns come from reflection over T's public properties. The header row holds the property
    /// names, and each data row holds the FormatValue text of each property. The whole file is
    /// built in memory, so a cancellation during the row loop leaves no file behind.
    /// </summary>
    public async Task<string> ExportCsvAsync<T>(IReadOnlyList<T> rows, string baseFileName, CancellationToken ct = default)
    {
        string filePath = BuildPath(baseFileName, "csv");
        PropertyInfo[] props = typeof(T).GetProperties();

        var sb = new StringBuilder();
        sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(p.Name))));
        foreach (T row in rows)
        {
            ct.ThrowIfCancellationRequested();
            sb.AppendLine(string.Join(",", props.Select(p => EscapeCsv(FormatValue(p.GetValue(row))))));
        }

        await File.WriteAllTextAsync(filePath, sb.ToString(), ct);
        return filePath;
    }

    /// <summary>
    /// Writes SpreadsheetML XML with a .xml extension. Every cell, numbers included, is typed
    /// String and holds the same FormatValue text as the CSV export.
    /// </summary>
    public async Task<string> ExportExcelAsync<T>(IReadOnlyList<T> rows, string baseFileName, CancellationToken ct = default)
    {
        string filePath = BuildPath(baseFileName, "xml");
        PropertyInfo[] props = typeof(T).GetProperties();

        // The await using declaration flushes and closes the writer when the method ends, after
        // the closing tags are written.
        await using var writer = new StreamWriter(filePath, append: false, Encoding.UTF8);
        await writer.WriteLineAsync("<?xml version=\"1.0\"?>");
        await writer.WriteLineAsync("<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\">");
        await writer.WriteLineAsync("<Worksheet ss:Name=\"Executive\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\"><Table>");

        await writer.WriteLineAsync("<Row>");
        foreach (PropertyInfo p in props)
        {
            await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(p.Name)}</Data></Cell>");
        }
        await writer.WriteLineAsync("</Row>");

        foreach (T row in rows)
        {
            ct.ThrowIfCancellationRequested();
            await writer.WriteLineAsync("<Row>");
            foreach (PropertyInfo p in props)
            {
                string value = FormatValue(p.GetValue(row));
                await writer.WriteLineAsync($"<Cell><Data ss:Type=\"String\">{EscapeXml(value)}</Data></Cell>");
            }
            await writer.WriteLineAsync("</Row>");
        }

        await writer.WriteLineAsync("</Table></Worksheet></Workbook>");
        return filePath;
    }

    /// <summary>
    /// All drawing and saving run synchronously, and the path is returned through Task.FromResult.
    /// Cancellation is checked only at the start and once per store line.
    /// </summary>
    public Task<string> ExportPdfAsync(
        string companyName,
        DateTime startDate,
        DateTime endDate,
        ExecutiveDashboardData data,
        IReadOnlyList<ExecutiveDetailRow> rows,
        string baseFileName,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        string filePath = BuildPath(baseFileName, "pdf");
        PdfDocument document = new();
        PdfPage page = document.AddPage();
        var gfx = XGraphics.FromPdfPage(page);

        XFont titleFont = new("Segoe UI", 13, XFontStyleEx.Bold);
        XFont smallFont = new("Segoe UI", 10, XFontStyleEx.Regular);
        XFont metaFont = new("Segoe UI", 9, XFontStyleEx.Regular);

        // The y value tracks the next line's top edge in points from the page top. Each draw
        // advances it by a fixed step rather than by measured text height.
        double y = 24;
        gfx.DrawString($"{companyName} - Executive Owner Dashboard", titleFont, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 22), XStringFormats.TopLeft);
        y += 20;
        gfx.DrawString($"{startDate:yyyy-MM-dd} to {endDate:yyyy-MM-dd}", smallFont, XBrushes.DimGray, new XRect(20, y, page.Width.Point - 40, 16), XStringFormats.TopLeft);
        y += 18;

        gfx.DrawString(
            $"Net Profit: {data.Summary.NetProfit:N2} | Cash on Hand: {data.Summary.CashOnHand:N2} | AR: {data.Summary.ArOutstanding:N2} | AP: {data.Summary.ApOutstanding:N2}",
            metaFont,
            XBrushes.Black,
            new XRect(20, y, page.Width.Point - 40, 16),
            XStringFormats.TopLeft);
        y += 18;

        gfx.DrawString("Store Performance", smallFont, XBrushes.Black, new XRect(20, y, page.Width.Point - 40, 16), XStringFormats.TopLeft);
        y += 14;
        foreach (ExecutiveStoreSummary store in data.Stores)
        {
            ct.ThrowIfCancellationRequested();
            gfx.DrawString(
                $"{store.StoreName}: Net {store.NetProfit:N2}, Labor {store.LaborCostPercent:N2}%, Score {store.StoreScore:N2}",
                metaFont,
                XBrushes.Black,
                new XRect(24, y, page.Width.Point - 48, 14),
                XStringFormats.TopLeft);
            y += 13;

            // Once a line passes within 50 points of the page bottom, later lines go onto a fresh
            // page starting back at 24 points.
            if (y > page.Height.Point - 50)
            {
                page = document.AddPage();
                gfx = XGraphics.FromPdfPage(page);
                y = 24;
            }
        }

        y += 4;
        // This footer is drawn on whichever page the store loop ended on.
        gfx.DrawString($"Detail rows exported: {rows.Count:N0}", metaFont, XBrushes.DimGray, new XRect(20, y, page.Width.Point - 40, 14), XStringFormats.TopLeft);

        document.Save(filePath);
        document.Close();
        return Task.FromResult(filePath);
    }

    private static string BuildPath(string baseFileName, string ext)
    {
        // Invalid file-name characters act as separators. For example, "Q1/Q2 report" becomes
        // "Q1_Q2 report", and a name made only of invalid characters becomes "ExecutiveDashboard".
        string safeName = string.Join("_", baseFileName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)).Trim();
        if (string.IsNullOrWhiteSpace(safeName))
        {
            safeName = "ExecutiveDashboard";
        }

        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Exports");
        Directory.CreateDirectory(folder);

        // The name carries a local-time stamp to the second, so two exports with the same name and
        // extension in one second share a path, and the later one replaces the earlier.
        string fileName = $"{safeName}_{DateTime.Now:yyyyMMdd_HHmmss}.{ext}";
        return Path.Combine(folder, fileName);
    }

    /// <summary>
    /// Dates lose their time of day, and decimals are rounded to two places with group separators
    /// in the current culture. For example, 1234.567m becomes "1,234.57" under a culture that uses
    /// a comma separator.
    /// </summary>
    private static string FormatValue(object? value) =>
        value switch
        {
            null => string.Empty,
            DateTime dt => dt.ToString("yyyy-MM-dd"),
            decimal d => d.ToString("N2"),
            _ => value.ToString() ?? string.Empty
        };

    /// <summary>
    /// The ampersand is replaced first so that the ampersands of the entities added afterward are
    /// not escaped a second time.
    /// </summary>
    private static string EscapeXml(string value) =>
        value.Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal)
            .Replace("\"", "&quot;", StringComparison.Ordinal)
            .Replace("'", "&apos;", StringComparison.Ordinal);

    private static string EscapeCsv(string value)
    {
        // A value is quoted only when it contains a comma, a double quote or a line feed, and any
        // inner quotes are doubled. For example, "1,234.57" is written as "\"1,234.57\"".
        if (!value.Contains(',') && !value.Contains('"') && !value.Contains('\n'))
        {
            return value;
        }

        return "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
    }
}

using System.Globalization;
using System.Text;
using zendeDex.Models.Accounting;

namespace zendeDex.Services.Accounting.Exports;

/// <summary>
/// QuickBooks Desktop import file (IIF): one general-journal transaction per entry, the debit on
/// the TRNS line and the credit as a negative SPL line, with the store as the class.
/// </summary>
public sealed class DesktopIifJournalExporter : IPayrollJournalExporter
{
    /// <summary>
    /// This text doubles as the format key that PayrollJournalExportService matches, ignoring case,
    /// so changing it changes which requests select this exporter.
    /// </summary>
    public string FormatKey => "QuickBooks Desktop (IIF)";

    public Task<string> ExportAsync(Guid companyId, Guid payrollBatchId, IReadOnlyList<PayrollJournalEntry> entries, string targetDirectory, CancellationToken cancellationToken = default)
    {
        var sb = new StringBuilder();
        // The three "!" header rows declare the columns for TRNS and SPL lines and the end marker;
        // every transaction below follows that column order and ends with its own ENDTRNS line.
        sb.Append("!TRNS\tTRNSTYPE\tDATE\tACCNT\tCLASS\tAMOUNT\tDOCNUM\tMEMO\r\n");
        sb.Append("!SPL\tTRNSTYPE\tDATE\tACCNT\tCLASS\tAMOUNT\tDOCNUM\tMEMO\r\n");
        sb.Append("!ENDTRNS\r\n");
        // Every transaction in the file carries the same document number, derived from the batch
        // id.
        var docNum = JournalFile.DocNumber(payrollBatchId);
        foreach (var e in entries)
        {
            var date = e.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            var memo = JournalFile.Tab(e.Description);
            // The TRNS amount is positive and the SPL amount negative, so each TRNS/SPL pair sums
            // to zero. Account, class and memo pass through Tab because a stray tab or line break
            // would shift or split the fields.
            sb.Append($"TRNS\tGENERAL JOURNAL\t{date}\t{JournalFile.Tab(e.DebitAccount)}\t{JournalFile.Tab(e.StoreId)}\t{JournalFile.Money(e.Amount)}\t{docNum}\t{memo}\r\n");
            sb.Append($"SPL\tGENERAL JOURNAL\t{date}\t{JournalFile.Tab(e.CreditAccount)}\t{JournalFile.Tab(e.StoreId)}\t{JournalFile.Money(-e.Amount)}\t{docNum}\t{memo}\r\n");
            sb.Append("ENDTRNS\r\n");
        }

        return JournalFile.WriteAsync(targetDirectory, payrollBatchId, "qbd", ".iif", sb.ToString(), cancellationToken);
    }
}

/// <summary>
/// QuickBooks Online journal import (CSV): two rows per entry sharing a journal number, one
/// debit and one credit, with the store as the location.
/// </summary>
public sealed class OnlineCsvJournalExporter : IPayrollJournalExporter
{
    public string FormatKey => "QuickBooks Online (CSV)";

    public Task<string> ExportAsync(Guid companyId, Guid payrollBatchId, IReadOnlyList<PayrollJournalEntry> entries, string targetDirectory, CancellationToken cancellationToken = default)
    {
        var rows = new List<string[]> { new[] { "JournalNo", "JournalDate", "Account", "Debits", "Credits", "Description", "Location" } };
        var docNum = JournalFile.DocNumber(payrollBatchId);
        for (var i = 0; i < entries.Count; i++)
        {
            var e = entries[i];
            // The journal number is the document number plus the 1-based entry index, so an
            // entry's debit and credit rows share a number that no other entry in the file uses.
            var journalNo = $"{docNum}-{i + 1}";
            var date = e.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            // Both rows carry the positive amount; the side is given by which column is filled,
            // the other being left empty.
            rows.Add(new[] { journalNo, date, e.DebitAccount, JournalFile.Money(e.Amount), string.Empty, e.Description, e.StoreId });
            rows.Add(new[] { journalNo, date, e.CreditAccount, string.Empty, JournalFile.Money(e.Amount), e.Description, e.StoreId });
        }

        return JournalFile.WriteAsync(targetDirectory, payrollBatchId, "qbo", ".csv", JournalFile.Csv(rows), cancellationToken);
    }
}

/// <summary>
/// Xero manual journal import (CSV): the account code is the mapped code (the text before the
/// first space), debits positive and credits negative, the store as a tracking option.
/// </summary>
public sealed class XeroExporter : IPayrollJournalExporter
{
    public string FormatKey => "Xero";

    public Task<string> ExportAsync(Guid companyId, Guid payrollBatchId, IReadOnlyList<PayrollJournalEntry> entries, string targetDirectory, CancellationToken cancellationToken = default)
    {
        var rows = new List<string[]> { new[] { "*Narration", "*Date", "Description", "*AccountCode", "*TaxRate", "*Amount", "TrackingName1", "TrackingOption1" } };
        var narration = $"Payroll {JournalFile.DocNumber(payrollBatchId)}";
        foreach (var e in entries)
        {
            var date = e.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // AccountCode keeps only the text before the first space, so a mapped "code name"
            // account gives its code, and an unmapped key without spaces is sent whole.
            rows.Add(new[] { narration, date, e.Description, JournalFile.AccountCode(e.DebitAccount), "Tax Exempt", JournalFile.Money(e.Amount), "Store", e.StoreId });
            rows.Add(new[] { narration, date, e.Description, JournalFile.AccountCode(e.CreditAccount), "Tax Exempt", JournalFile.Money(-e.Amount), "Store", e.StoreId });
        }

        return JournalFile.WriteAsync(targetDirectory, payrollBatchId, "xero", ".csv", JournalFile.Csv(rows), cancellationToken);
    }
}

/// <summary>
/// Wave journal transactions (CSV): one debit row and one credit row per entry.
/// </summary>
public sealed class WaveExporter : IPayrollJournalExporter
{
    public string FormatKey => "Wave";

    public Task<string> ExportAsync(Guid companyId, Guid payrollBatchId, IReadOnlyList<PayrollJournalEntry> entries, string targetDirectory, CancellationToken cancellationToken = default)
    {
        var rows = new List<string[]> { new[] { "Date", "Account", "Description", "Debit", "Credit" } };
        foreach (var e in entries)
        {
            var date = e.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Wave rows have no store column, so the store is appended to the description in
            // parentheses, and left off when it is blank.
            var description = string.IsNullOrWhiteSpace(e.StoreId) ? e.Description : $"{e.Description} ({e.StoreId})";
            rows.Add(new[] { date, e.DebitAccount, description, JournalFile.Money(e.Amount), string.Empty });
            rows.Add(new[] { date, e.CreditAccount, description, string.Empty, JournalFile.Money(e.Amount) });
        }

        return JournalFile.WriteAsync(targetDirectory, payrollBatchId, "wave", ".csv", JournalFile.Csv(rows), cancellationToken);
    }
}

/// <summary>
/// Every field of every entry, one row per entry.
/// </summary>
public sealed class GenericCsvExporter : IPayrollJournalExporter
{
    public string FormatKey => "Generic CSV";

    public Task<string> ExportAsync(Guid companyId, Guid payrollBatchId, IReadOnlyList<PayrollJournalEntry> entries, string targetDirectory, CancellationToken cancellationToken = default)
    {
        var rows = new List<string[]> { new[] { "Date", "DebitAccount", "CreditAccount", "Amount", "StoreId", "IsCorrection", "Description", "PayrollBatchId", "CompanyId" } };
        foreach (var e in entries)
        {
            rows.Add(new[]
            {
                e.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), e.DebitAccount, e.CreditAccount, JournalFile.Money(e.Amount),
                e.StoreId, e.IsCorrection ? "true" : "false", e.Description, e.PayrollBatchId.ToString(), e.CompanyId.ToString()
            });
        }

        return JournalFile.WriteAsync(targetDirectory, payrollBatchId, "generic", ".csv", JournalFile.Csv(rows), cancellationToken);
    }
}

internal static class JournalFile
{
    /// <summary>
    /// The first 8 hex digits of the 32-digit "N" form, uppercased. Two batches whose ids share
    /// those 8 digits get the same document number.
    /// </summary>
    public static string DocNumber(Guid payrollBatchId) => $"PR-{payrollBatchId.ToString("N")[..8].ToUpperInvariant()}";

    /// <summary>
    /// Invariant culture with exactly two decimals and no thousands separator: 1234.5 gives
    /// "1234.50"; negative amounts get a leading "-".
    /// </summary>
    public static string Money(decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>"6000 Payroll Wages Expense" gives "6000"; text without a space is returned whole.</summary>
    public static string AccountCode(string account)
    {
        // A null account gives an empty code; trimming first means leading spaces do not yield an
        // empty code.
        var text = (account ?? string.Empty).Trim();
        var space = text.IndexOf(' ');
        return space < 0 ? text : text[..space];
    }

    /// <summary>IIF fields are tab separated, so tabs and line breaks inside a value become spaces.</summary>
    public static string Tab(string? value) => (value ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');

    public static string Csv(IEnumerable<string[]> rows)
    {
        var sb = new StringBuilder();
        foreach (var row in rows)
        {
            sb.Append(string.Join(",", row.Select(Quote))).Append("\r\n");
        }

        return sb.ToString();
    }

    private static string Quote(string? value)
    {
        var text = value ?? string.Empty;
        // A value is quoted only when it holds a comma, quote or line break, and inner quotes are
        // doubled: a"b becomes "a""b".
        return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? $"\"{text.Replace("\"", "\"\"")}\"" : text;
    }

    public static async Task<string> WriteAsync(string directory, Guid payrollBatchId, string formatTag, string extension, string content, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(directory);
        // The name is unique only to the second in local time; a second export of the same batch
        // and format within one second gets the same path and replaces the first file.
        var fileName = $"PayrollJournal_{formatTag}_{payrollBatchId.ToString("N")[..8]}_{DateTime.Now:yyyyMMdd_HHmmss}{extension}";
        var path = Path.Combine(directory, fileName);
        // UTF8Encoding(false) writes the file without a byte order mark.
        await File.WriteAllTextAsync(path, content, new UTF8Encoding(false), cancellationToken);
        return path;
    }
}

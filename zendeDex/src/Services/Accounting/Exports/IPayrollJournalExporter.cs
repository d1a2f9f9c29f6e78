/*
 * Contract for one export format, named by FormatKey: it writes a company payroll batch's journal
 * entries into a target directory and returns a string.
 */
using zendeDex.Models.Accounting;

namespace zendeDex.Services.Accounting.Exports;

public interface IPayrollJournalExporter
{
    string FormatKey { get; }

    Task<string> ExportAsync(
        Guid companyId,
        Guid payrollBatchId,
        IReadOnlyList<PayrollJournalEntry> entries,
        string targetDirectory,
        CancellationToken cancellationToken = default);
}

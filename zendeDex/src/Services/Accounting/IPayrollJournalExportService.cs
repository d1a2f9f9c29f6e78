/*
 * Contract for exporting a payroll batch's journal under a format key into an output directory. It
 * also lists the supported format keys and reads a company's export history.
 */
using zendeDex.Models.Accounting;

namespace zendeDex.Services.Accounting;

public interface IPayrollJournalExportService
{
    IReadOnlyList<string> Formats { get; }

    Task<string> ExportAsync(
        Guid companyId,
        Guid payrollBatchId,
        AccountingBasis basis,
        string formatKey,
        string outputDirectory,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<PayrollExportHistory>> GetExportHistoryAsync(Guid companyId, CancellationToken cancellationToken = default);
}

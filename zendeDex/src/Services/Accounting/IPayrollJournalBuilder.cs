/*
 * Contract that builds the journal entries of one company's payroll batch under a chosen
 * accounting basis.
 */
using zendeDex.Models.Accounting;

namespace zendeDex.Services.Accounting;

public interface IPayrollJournalBuilder
{
    Task<IReadOnlyList<PayrollJournalEntry>> BuildAsync(
        Guid companyId,
        Guid payrollBatchId,
        AccountingBasis basis,
        CancellationToken cancellationToken = default);
}

/*
 * Declares the payroll batch lifecycle for one company: save or delete drafts, finalize with
 * paychecks, then review, approve and lock the period, each step returning the batch. It also
 * reads batches and check and pay-stub print history, records printing, marks checks voided,
 * unvoided or reprinted, and sets the employer tax remittance date. Every call is scoped by
 * companyId.
 */
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Payroll;

public interface IPayrollBatchService
{
    Task<PayrollBatch> SaveDraftAsync(Guid companyId, PayrollBatch batch, CancellationToken cancellationToken = default);
    /// <summary>Deletes a draft batch.</summary>
    Task DeleteDraftAsync(Guid companyId, Guid payrollBatchId, CancellationToken cancellationToken = default);
    /// <summary>
    /// requireApproval defaults to true, and the paychecks are passed alongside the batch rather
    /// than inside it.
    /// </summary>
    Task<PayrollBatch> FinalizeBatchAsync(Guid companyId, PayrollBatch batch, IReadOnlyList<zendeDex.Models.Paycheck> paychecks, string changedBy, bool requireApproval = true, CancellationToken cancellationToken = default);
    /// <summary>
    /// Review, approval and locking take only the batch id and the acting user's name, not a batch
    /// object.
    /// </summary>
    Task<PayrollBatch> MarkReviewedAsync(Guid companyId, Guid payrollBatchId, string reviewedBy, CancellationToken cancellationToken = default);
    Task<PayrollBatch> ApproveBatchAsync(Guid companyId, Guid payrollBatchId, string approvedBy, CancellationToken cancellationToken = default);
    Task<PayrollBatch> LockPayrollPeriodAsync(Guid companyId, Guid payrollBatchId, string lockedBy, CancellationToken cancellationToken = default);
    Task<PayrollBatch?> GetBatchByIdAsync(Guid companyId, Guid payrollBatchId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<PayrollBatch>> GetBatchesAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<PrintedCheckHistory>> GetPrintedChecksAsync(Guid companyId, Guid? payrollBatchId = null, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<PrintedPayStubHistory>> GetPrintedPayStubsAsync(Guid companyId, Guid? payrollBatchId = null, CancellationToken cancellationToken = default);
    Task RecordBatchPrintedAsync(Guid companyId, Guid payrollBatchId, IReadOnlyList<zendeDex.Models.Paycheck> checks, CancellationToken cancellationToken = default);
    /// <summary>
    /// Pay-stub printing also takes a layout string, which check printing does not.
    /// </summary>
    Task RecordPayStubPrintedAsync(Guid companyId, Guid payrollBatchId, IReadOnlyList<zendeDex.Models.Paycheck> stubs, string layout, CancellationToken cancellationToken = default);
    /// <summary>
    /// Void, revert and check reprint identify a check by checkId, while pay-stub reprint uses
    /// paycheckId.
    /// </summary>
    Task MarkCheckVoidAsync(Guid companyId, Guid checkId, string changedBy, CancellationToken cancellationToken = default);
    Task RevertCheckVoidAsync(Guid companyId, Guid checkId, string changedBy, CancellationToken cancellationToken = default);
    Task MarkCheckReprintedAsync(Guid companyId, Guid checkId, string changedBy, CancellationToken cancellationToken = default);
    Task MarkPayStubReprintedAsync(Guid companyId, Guid paycheckId, string changedBy, CancellationToken cancellationToken = default);
    /// <summary>
    /// remittanceDate is nullable, so null can be passed as well as a date.
    /// </summary>
    Task SetEmployerPayrollTaxRemittanceDateAsync(Guid companyId, Guid payrollBatchId, DateTime? remittanceDate, CancellationToken cancellationToken = default);
}

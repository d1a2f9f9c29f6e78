/*
 * Deletes a payroll batch from the given company's database only while the batch is still a draft;
 * a missing or non-draft batch makes the call return quietly with no error.
 */
using zendeDex.Models.Payroll;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Payroll
{
    public sealed partial class PayrollBatchService : IPayrollBatchService
    {
        // ============================================================
        // Write operations
        // ============================================================

        public async Task DeleteDraftAsync(Guid companyId, Guid payrollBatchId, CancellationToken cancellationToken = default)
        {
            // A context is opened per company and disposed when the method ends.
            await using var db = _companyDbFactory.CreateDbContext(companyId);
            var batch = await db.PayrollBatches
                .FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);

            // Only draft batches may be removed.
            if (batch is null || batch.Status != PayrollBatchStatus.Draft)
                return;

            // Remove only marks the batch for deletion; SaveChangesAsync sends the delete.
            db.PayrollBatches.Remove(batch);
            await db.SaveChangesAsync(cancellationToken);
        }
    }
}

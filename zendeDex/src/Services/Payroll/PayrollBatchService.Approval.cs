using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Services.Security;
namespace zendeDex.Services.Payroll;

public sealed partial class PayrollBatchService : IPayrollBatchService
{
    public async Task<PayrollBatch?> ApproveBatchAsync(
        Guid companyId,
        Guid payrollBatchId,
        string approvedBy,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var batch = await db.PayrollBatches
            .FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);
        if (batch == null)
        {
            return null;
        }

        // A batch still Pending gets the approver recorded as reviewer too, so the review fields
        // are filled even when review was skipped; any other status keeps its existing review
        // fields.
        if (batch.ApprovalStatus == PayrollBatchApprovalStatus.Pending)
        {
            batch.ReviewedBy = approvedBy;
            batch.ReviewedAt = DateTime.UtcNow;
        }

        // Status is not checked here, so an already approved batch is approved again with a fresh
        // approver and timestamp.
        batch.ApprovalStatus = PayrollBatchApprovalStatus.Approved;
        batch.ApprovedBy = approvedBy;
        batch.ApprovedAt = DateTime.UtcNow;

        // Returns null without saving when the batch id is not found.
        await db.SaveChangesAsync(cancellationToken);
        return batch;
    }
}

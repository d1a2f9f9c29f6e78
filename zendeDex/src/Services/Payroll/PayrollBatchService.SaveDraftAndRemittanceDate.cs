/*
 * Saves payroll batches through a context created per call for the given company. One method
 * upserts a batch by BatchId, forcing Draft status; the other sets or clears a stored batch's
 * employer payroll tax remittance date.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models.Payroll;
using zendeDex.EFile;

namespace zendeDex.Services.Payroll;

public sealed partial class PayrollBatchService : IPayrollBatchService
{
    public async Task<PayrollBatch> SaveDraftAsync(Guid companyId, PayrollBatch batch, CancellationToken cancellationToken = default)
    {
        await using CompanyDbContext dbContext = _companyDbFactory.CreateDbContext(companyId);

        batch.CompanyId = companyId;
        batch.Status = PayrollBatchStatus.Draft;
        // A default CreatedAt is replaced with the current UTC time, while a supplied value is
        // kept.
        batch.CreatedAt = batch.CreatedAt == default ? DateTime.UtcNow : batch.CreatedAt;

        PayrollBatch? existing = await dbContext.PayrollBatches
            .FirstOrDefaultAsync(x => x.BatchId == batch.BatchId, cancellationToken);

        if (existing is null)
        {
            dbContext.PayrollBatches.Add(batch);
        }
        else
        {
            // SetValues copies only scalar properties onto the tracked row, so the Employees
            // collection is assigned separately.
            dbContext.Entry(existing).CurrentValues.SetValues(batch);
            existing.Employees = batch.Employees;
        }

        await dbContext.SaveChangesAsync(cancellationToken);

        return batch;
    }

    public async Task SetEmployerPayrollTaxRemittanceDateAsync(
        Guid companyId,
        Guid payrollBatchId,
        DateTime? remittanceDate,
        CancellationToken cancellationToken = default)
    {
        await using CompanyDbContext dbContext = _companyDbFactory.CreateDbContext(companyId);

        PayrollBatch? batch = await dbContext.PayrollBatches
            .FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);

        // An unknown batch id is ignored without error.
        if (batch is null)
        {
            return;
        }

        // A null date clears any stored remittance date.
        batch.EmployerPayrollTaxRemittanceDate = remittanceDate;
        await dbContext.SaveChangesAsync(cancellationToken);
    }
}

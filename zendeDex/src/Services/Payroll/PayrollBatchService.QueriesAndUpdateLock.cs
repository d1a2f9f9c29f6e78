/*
 * Reads payroll batches and their printed check and pay stub histories, and takes an update lock
 * on a batch. Each method opens its own company-scoped context from the factory and disposes it
 * before returning, so no state carries over between calls. The read methods use no-tracking
 * queries. The lock method loads the batch and then issues a conditional SQL update to claim the
 * lock.
 */
using zendeDex.Database;
using Microsoft.EntityFrameworkCore;
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Payroll;

public sealed partial class PayrollBatchService : IPayrollBatchService
{
    public async Task<PayrollBatch> GetBatchByIdAsync(
        Guid companyId,
        Guid payrollBatchId,
        CancellationToken cancellationToken = default)
    {
        await using var dbContext = _companyDbFactory.CreateDbContext(companyId);

        // FirstOrDefaultAsync yields null when no batch has this id.
        return await dbContext.PayrollBatches
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);
    }
    public async Task<IReadOnlyList<PayrollBatch>> GetPayrollBatchesAsync(
    Guid companyId,
    CancellationToken cancellationToken = default)
    {
        await using var dbContext = _companyDbFactory.CreateDbContext(companyId);

        // Newest batches come first, ordered by CreatedAt.
        return await dbContext.PayrollBatches
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.CreatedAt)
            .ToListAsync(cancellationToken);
    }
    
    
    
    public async Task<IReadOnlyList<PrintedCheckHistory>> GetPrintedChecksAsync(
    Guid companyId,
    Guid? payrollBatchId = null,
    CancellationToken cancellationToken = default)
    {
        await using var dbContext = _companyDbFactory.CreateDbContext(companyId);

        IQueryable<PrintedCheckHistory> query = dbContext.PrintedCheckHistories
            .AsNoTracking()
            .AsQueryable();

        // When no batch id is given, every printed check for the company context is returned,
        // newest first.
        if (payrollBatchId.HasValue)
            query = query.Where(x => x.PayrollBatchId == payrollBatchId.Value);

        return await query
            .OrderByDescending(x => x.PrintedAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<PrintedPayStubHistory>> GetPrintedPayStubsAsync(
        Guid companyId,
        Guid? payrollBatchId = null,
        CancellationToken cancellationToken = default)
    {
        await using var dbContext = _companyDbFactory.CreateDbContext(companyId);

        IQueryable<PrintedPayStubHistory> query = dbContext.PrintedPayStubHistories
            .AsNoTracking()
            .AsQueryable();

        // This uses the same optional filter as the printed checks query, so a null id returns all
        // pay stub history.
        if (payrollBatchId.HasValue)
            query = query.Where(x => x.PayrollBatchId == payrollBatchId.Value);

        return await query
            .OrderByDescending(x => x.PrintedAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<PayrollBatch> TryLockPayrollBatchAsync(
    Guid payrollBatchId,
    Guid companyId,
    string lockedBy,
    CancellationToken cancellationToken = default)
    {
        await using var dbContext = _companyDbFactory.CreateDbContext(companyId);

        var batch = await dbContext.PayrollBatches
            .FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);

        // A missing batch produces a placeholder that carries only the two ids, with no lock
        // attempted.
        if (batch is null)
            return new PayrollBatch
            {
                BatchId = payrollBatchId,
                CompanyId = companyId
            };

        // The WHERE clause matches only an unlocked row, so of two concurrent callers only one
        // changes a row and the other gets 0. The interpolated values are sent as parameters.
        var result = await dbContext.Database.ExecuteSqlInterpolatedAsync($@"
            UPDATE payroll_batch
            SET is_locked_for_update = TRUE,
                locked_at = NOW(),
                locked_by = {lockedBy}
            WHERE batch_id = {payrollBatchId}
              AND company_id = {companyId}
              AND (is_locked_for_update = FALSE OR is_locked_for_update IS NULL);
        ", cancellationToken);

        // The tracked entity is not saved here. These assignments only shape the returned object,
        // telling the caller whether this call took the lock.
        batch.IsLockedForUpdate = result > 0;
        batch.LockedBy = lockedBy;

        return batch;
    }
}

/*
 * Stores payroll corrections in a per-company database and moves them from draft to finalized.
 * Each method opens its own context for the given company from the factory and disposes it when
 * done. Saving and finalizing both upsert by CorrectionId: a missing row is inserted, otherwise
 * the incoming values are copied onto the tracked row. Finalizing also links the correction
 * paycheck and batch to the correction, upserts all three in one SaveChanges, and only then writes
 * an employee audit entry through the employee service.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Payroll;

public sealed class PayrollCorrectionService : IPayrollCorrectionService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly IEmployeeService _employeeService;

    public PayrollCorrectionService(ICompanyDbContextFactory companyDbFactory, IEmployeeService employeeService)
    {
        _companyDbFactory = companyDbFactory;
        _employeeService = employeeService;
    }

    /// <summary>
    /// Reads without change tracking and returns the employee's corrections newest first, or an
    /// empty list when there are none.
    /// </summary>
    public async Task<IReadOnlyList<PayrollCorrection>> GetEmployeeCorrectionsAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.PayrollCorrections.AsNoTracking()
            .Where(x => x.EmployeeId == employeeId)
            .OrderByDescending(x => x.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    public async Task<PayrollCorrection> SaveDraftAsync(Guid companyId, PayrollCorrection correction, CancellationToken cancellationToken = default)
    {
        correction.Status = PayrollCorrectionStatus.Draft;
        // A CreatedAt equal to default(DateTime) counts as unset, so re-saving a draft keeps its
        // first timestamp instead of resetting it.
        correction.CreatedAt = correction.CreatedAt == default ? DateTime.UtcNow : correction.CreatedAt;
        // Falls back to the operating-system user name when no creator was supplied.
        correction.CreatedBy = string.IsNullOrWhiteSpace(correction.CreatedBy) ? Environment.UserName : correction.CreatedBy;
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var existing = await db.PayrollCorrections.FirstOrDefaultAsync(x => x.CorrectionId == correction.CorrectionId, cancellationToken);
        if (existing is null)
        {
            db.PayrollCorrections.Add(correction);
        }
        else
        {
            // SetValues copies every mapped property, including the Draft status set above, so a
            // finalized correction saved again through this path drops back to Draft.
            db.Entry(existing).CurrentValues.SetValues(correction);
        }

        await db.SaveChangesAsync(cancellationToken);
        return correction;
    }

    public async Task<PayrollCorrection> FinalizeAsync(
        Guid companyId,
        PayrollCorrection correction,
        Paycheck correctionPaycheck,
        PayrollBatch correctionBatch,
        CancellationToken cancellationToken = default)
    {
        correction.Status = PayrollCorrectionStatus.Finalized;
        correction.CreatedAt = correction.CreatedAt == default ? DateTime.UtcNow : correction.CreatedAt;
        correction.CreatedBy = string.IsNullOrWhiteSpace(correction.CreatedBy) ? Environment.UserName : correction.CreatedBy;

        // These links are set before anything is saved, so the paycheck, batch and correction are
        // written together by the single SaveChanges below.
        correctionPaycheck.IsCorrection = true;
        correctionPaycheck.PayrollCorrectionId = correction.CorrectionId;
        correctionPaycheck.PayrollBatchId = correctionBatch.BatchId;
        correctionBatch.IsCorrectionBatch = true;
        // Points the correction batch back at the batch that the correction amends.
        correctionBatch.CorrectionSourceBatchId = correction.OriginalPayrollBatchId;

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var existing = await db.PayrollCorrections.FirstOrDefaultAsync(x => x.CorrectionId == correction.CorrectionId, cancellationToken);
        if (existing is null)
        {
            db.PayrollCorrections.Add(correction);
        }
        else
        {
            db.Entry(existing).CurrentValues.SetValues(correction);
        }

        var existingBatch = await db.PayrollBatches.FirstOrDefaultAsync(x => x.BatchId == correctionBatch.BatchId, cancellationToken);
        if (existingBatch is null)
        {
            db.PayrollBatches.Add(correctionBatch);
        }
        else
        {
            db.Entry(existingBatch).CurrentValues.SetValues(correctionBatch);
        }

        // The paycheck is looked up by its correction, so finalizing the same correction twice
        // updates the existing paycheck row (keeping its key) instead of inserting a second one.
        var existingPaycheck = await db.Paychecks.FirstOrDefaultAsync(x => x.PayrollCorrectionId == correction.CorrectionId, cancellationToken);
        if (existingPaycheck is null)
        {
            db.Paychecks.Add(correctionPaycheck);
        }
        else
        {
            // Without this, SetValues would copy the new paycheck's Id onto the tracked row.
            correctionPaycheck.Id = existingPaycheck.Id;
            db.Entry(existingPaycheck).CurrentValues.SetValues(correctionPaycheck);
        }
        // If this save fails, no audit entry is written, because the audit call only runs after it
        // returns.
        await db.SaveChangesAsync(cancellationToken);
        // The audit entry is written in a separate call after the save, so a failure here leaves
        // the finalized correction already stored.
        await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
        {
            Id = Guid.NewGuid(),
            EmployeeId = correction.EmployeeId,
            Action = "PayrollCorrectionFinalized",
            ChangedBy = correction.CreatedBy,
            Details = $"{correction.CorrectionType}: {correction.Description}. Net delta {correction.NetPayDelta:C}."
        }, cancellationToken);
        // Returns the same instance that was passed in, with its status, timestamp and creator now
        // filled in.
        return correction;
    }
}

/*
 * Stores and reads provider-platform records (filing submissions, compliance alerts, I-9 records,
 * tax-rule version audits, ACH transfers and audit events) in a per-company database. Every method
 * opens its own context from the factory for the given company id, does one operation and disposes
 * the context, so no tracked state carries over between calls. Writes save immediately. Reads use
 * no-tracking queries, and every list comes back newest first. The I-9 save is the only method
 * that inserts or updates depending on an existing row, matched by employee id.
 */
using zendeDex.Database;
using zendeDex.Models.Provider;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Provider;

public sealed class ProviderPlatformRepository : IProviderPlatformRepository
{
    /// <summary>
    /// Creates a fresh context per call, bound to the database of the company id passed in; the
    /// repository holds no context of its own.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbFactory;

    public ProviderPlatformRepository(ICompanyDbContextFactory companyDbFactory)
    {
        _companyDbFactory = companyDbFactory;
    }

    public async Task SaveFilingSubmissionAsync(Guid companyId, ProviderFilingSubmission submission, CancellationToken cancellationToken = default)
    {
        // The context is disposed when the method returns, so the saved entity is not tracked
        // afterwards.
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        db.Set<ProviderFilingSubmission>().Add(submission);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task UpdateFilingSubmissionAsync(Guid companyId, ProviderFilingSubmission submission, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Update attaches the detached entity and marks its properties modified, so the row is
        // written from the caller's values. This pairs with the no-tracking reads, whose results
        // are detached and can be edited and passed back here.
        db.Set<ProviderFilingSubmission>().Update(submission);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task<ProviderFilingSubmission?> GetFilingSubmissionAsync(Guid companyId, Guid submissionId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Returns null when no submission in this company's database has the id.
        return await db.Set<ProviderFilingSubmission>().AsNoTracking().FirstOrDefaultAsync(x => x.Id == submissionId, cancellationToken);
    }

    public async Task<IReadOnlyList<ProviderFilingSubmission>> ListFilingSubmissionsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.Set<ProviderFilingSubmission>()
            .AsNoTracking()
            .OrderByDescending(x => x.CreatedAtUtc)
            .ToListAsync(cancellationToken);
    }

    public async Task SaveComplianceAlertAsync(Guid companyId, ProviderComplianceAlert alert, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        db.Set<ProviderComplianceAlert>().Add(alert);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<ProviderComplianceAlert>> ListOpenComplianceAlertsAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.Set<ProviderComplianceAlert>()
            .AsNoTracking()
            .Where(x => !x.IsResolved)
            .OrderByDescending(x => x.CreatedAtUtc)
            .ToListAsync(cancellationToken);
    }

    public async Task SaveEmployeeI9Async(Guid companyId, EmployeeI9Record record, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Queried with tracking so that changes assigned to the existing entity below are detected
        // by SaveChanges; only the first row for the employee is used.
        var existing = await db.Set<EmployeeI9Record>()
            .FirstOrDefaultAsync(x => x.EmployeeId == record.EmployeeId, cancellationToken);
        if (existing == null)
            db.Set<EmployeeI9Record>().Add(record);
        else
        {
            // Only these fields are copied onto the stored row; anything else on the incoming
            // record is ignored in this branch, and the incoming object itself is never attached.
            existing.Section1CompletedOn = record.Section1CompletedOn;
            existing.Section2CompletedOn = record.Section2CompletedOn;
            existing.DocumentListJson = record.DocumentListJson;
            existing.StoragePath = record.StoragePath;
            existing.IsComplete = record.IsComplete;
            existing.UpdatedAtUtc = record.UpdatedAtUtc;
        }

        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task<EmployeeI9Record?> GetEmployeeI9Async(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        return await db.Set<EmployeeI9Record>().AsNoTracking().FirstOrDefaultAsync(x => x.EmployeeId == employeeId, cancellationToken);
    }

    public async Task SaveTaxRuleVersionAuditAsync(Guid companyId, ProviderTaxRuleVersionAudit audit, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        db.Set<ProviderTaxRuleVersionAudit>().Add(audit);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<ProviderTaxRuleVersionAudit>> ListTaxRuleVersionAuditsAsync(Guid companyId, int taxYear, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Filters by exact tax year, then orders by when each rule version was applied.
        return await db.Set<ProviderTaxRuleVersionAudit>()
            .AsNoTracking()
            .Where(x => x.TaxYear == taxYear)
            .OrderByDescending(x => x.AppliedAtUtc)
            .ToListAsync(cancellationToken);
    }

    public async Task SaveAchTransferAsync(Guid companyId, AchProviderTransfer transfer, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        db.Set<AchProviderTransfer>().Add(transfer);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task UpdateAchTransferAsync(Guid companyId, AchProviderTransfer transfer, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        db.Set<AchProviderTransfer>().Update(transfer);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<AchProviderTransfer>> ListAchTransfersAsync(Guid companyId, Guid? payrollBatchId, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var q = db.Set<AchProviderTransfer>().AsNoTracking().AsQueryable();
        // A null batch id returns every transfer for the company; a value restricts the list to
        // that payroll batch.
        if (payrollBatchId.HasValue)
            q = q.Where(x => x.PayrollBatchId == payrollBatchId.Value);
        return await q.OrderByDescending(x => x.CreatedAtUtc).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Audit events are only inserted; this class offers no way to change one afterwards.
    /// </summary>
    public async Task AppendAuditEventAsync(Guid companyId, ProviderAuditEvent auditEvent, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        db.Set<ProviderAuditEvent>().Add(auditEvent);
        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<ProviderAuditEvent>> ListAuditEventsAsync(Guid companyId, DateTime? sinceUtc, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var q = db.Set<ProviderAuditEvent>().AsNoTracking().AsQueryable();
        // The bound is inclusive: an event that occurred exactly at sinceUtc is returned. A null
        // value returns all events.
        if (sinceUtc.HasValue)
            q = q.Where(x => x.OccurredAtUtc >= sinceUtc.Value);
        return await q.OrderByDescending(x => x.OccurredAtUtc).ToListAsync(cancellationToken);
    }
}

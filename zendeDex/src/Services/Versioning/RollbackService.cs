/*
 * Restores a company's data from a stored snapshot, either whole or limited to one employee, one
 * payroll batch, or settings alone. RollbackAsync logs the attempt, checks the snapshot, takes a
 * full pre-rollback snapshot as a recovery point, then decrypts and deserializes the payload and
 * hands it to one private apply method chosen by scope. Each apply method that touches tables
 * opens its own company context and transaction, saves, runs REINDEX, then commits.
 * GetPreRollbackSafetyIssuesAsync only reports conditions and is not called by RollbackAsync, so
 * any check before a rollback is up to the caller. The settings step empties the same per-company
 * sync queue file that the safety check reads.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Benefits;
using zendeDex.Models.Payroll;
using zendeDex.Models.StateFiling;
using zendeDex.Models.Versioning;
using zendeDex.Services.Recovery;
using zendeDex.Models.Recovery;

namespace zendeDex.Services.Versioning;

public sealed class RollbackService : IRollbackService
{
    /// <summary>
    /// _appContextFactory reaches the shared application database that holds submission and state
    /// filing history by CompanyId, while _companyDbFactory opens a separate database per company
    /// id.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _appContextFactory;
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly ISettingsService _settingsService;
    private readonly ICompanyService _companyService;
    private readonly ISnapshotService _snapshotService;
    private readonly IRecoveryLogService _recoveryLogService;

    public RollbackService(
        IDbContextFactory<AppDbContext> appContextFactory,
        ICompanyDbContextFactory companyDbFactory,
        ISettingsService settingsService,
        ICompanyService companyService,
        ISnapshotService snapshotService,
        IRecoveryLogService recoveryLogService)
    {
        _appContextFactory = appContextFactory;
        _companyDbFactory = companyDbFactory;
        _settingsService = settingsService;
        _companyService = companyService;
        _snapshotService = snapshotService;
        _recoveryLogService = recoveryLogService;
    }

    /// <summary>
    /// Runs each check in turn and collects readable messages; an empty list means none of the four
    /// conditions was found. Nothing here blocks a rollback.
    /// </summary>
    public async Task<IReadOnlyList<string>> GetPreRollbackSafetyIssuesAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        var issues = new List<string>();
        // Created synchronously and disposed in the finally block, so the company context is
        // closed before the application context is opened.
        var db = _companyDbFactory.CreateDbContext(companyId);
        try
        {
            var hasDraftPayroll = await db.PayrollBatches.AnyAsync(x => x.Status == PayrollBatchStatus.Draft, cancellationToken);
            if (hasDraftPayroll)
                issues.Add("There are open payroll batches in Draft status.");
        }
        finally
        {
            await db.DisposeAsync();
        }

        var appDb = await _appContextFactory.CreateDbContextAsync(cancellationToken);
        try
        {
            var hasFailedFederalSubmission = await appDb.SubmissionHistory.AnyAsync(x => x.CompanyId == companyId && !x.Success, cancellationToken);
            if (hasFailedFederalSubmission)
                issues.Add("There are unsent/failed federal submission records.");

            // Both sides are cast to int, so the entity's Status is matched by numeric value
            // against StateFilingStatus.Submitted.
            var hasSubmittedStateFiling = await appDb.StateFilingHistory.AnyAsync(x => x.CompanyId == companyId && (int)x.Status == (int)StateFilingStatus.Submitted, cancellationToken);
            if (hasSubmittedStateFiling)
                issues.Add("There are state filings still in Submitted status.");
        }
        finally
        {
            await appDb.DisposeAsync();
        }

        // The "N" format gives the company id as 32 hex digits without hyphens; this path must
        // stay identical to the one ApplySettingsRollbackAsync writes.
        var file = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "zendeDex", "Sync", $"queue_{companyId:N}.json");
        if (File.Exists(file))
        {
            var json = await File.ReadAllTextAsync(file, cancellationToken);
            // A missing file, a blank file or exactly "[]" after trimming counts as an empty
            // queue; any other text, such as "[ ]" or unparsable content, is reported as pending.
            if (!string.IsNullOrWhiteSpace(json) && json.Trim() != "[]")
                issues.Add("Pending sync operations are present.");
        }

        return issues;
    }

    /// <summary>
    /// Expected failures come back as a RollbackResult with Success false rather than as
    /// exceptions. The attempt log, snapshot lookup and pre-rollback snapshot happen before the try
    /// block, so exceptions from those calls reach the caller.
    /// </summary>
    public async Task<RollbackResult> RollbackAsync(
        Guid companyId,
        Guid snapshotId,
        RollbackScope scope,
        Guid? targetEntityId,
        string userId,
        string deviceId,
        CancellationToken cancellationToken = default)
    {
        await _recoveryLogService.WriteAsync(
            "SnapshotRollbackAttempt",
            RecoverySeverity.Warning,
            $"Rollback attempt snapshot={snapshotId} scope={scope} by {userId} on {deviceId}.");

        var snapshot = await _snapshotService.GetSnapshotAsync(snapshotId, cancellationToken);
        if (snapshot == null)
            return new RollbackResult { Success = false, Message = "Snapshot not found." };
        // Mismatched company ids are rejected unless the snapshot's CompanyId is Guid.Empty.
        if (snapshot.CompanyId != companyId && snapshot.CompanyId != Guid.Empty)
            return new RollbackResult { Success = false, Message = "Snapshot company mismatch." };

        // Taken before the payload is read, so a recovery point exists even when deserialization
        // or an apply step fails later; its id is written to the success log and the audit entry.
        Snapshot preRollback = await _snapshotService.CreateFullCompanySnapshotAsync(
            companyId,
            "Pre-Rollback Snapshot",
            "Pre-Rollback",
            userId,
            cancellationToken);

        try
        {
            var payload = await _snapshotService.GetDecryptedPayloadJsonAsync(snapshot, cancellationToken);
            // Web defaults read camelCase property names without regard to case.
            var envelope = JsonSerializer.Deserialize<SnapshotPayloadEnvelope>(payload, new JsonSerializerOptions(JsonSerializerDefaults.Web));
            if (envelope == null)
                return new RollbackResult { Success = false, Message = "Snapshot payload is invalid." };

            switch (scope)
            {
                case RollbackScope.EntireCompany:
                    await ApplyFullRollbackAsync(companyId, envelope, cancellationToken);
                    break;
                case RollbackScope.Employee:
                    // Employee and PayrollBatch scopes need targetEntityId; EntireCompany and
                    // SettingsOnly ignore it.
                    if (!targetEntityId.HasValue)
                        return new RollbackResult { Success = false, Message = "Employee rollback requires an employee id." };
                    await ApplyEmployeeRollbackAsync(companyId, envelope, targetEntityId.Value, cancellationToken);
                    break;
                case RollbackScope.PayrollBatch:
                    if (!targetEntityId.HasValue)
                        return new RollbackResult { Success = false, Message = "Payroll batch rollback requires a batch id." };
                    await ApplyPayrollBatchRollbackAsync(companyId, envelope, targetEntityId.Value, cancellationToken);
                    break;
                case RollbackScope.SettingsOnly:
                    await ApplySettingsRollbackAsync(companyId, envelope, cancellationToken);
                    break;
            }

            // Reached only when the chosen apply method returns without throwing, so success is
            // logged and audited after the data is written.
            await _recoveryLogService.WriteAsync(
                "SnapshotRollbackSuccess",
                RecoverySeverity.Info,
                $"Rollback success snapshot={snapshotId} scope={scope}; recovery point={preRollback.SnapshotId}.",
                true,
                false);
            await _companyService.AddAuditLogAsync(new CompanyAuditLog
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                Action = "SnapshotRollback",
                ChangedBy = userId,
                Details = $"Rollback successful from snapshot {snapshotId}. Scope={scope}. Device={deviceId}. RecoveryPoint={preRollback.SnapshotId}."
            }, cancellationToken);
            return new RollbackResult { Success = true, Message = "Rollback completed successfully." };
        }
        catch (Exception ex)
        {
            // Any exception from decryption, deserialization or an apply step ends here.
            // Transactions that already committed stay committed; for example, if a full rollback
            // fails while saving settings, the restored tables remain, and the pre-rollback
            // snapshot is the way back.
            await _recoveryLogService.WriteAsync(
                "SnapshotRollbackFailed",
                RecoverySeverity.Critical,
                $"Rollback failed snapshot={snapshotId}: {ex.Message}");
            return new RollbackResult { Success = false, Message = "Rollback failed: " + ex.Message };
        }
    }

    /// <summary>
    /// Every caller runs this after SaveChangesAsync and before committing, so the statement
    /// executes inside that caller's open transaction.
    /// </summary>
    private static async Task ReindexAsync(
        CompanyDbContext db,
        CancellationToken cancellationToken
    )
    {
        await db.Database.ExecuteSqlRawAsync(
            "REINDEX;",
            cancellationToken
        );
    }

    /// <summary>
    /// Replaces every employee, tax setup, leave balance, benefit enrollment, payroll batch and
    /// paycheck row with the snapshot's lists, then restores settings and the company record.
    /// </summary>
    private async Task ApplyFullRollbackAsync(Guid companyId, SnapshotPayloadEnvelope envelope, CancellationToken cancellationToken)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        await using var tx = await db.Database.BeginTransactionAsync(cancellationToken);

        // All rows are loaded so they can be deleted through the change tracker.
        var paychecks = await db.Paychecks.ToListAsync(cancellationToken);
        var batches = await db.PayrollBatches.ToListAsync(cancellationToken);
        var enrollments = await db.EmployeeBenefitEnrollments.ToListAsync(cancellationToken);
        var taxSetups = await db.EmployeeTaxSetups.ToListAsync(cancellationToken);
        var leave = await db.EmployeeLeaveBalances.ToListAsync(cancellationToken);
        var employees = await db.Employees.ToListAsync(cancellationToken);

        db.Paychecks.RemoveRange(paychecks);
        db.PayrollBatches.RemoveRange(batches);
        db.EmployeeBenefitEnrollments.RemoveRange(enrollments);
        db.EmployeeTaxSetups.RemoveRange(taxSetups);
        db.EmployeeLeaveBalances.RemoveRange(leave);
        db.Employees.RemoveRange(employees);
        // Saving the deletes first clears the deleted entities from the tracker, so snapshot rows
        // reusing the same keys can be added without a key conflict.
        await db.SaveChangesAsync(cancellationToken);

        // Null or empty lists are skipped, so a table the snapshot has no rows for stays empty
        // after the delete above.
        if (envelope.Employees?.Count > 0) db.Employees.AddRange(envelope.Employees);
        if (envelope.EmployeeTaxSetups?.Count > 0) db.EmployeeTaxSetups.AddRange(envelope.EmployeeTaxSetups);
        if (envelope.EmployeeLeaveBalances?.Count > 0) db.EmployeeLeaveBalances.AddRange(envelope.EmployeeLeaveBalances);
        if (envelope.EmployeeBenefitEnrollments?.Count > 0) db.EmployeeBenefitEnrollments.AddRange(envelope.EmployeeBenefitEnrollments);
        if (envelope.PayrollBatches?.Count > 0) db.PayrollBatches.AddRange(envelope.PayrollBatches);
        if (envelope.Paychecks?.Count > 0) db.Paychecks.AddRange(envelope.Paychecks);
        await db.SaveChangesAsync(cancellationToken);
        await ReindexAsync(db, cancellationToken);
        await tx.CommitAsync(cancellationToken);

        // Settings, the company record and the sync queue file are restored only after the table
        // transaction commits and are not covered by it.
        await ApplySettingsRollbackAsync(companyId, envelope, cancellationToken);
        if (envelope.Company != null)
            await _companyService.UpdateAsync(envelope.Company, cancellationToken);
    }

    /// <summary>
    /// Upserts the employee, tax setup and leave balance for one employee and replaces that
    /// employee's benefit enrollments, all in one save.
    /// </summary>
    private async Task ApplyEmployeeRollbackAsync(Guid companyId, SnapshotPayloadEnvelope envelope, Guid employeeId, CancellationToken cancellationToken)
    {
        // A dedicated Employee field in the envelope is used as-is; otherwise the matching entry
        // from the Employees list is taken.
        var employee = envelope.Employee ?? envelope.Employees?.FirstOrDefault(x => x.Id == employeeId);
        if (employee == null)
            throw new InvalidOperationException("Employee snapshot payload missing target employee.");

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        await using var tx = await db.Database.BeginTransactionAsync(cancellationToken);

        var existingEmployee = await db.Employees.FirstOrDefaultAsync(x => x.Id == employeeId, cancellationToken);
        // SetValues copies the snapshot's property values onto the tracked row, so the existing
        // entity is updated in place instead of being replaced.
        if (existingEmployee == null)
            db.Employees.Add(employee);
        else
            db.Entry(existingEmployee).CurrentValues.SetValues(employee);

        var taxSetup = envelope.EmployeeTaxSetup ?? envelope.EmployeeTaxSetups?.FirstOrDefault(x => x.EmployeeId == employeeId);
        if (taxSetup != null)
        {
            var existingTax = await db.EmployeeTaxSetups.FirstOrDefaultAsync(x => x.EmployeeId == employeeId, cancellationToken);
            if (existingTax == null)
                db.EmployeeTaxSetups.Add(taxSetup);
            else
                db.Entry(existingTax).CurrentValues.SetValues(taxSetup);
        }

        var leave = envelope.EmployeeLeaveBalance ?? envelope.EmployeeLeaveBalances?.FirstOrDefault(x => x.EmployeeId == employeeId);
        if (leave != null)
        {
            var existingLeave = await db.EmployeeLeaveBalances.FirstOrDefaultAsync(x => x.EmployeeId == employeeId, cancellationToken);
            if (existingLeave == null)
                db.EmployeeLeaveBalances.Add(leave);
            else
                db.Entry(existingLeave).CurrentValues.SetValues(leave);
        }

        // Prefers EmployeeBenefits, then enrollments filtered by employee, else an empty list.
        // With the empty list every current enrollment of the employee is removed and none is
        // added, leaving zero enrollments.
        var benefits = envelope.EmployeeBenefits
                       ?? envelope.EmployeeBenefitEnrollments?.Where(x => x.EmployeeId == employeeId).ToList()
                       ?? new List<EmployeeBenefitEnrollment>();
        var existingBenefits = await db.EmployeeBenefitEnrollments.Where(x => x.EmployeeId == employeeId).ToListAsync(cancellationToken);
        if (existingBenefits.Count > 0)
            db.EmployeeBenefitEnrollments.RemoveRange(existingBenefits);
        if (benefits.Count > 0)
            db.EmployeeBenefitEnrollments.AddRange(benefits);

        // One save applies the employee, tax, leave and benefit changes together within the
        // transaction.
        await db.SaveChangesAsync(cancellationToken);
        await ReindexAsync(db, cancellationToken);
        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Restores one payroll batch and swaps that batch's paychecks for the snapshot's Paychecks
    /// list.
    /// </summary>
    private async Task ApplyPayrollBatchRollbackAsync(Guid companyId, SnapshotPayloadEnvelope envelope, Guid payrollBatchId, CancellationToken cancellationToken)
    {
        var batch = envelope.PayrollBatch;
        // The envelope must carry a PayrollBatch whose BatchId equals the requested id; a list of
        // batches is not searched.
        if (batch == null || batch.BatchId != payrollBatchId)
            throw new InvalidOperationException("Snapshot payload does not include the selected payroll batch.");

        await using var db = _companyDbFactory.CreateDbContext(companyId);
        await using var tx = await db.Database.BeginTransactionAsync(cancellationToken);

        var existingBatch = await db.PayrollBatches.FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);
        if (existingBatch == null)
            db.PayrollBatches.Add(batch);
        else
        {
            db.Entry(existingBatch).CurrentValues.SetValues(batch);
            // SetValues only copies property values, so the Employees collection is assigned
            // separately.
            existingBatch.Employees = batch.Employees;
        }

        var existingPaychecks = await db.Paychecks.Where(x => x.PayrollBatchId == payrollBatchId).ToListAsync(cancellationToken);
        if (existingPaychecks.Count > 0)
            db.Paychecks.RemoveRange(existingPaychecks);
        // Every paycheck in envelope.Paychecks is added, with no filter on PayrollBatchId.
        if (envelope.Paychecks?.Count > 0)
            db.Paychecks.AddRange(envelope.Paychecks);

        await db.SaveChangesAsync(cancellationToken);
        await ReindexAsync(db, cancellationToken);
        await tx.CommitAsync(cancellationToken);
    }

    /// <summary>
    /// Saves the snapshot's settings and company record when present, then resets the company's
    /// sync queue file.
    /// </summary>
    private async Task ApplySettingsRollbackAsync(Guid companyId, SnapshotPayloadEnvelope envelope, CancellationToken cancellationToken)
    {
        if (envelope.Settings != null)
            await _settingsService.SaveAsync(envelope.Settings, cancellationToken);

        // The company record is updated here only when companyId is not Guid.Empty.
        if (companyId != Guid.Empty && envelope.Company != null)
            await _companyService.UpdateAsync(envelope.Company, cancellationToken);

        var root = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "zendeDex", "Sync");
        // CreateDirectory does nothing if the folder exists; writing "[]" gives a queue that
        // GetPreRollbackSafetyIssuesAsync treats as empty, so any pending sync operations are
        // dropped.
        Directory.CreateDirectory(root);
        await File.WriteAllTextAsync(
            Path.Combine(root, $"queue_{companyId:N}.json"),
            "[]",
            cancellationToken);
    }
}

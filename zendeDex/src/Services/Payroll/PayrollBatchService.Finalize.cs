/*
 * Finalizes one company's payroll batch. It first requires paychecks, at least one active
 * employee, no period lock and, by default, approval. It then stages a replacement of the batch's
 * earlier non-correction paychecks and tax accruals. The run is rejected if another batch already
 * holds live paychecks for the same employees and period, or if the tax snapshot capture reports
 * failures. All staged rows go to one SaveChangesAsync call, and one employee audit log per
 * paycheck is written after that save.
 */
using zendeDex.EFile;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Services.Payroll;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Cryptography;

namespace zendeDex.Services.Payroll;

public sealed partial class PayrollBatchService : IPayrollBatchService
{
    public async Task<PayrollBatch> FinalizeBatchAsync(
        Guid companyId,
        PayrollBatch batch,
        IReadOnlyList<Paycheck> paychecks,
        string changedBy,
        bool requireApproval = true,
        CancellationToken cancellationToken = default)
    {
        // A null or empty list is rejected before any database context is opened.
        if (paychecks == null || paychecks.Count == 0)
        {
            throw new InvalidOperationException("Cannot finalize payroll because no employee paychecks were generated.");
        }

        // Every read and staged write below shares this per-company context, which is disposed
        // when the method returns.
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var hasActiveEmployees = await db.Employees.AsNoTracking()
            .AnyAsync(x => x.Status == EmployeeStatus.Active, cancellationToken)
            .ConfigureAwait(false);
        if (!hasActiveEmployees)
        {
            throw new InvalidOperationException("Cannot finalize payroll because this company has no active employees.");
        }

        // Loaded with tracking so it can be updated in place; null means this batch has never been
        // stored and will be inserted.
        var storedBatch = await db.PayrollBatches.FirstOrDefaultAsync(
            x => x.BatchId == batch.BatchId,
            cancellationToken).ConfigureAwait(false);
        // A locked batch for the same period blocks finalization, and so does a lock on the
        // batch being finalized.
        var periodLockedBatch = await db.PayrollBatches.AsNoTracking().FirstOrDefaultAsync(
            x => x.CompanyId == companyId
                 && x.IsPeriodLocked
                 && x.PayPeriodStart == batch.PayPeriodStart
                 && x.PayPeriodEnd == batch.PayPeriodEnd
                 && x.BatchId != batch.BatchId,
            cancellationToken).ConfigureAwait(false);
        // The null-safe comparison treats a batch with no stored row as unlocked.
        if (periodLockedBatch != null || storedBatch?.IsPeriodLocked == true)
        {
            throw new InvalidOperationException("This payroll period is locked. Create a correction batch if changes are needed.");
        }

        // The stored status wins over the caller's object, so setting Approved on the passed batch
        // has no effect once a row exists. For example, stored Pending with passed Approved still
        // throws when requireApproval is true.
        var effectiveApprovalStatus = storedBatch?.ApprovalStatus ?? batch.ApprovalStatus;
        if (requireApproval && effectiveApprovalStatus != PayrollBatchApprovalStatus.Approved)
        {
            throw new InvalidOperationException("Payroll batch must be approved before finalization.");
        }

        // Review, approval and lock fields are copied from the stored row so that SetValues below
        // writes them back unchanged instead of taking the caller's values.
        if (storedBatch != null)
        {
            batch.ApprovalStatus = storedBatch.ApprovalStatus;
            batch.ReviewedBy = storedBatch.ReviewedBy;
            batch.ReviewedAt = storedBatch.ReviewedAt;
            batch.ApprovedBy = storedBatch.ApprovedBy;
            batch.ApprovedAt = storedBatch.ApprovedAt;
            batch.IsPeriodLocked = storedBatch.IsPeriodLocked;
            batch.PeriodLockedBy = storedBatch.PeriodLockedBy;
            batch.PeriodLockedAt = storedBatch.PeriodLockedAt;
        }

        batch.CompanyId = companyId;
        batch.Status = PayrollBatchStatus.Finalized;
        batch.FinalizedAt = DateTime.UtcNow;
        // Only non-void direct deposit checks count; checks of 1000 and 500 plus a void 300 give
        // 1500.
        batch.DirectDepositTotal = paychecks.Where(x => x.IsDirectDeposit && !x.IsVoid).Sum(x => x.NetPay);
        // An existing creation time is kept; only an unset value gets the current time.
        batch.CreatedAt = batch.CreatedAt == default ? DateTime.UtcNow : batch.CreatedAt;

        if (storedBatch == null)
        {
            db.PayrollBatches.Add(batch);
        }
        else
        {
            // SetValues copies scalar properties only, so the Employees navigation is assigned
            // separately.
            db.Entry(storedBatch).CurrentValues.SetValues(batch);
            storedBatch.Employees = batch.Employees;
        }

        // Times are dropped so the duplicate query compares whole dates.
        var periodStart = batch.PayPeriodStart.Date;
        var periodEnd = batch.PayPeriodEnd.Date;
        var employeeIds = paychecks.Select(x => x.EmployeeId).Distinct().ToList();
        // Re-finalizing replaces this batch's regular paychecks; correction paychecks are left in
        // place.
        var existingPaychecks = await db.Paychecks
            .Where(x => x.PayrollBatchId == batch.BatchId && !x.IsCorrection)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        if (existingPaychecks.Count > 0)
        {
            db.Paychecks.RemoveRange(existingPaychecks);
        }

        // Every accrual tied to this batch is removed; at most one fresh accrual is added later.
        var existingAccruals = await db.PayrollTaxLiabilityAccruals
            .Where(a => a.PayrollBatchId == batch.BatchId)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        if (existingAccruals.Count > 0)
        {
            db.PayrollTaxLiabilityAccruals.RemoveRange(existingAccruals);
        }

        // Rows in this batch are excluded because they are being replaced; void and correction
        // checks never count as duplicates.
        var duplicateCandidates = await db.Paychecks
            .AsNoTracking()
            .Where(x => employeeIds.Contains(x.EmployeeId)
                        && !x.IsVoid
                        && !x.IsCorrection
                        && x.PeriodStart == periodStart
                        && x.PeriodEnd == periodEnd
                        && x.PayrollBatchId != batch.BatchId)
            .Select(x => new { x.EmployeeId, x.PayDate, x.PayrollBatchId })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        if (duplicateCandidates.Count > 0)
        {
            var employeeNames = await db.Employees.AsNoTracking()
                .Where(x => employeeIds.Contains(x.Id))
                .Select(x => new { x.Id, x.FullName })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);
            // A blank name falls back to the employee id so the message always identifies someone.
            var nameMap = employeeNames.ToDictionary(
                x => x.Id,
                x => string.IsNullOrWhiteSpace(x.FullName) ? x.Id.ToString() : x.FullName);

            // Each employee is listed once, with the pay date of the first matching row.
            var duplicateEmployees = duplicateCandidates
                .GroupBy(x => x.EmployeeId)
                .Select(g =>
                {
                    var sample = g.First();
                    var name = nameMap.TryGetValue(sample.EmployeeId, out var value) ? value : sample.EmployeeId.ToString();
                    return $"{name} ({sample.PayDate:d})";
                })
                .ToList();

            // Throwing before any save discards the staged removals along with the context.
            throw new InvalidOperationException(
                $"Duplicate payroll detected for period {periodStart:d} - {periodEnd:d}. " +
                $"Existing paycheck(s) already finalized for employee(s): {string.Join(", ", duplicateEmployees)}.");
        }

        var taxSnapshotCapture = await BuildTaxSnapshotCaptureAsync(
            db,
            companyId,
            batch,
            paychecks,
            cancellationToken).ConfigureAwait(false);
        // Failure messages are deduplicated case-insensitively before joining, so a repeated
        // message appears once.
        if (taxSnapshotCapture.Failures.Count > 0)
        {
            throw new InvalidOperationException(
                "Payroll tax validation gate failed: " +
                string.Join("; ", taxSnapshotCapture.Failures.Distinct(StringComparer.OrdinalIgnoreCase)));
        }

        // Ruleset versions already stored for this company are dropped so they are not inserted
        // twice.
        if (taxSnapshotCapture.RulesetVersions.Count > 0)
        {
            var taxYears = taxSnapshotCapture.RulesetVersions
                .Select(x => x.TaxYear)
                .Distinct()
                .ToList();
            var jurisdictions = taxSnapshotCapture.RulesetVersions
                .Select(x => x.JurisdictionCode)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            var versionKeys = taxSnapshotCapture.RulesetVersions
                .Select(x => x.VersionKey)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // The three Contains filters only narrow the query. A row can match a year from one
            // version and a jurisdiction from another.
            var existingRulesetKeys = await db.PayrollTaxRulesetVersions
                .AsNoTracking()
                .Where(x =>
                    x.CompanyId == companyId
                    && taxYears.Contains(x.TaxYear)
                    && jurisdictions.Contains(x.JurisdictionCode)
                    && versionKeys.Contains(x.VersionKey))
                .Select(x => BuildRulesetIdentityKey(x.CompanyId, x.JurisdictionCode, x.TaxYear, x.VersionKey))
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Exact matching on the full identity key removes those cross-combinations.
            var existingRulesetKeySet = existingRulesetKeys
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            taxSnapshotCapture.RulesetVersions = taxSnapshotCapture.RulesetVersions
                .Where(x => !existingRulesetKeySet.Contains(
                    BuildRulesetIdentityKey(x.CompanyId, x.JurisdictionCode, x.TaxYear, x.VersionKey)))
                .ToList();
        }

        db.Paychecks.AddRange(paychecks);

        // A null result means no accrual row is written for this batch.
        var accrual = TryBuildPayrollTaxLiabilityAccrual(companyId, batch, paychecks);
        if (accrual != null)
        {
            db.PayrollTaxLiabilityAccruals.Add(accrual);
        }

        if (taxSnapshotCapture.Snapshots.Count > 0)
        {
            db.PayrollTaxComputationSnapshots.AddRange(taxSnapshotCapture.Snapshots);
        }

        if (taxSnapshotCapture.RulesetVersions.Count > 0)
        {
            db.PayrollTaxRulesetVersions.AddRange(taxSnapshotCapture.RulesetVersions);
        }

        // The audit entry is built from the same capture that passed the gate, so it reflects what
        // was saved.
        db.AuditTrailEntries.Add(
            BuildFinalizationGateCertificateAudit(companyId, batch, paychecks, changedBy, requireApproval, taxSnapshotCapture));

        // The deferral ledger entries are applied with reverse false and tied to this batch in the
        // same save as the paychecks.
        MutateTaxDeferralLedgerForChecks(
            db,
            companyId,
            paychecks,
            changedBy,
            reverse: false,
            auditBatchId: batch.BatchId);

        // Only errors that IsMissingOptionalPayrollTaxTableError recognises are caught. After
        // DropPendingPayrollTaxArtifacts, the save is retried once, and any other error or a
        // second failure propagates.
        try
        {
            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (DbUpdateException ex) when (IsMissingOptionalPayrollTaxTableError(ex))
        {
            DropPendingPayrollTaxArtifacts(db);
            await db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        // These logs are written one at a time after the batch is saved. A failure here leaves the
        // finalized batch in place with only some logs written.
        foreach (var check in paychecks)
        {
            await _employeeService.AddAuditLogAsync(
                companyId,
                new EmployeeAuditLog
                {
                    Id = Guid.NewGuid(),
                    EmployeeId = check.EmployeeId,
                    Action = "PayrollBatchFinalized",
                    ChangedBy = changedBy,
                    Details = $"Included in payroll batch {batch.BatchId} for {batch.PayPeriodStart:d}-{batch.PayPeriodEnd:d}. " +
                              $"Gross {check.GrossPay:C}, Net {check.NetPay:C}."
                },
                cancellationToken).ConfigureAwait(false);
        }

        // The caller's batch instance is returned, now carrying the stored approval and lock
        // fields and the finalization values.
        return batch;
    }
}

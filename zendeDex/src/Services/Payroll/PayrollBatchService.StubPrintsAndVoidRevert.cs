/*
 * Records pay-stub printing and reverts a paycheck void, keeping the batch's payroll tax liability
 * accrual in step with the change. Stub printing upserts one history row per non-void paycheck. A
 * void revert clears the void flags, sends the check to the tax deferral ledger with reverse set
 * to false, and rebuilds the accrual for the batch. All of that is saved in one context, and an
 * employee audit entry is written afterwards. The accrual helper only stages changes, so the
 * caller must save.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Payroll;

public sealed partial class PayrollBatchService : IPayrollBatchService
{
    public async Task RecordPayStubPrintedAsync(
        Guid companyId,
        Guid payrollBatchId,
        IReadOnlyList<Paycheck> stubs,
        string layout,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // Any other value, including null, becomes "Single"; for example "threeperpage" becomes
        // "ThreePerPage" and "Double" becomes "Single".
        var normalizedLayout = string.Equals(layout, "ThreePerPage", StringComparison.OrdinalIgnoreCase)
            ? "ThreePerPage"
            : "Single";
        foreach (var stub in stubs.Where(x => !x.IsVoid))
        {
            // A reprint keeps the first PrintedAt and only overwrites the layout.
            var existing = await db.PrintedPayStubHistories.FirstOrDefaultAsync(x => x.PaycheckId == stub.Id, cancellationToken);
            if (existing is null)
            {
                db.PrintedPayStubHistories.Add(new PrintedPayStubHistory
                {
                    PaycheckId = stub.Id,
                    EmployeeId = stub.EmployeeId,
                    PayrollBatchId = payrollBatchId,
                    PayDate = stub.PayDate,
                    PrintedAt = DateTime.UtcNow,
                    PrintLayout = normalizedLayout
                });
            }
            else
            {
                existing.PrintLayout = normalizedLayout;
            }
        }

        // One save commits every new and updated history row together.
        await db.SaveChangesAsync(cancellationToken);
    }

    private static async Task RefreshPayrollTaxLiabilityAccrualInContextAsync(
        CompanyDbContext db,
        Guid companyId,
        Guid payrollBatchId,
        CancellationToken cancellationToken)
    {
        var batch = await db.PayrollBatches.AsNoTracking().FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);
        // Old accruals are removed before the batch check, so a missing batch leaves the batch
        // with no accrual once saved.
        var existingAccruals = await db.PayrollTaxLiabilityAccruals.Where(x => x.PayrollBatchId == payrollBatchId).ToListAsync(cancellationToken);
        if (existingAccruals.Count > 0)
        {
            db.PayrollTaxLiabilityAccruals.RemoveRange(existingAccruals);
        }

        if (batch is null)
        {
            return;
        }

        // Only non-void checks feed the rebuilt accrual. The void flag is tested on the tracked
        // rows (TryBuildPayrollTaxLiabilityAccrual), not in SQL, so a void or revert pending in
        // this context counts.
        var checks = await db.Paychecks.Where(x => x.PayrollBatchId == payrollBatchId).ToListAsync(cancellationToken);
        // A null result adds nothing, so after removal the batch has no accrual row.
        var accrual = TryBuildPayrollTaxLiabilityAccrual(companyId, batch, checks);
        if (accrual is not null)
        {
            db.PayrollTaxLiabilityAccruals.Add(accrual);
        }
    }

    public async Task RevertCheckVoidAsync(Guid companyId, Guid checkId, string changedBy, CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // The history row and the paycheck are handled independently; either may be absent.
        var row = await db.PrintedCheckHistories.FirstOrDefaultAsync(x => x.CheckId == checkId, cancellationToken);
        if (row is not null)
        {
            row.VoidStatus = false;
        }

        var check = await db.Paychecks.FirstOrDefaultAsync(x => x.Id == checkId, cancellationToken);
        if (check is not null)
        {
            check.IsVoid = false;
            MutateTaxDeferralLedgerForChecks(db, companyId, new[] { check }, changedBy, reverse: false, auditBatchId: check.PayrollBatchId);
        }

        // This runs after IsVoid is cleared, so the tracked check is counted in the rebuilt
        // accrual; there is no refresh when the check is missing or has no batch.
        if (check?.PayrollBatchId is { } batchIdAfterRevert)
        {
            await RefreshPayrollTaxLiabilityAccrualInContextAsync(db, companyId, batchIdAfterRevert, cancellationToken);
        }

        // One save commits the flags, ledger changes and accrual replacement together.
        await db.SaveChangesAsync(cancellationToken);

        if (check is not null)
        {
            // The audit entry is written only after the save, so a failure here leaves the revert
            // already committed.
            await _employeeService.AddAuditLogAsync(
                companyId,
                new EmployeeAuditLog
                {
                    Id = Guid.NewGuid(),
                    EmployeeId = check.EmployeeId,
                    Action = "CheckVoidReverted",
                    ChangedBy = changedBy,
                    Details = $"Void reverted for check #{check.CheckNumber}."
                },
                cancellationToken);
        }
    }
}

/*
 * These methods change payroll records for one company: they lock a payroll period, stamp check
 * and pay stub reprints, and void a check. Each call opens its own company database context from
 * the factory and disposes it on return. Reprint and void calls write an employee audit log only
 * after their database save succeeds, so a failed save leaves no log entry. Voiding also sends the
 * paycheck to the tax deferral ledger and the tax liability accrual helpers before saving.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Payroll
{
    public sealed partial class PayrollBatchService
    {
        /// <summary>
        /// Returns null when the batch id is not found in this company's database; otherwise
        /// returns the tracked batch after it is saved.
        /// </summary>
        public async Task<PayrollBatch?> LockPayrollPeriodAsync(Guid companyId, Guid payrollBatchId, string lockedBy, CancellationToken cancellationToken = default)
        {
            await using var db = _companyDbFactory.CreateDbContext(companyId);
            var batch = await db.PayrollBatches.FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);
            if (batch == null)
                return null;

            // Nothing checks for an earlier lock, so locking again overwrites PeriodLockedBy and
            // PeriodLockedAt with the newest caller and UTC time.
            batch.IsPeriodLocked = true;
            batch.PeriodLockedBy = lockedBy;
            batch.PeriodLockedAt = DateTime.UtcNow;
            await db.SaveChangesAsync(cancellationToken);
            return batch;
        }

        /// <summary>
        /// If no printed history row matches checkId, the method does nothing and writes no audit
        /// entry.
        /// </summary>
        public async Task MarkCheckReprintedAsync(Guid companyId, Guid checkId, string changedBy, CancellationToken cancellationToken = default)
        {
            await using var db = _companyDbFactory.CreateDbContext(companyId);
            var printed = await db.PrintedCheckHistories.FirstOrDefaultAsync(x => x.CheckId == checkId, cancellationToken);
            if (printed != null)
            {
                // Only the latest reprint time is kept, because each reprint overwrites the
                // previous value.
                printed.ReprintedAt = DateTime.UtcNow;
                await db.SaveChangesAsync(cancellationToken);
                await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
                {
                    Id = Guid.NewGuid(),
                    EmployeeId = printed.EmployeeId,
                    Action = "CheckReprint",
                    ChangedBy = changedBy,
                    Details = $"Check #{printed.CheckNumber} reprinted."
                }, cancellationToken);
            }
        }

        public async Task MarkPayStubReprintedAsync(Guid companyId, Guid paycheckId, string changedBy, CancellationToken cancellationToken = default)
        {
            await using var db = _companyDbFactory.CreateDbContext(companyId);
            var printed = await db.PrintedPayStubHistories.FirstOrDefaultAsync(x => x.PaycheckId == paycheckId, cancellationToken);
            if (printed != null)
            {
                printed.ReprintedAt = DateTime.UtcNow;
                await db.SaveChangesAsync(cancellationToken);

                // The details text shows the paycheck Guid, unlike the check reprint log, which
                // shows the check number.
                await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
                {
                    Id = Guid.NewGuid(),
                    EmployeeId = printed.EmployeeId,
                    Action = "PayStubReprint",
                    ChangedBy = changedBy,
                    Details = $"Pay stub for check #{paycheckId} reprinted."
                }, cancellationToken);
            }
        }

        /// <summary>
        /// The same checkId is matched against PrintedCheckHistories.CheckId and Paychecks.Id, and
        /// either record may be missing on its own.
        /// </summary>
        public async Task MarkCheckVoidAsync(Guid companyId, Guid checkId, string changedBy, CancellationToken cancellationToken = default)
        {
            await using var db = _companyDbFactory.CreateDbContext(companyId);
            var printed = await db.PrintedCheckHistories.FirstOrDefaultAsync(x => x.CheckId == checkId, cancellationToken);
            if (printed != null)
            {
                printed.VoidStatus = true;
            }

            var paycheck = await db.Paychecks.FirstOrDefaultAsync(x => x.Id == checkId, cancellationToken);
            if (paycheck != null)
            {
                // The ledger is changed with reverse set to true while the paycheck is not yet
                // flagged IsVoid, and the paycheck's batch id is used for the audit.
                MutateTaxDeferralLedgerForChecks(
                    db,
                    companyId,
                    new[] { paycheck },
                    changedBy,
                    reverse: true,
                    auditBatchId: paycheck.PayrollBatchId);
                paycheck.IsVoid = true;
                // Only paychecks linked to a batch refresh that batch's accrual, and they do it on
                // this same context.
                if (paycheck.PayrollBatchId is { } payrollBatchIdForAccrual)
                    await RefreshPayrollTaxLiabilityAccrualInContextAsync(db, companyId, payrollBatchIdForAccrual, cancellationToken);
            }

            // One save commits the history flag, the ledger changes, the void flag and whatever
            // the accrual refresh tracked.
            await db.SaveChangesAsync(cancellationToken);

            // The audit entry uses the paycheck's employee and check number, so a void with no
            // paycheck writes no entry.
            if (paycheck != null)
            {
                await _employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
                {
                    Id = Guid.NewGuid(),
                    EmployeeId = paycheck.EmployeeId,
                    Action = "CheckVoid",
                    ChangedBy = changedBy,
                    Details = $"Check #{paycheck.CheckNumber} was marked void."
                }, cancellationToken);
            }
        }
    }
}

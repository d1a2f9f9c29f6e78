using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Payroll;

/// <summary>
/// Manages payroll batches and tracks which check numbers and pay stubs have
/// been printed for each payroll batch.
/// </summary>
public sealed partial class PayrollBatchService : IPayrollBatchService
{
    /// <summary>
    /// Records each physical check in <paramref name="checks"/> against the given batch,
    /// stamping the print date, and marks the batch as printed. Checks that already
    /// have a printed check history entry are not recorded again.
    /// </summary>
    public async Task RecordBatchPrintedAsync(
        Guid companyId,
        Guid payrollBatchId,
        IReadOnlyList<Paycheck> checks,
        CancellationToken cancellationToken = default)
    {
        await using var dbContext = _companyDbFactory.CreateDbContext(companyId);

        // Only physical checks are recorded: direct deposits, voided checks and checks without a
        // number are skipped, so CheckNumber is known to have a value further down.
        var physicalChecks = checks
            .Where(x => !x.IsDirectDeposit && !x.IsVoid && x.CheckNumber.HasValue);

        foreach (var check in physicalChecks)
        {
            var paycheck = await dbContext.Paychecks
                .FirstOrDefaultAsync(p => p.Id == check.Id, cancellationToken);
            // If the paycheck row is not found, its number is not written, but a history entry is
            // still added for it.
            if (paycheck != null)
                paycheck.CheckNumber = check.CheckNumber;

            var existing = await dbContext.PrintedCheckHistories
                .FirstOrDefaultAsync(
                    x => x.CheckId == check.Id,
                    cancellationToken);

            // There is at most one history entry per check, so recording the same batch again adds
            // no duplicates and keeps the first check number and print date.
            if (existing == null)
            {
                dbContext.PrintedCheckHistories.Add(new PrintedCheckHistory
                {
                    CheckId = check.Id,
                    EmployeeId = check.EmployeeId,
                    PayrollBatchId = payrollBatchId,
                    CheckNumber = check.CheckNumber!.Value,
                    PrintedAt = DateTime.UtcNow
                });
            }
        }

        // The batch is marked printed even when no check qualifies, such as with an empty list.
        var batch = await dbContext.PayrollBatches
            .FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);

        // A missing batch does not stop the check records from being saved; only the status change
        // is skipped.
        if (batch is not null)
            batch.Status = PayrollBatchStatus.Printed;

        // A single save commits the check numbers, history entries and batch status together.
        await dbContext.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Records that the pay stub of <paramref name="paycheckId"/> was reprinted.
    /// The original paycheck, earnings, and all payments are left untouched - only
    /// the stub history is updated and the reprint is logged for the employee -
    /// so reprinting never alters the original pay.
    /// </summary>
    public async Task RecordPrintedPayStubAsync(
        Guid paycheckId,
        Guid companyId,
        string layout,
        string? changedBy = null,
        CancellationToken cancellationToken = default)
    {
        await using var dbContext = _companyDbFactory.CreateDbContext(companyId);

        var history = await dbContext.PrintedPayStubHistories
            .FirstOrDefaultAsync(x => x.PaycheckId == paycheckId, cancellationToken);

        // A stub with no print history is neither updated nor logged.
        if (history == null)
            return;

        history.ReprintedAt = DateTime.UtcNow;
        history.PrintLayout = layout;

        // The reprint date is saved before the audit entry is written through the employee
        // service, so it stays saved even if that call fails.
        await dbContext.SaveChangesAsync(cancellationToken);

        await _employeeService.AddAuditLogAsync(
            companyId,
            new EmployeeAuditLog
            {
                Id = Guid.NewGuid(),
                EmployeeId = history.EmployeeId,
                Action = "PayStubReprint",
                ChangedBy = changedBy,
                Details = $"Pay stub reprinted for paycheck {history.PaycheckId} (layout: {history.PrintLayout}).",
            },
            cancellationToken);
    }

    /// <summary>
    /// Marks a batch as reviewed and clears any earlier approval.
    /// </summary>
    public async Task<PayrollBatch?> MarkReviewedAsync(
        Guid companyId,
        Guid payrollBatchId,
        string? reviewedBy = null,
        CancellationToken cancellationToken = default)
    {
        await using var dbContext = _companyDbFactory.CreateDbContext(companyId);

        var batch = await dbContext.PayrollBatches
            .FirstOrDefaultAsync(x => x.BatchId == payrollBatchId, cancellationToken);

        if (batch is null)
            return null;

        batch.ApprovalStatus = PayrollBatchApprovalStatus.Reviewed;
        batch.ReviewedBy = reviewedBy;
        batch.ReviewedAt = DateTime.UtcNow;
        // Clearing the approval means the batch has to be approved again after each review.
        batch.ApprovedBy = null;
        batch.ApprovedAt = null;

        await dbContext.SaveChangesAsync(cancellationToken);

        return batch;
    }
}

/*
 * Reverses a finalized payroll batch by writing a new correction batch whose paychecks mirror the
 * originals with every amount negated. The original batch and its paychecks are loaded through a
 * per-company database context. The correction batch and its paychecks are built in memory and its
 * totals are summed from them. The original is marked Reversed, and all of it is saved in one
 * SaveChanges call. Audit entries are written per employee through the employee service only after
 * that save.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Payroll;

public sealed class PayrollReversalService(ICompanyDbContextFactory companyDbFactory, IEmployeeService employeeService) : IPayrollReversalService
{
    /// <summary>
    /// Returns the id of the new correction batch. Throws InvalidOperationException when the batch
    /// is missing, already reversed or has no paychecks.
    /// </summary>
    public async Task<Guid> ReverseBatchAsync(Guid companyId, Guid originalBatchId, string reason, string changedBy, CancellationToken cancellationToken = default)
    {
        await using var db = companyDbFactory.CreateDbContext(companyId);
        var original = await db.PayrollBatches.FirstOrDefaultAsync(x => x.BatchId == originalBatchId, cancellationToken);
        if (original is null) throw new InvalidOperationException("Original batch not found.");
        // Reversing a batch twice would post a second set of negative paychecks, so a batch
        // already marked Reversed is refused.
        if (original.Status == PayrollBatchStatus.Reversed) throw new InvalidOperationException("This batch is already reversed.");

        var originalChecks = await db.Paychecks.Where(x => x.PayrollBatchId == originalBatchId).ToListAsync(cancellationToken);
        // A batch with no paychecks is refused before anything is added, so no empty correction
        // batch is ever created.
        if (originalChecks.Count == 0) throw new InvalidOperationException("No paychecks found to reverse.");

        var correctionBatchId = Guid.NewGuid();
        // The correction keeps the original pay period but is dated today. It is created already
        // Finalized and points back to the original through CorrectionSourceBatchId.
        var correction = new PayrollBatch
        {
            BatchId = correctionBatchId,
            CompanyId = companyId,
            PayPeriodStart = original.PayPeriodStart,
            PayPeriodEnd = original.PayPeriodEnd,
            PayDate = DateTime.Today,
            Status = PayrollBatchStatus.Finalized,
            CreatedAt = DateTime.UtcNow,
            FinalizedAt = DateTime.UtcNow,
            IsCorrectionBatch = true,
            CorrectionSourceBatchId = originalBatchId
        };

        var reversalChecks = new List<Paycheck>();
        foreach (var p in originalChecks)
        {
            // Each amount is the negation of the original, so the two net to zero. For example,
            // gross 1000 and net 780 become -1000 and -780. IsDirectDeposit is copied so deposit
            // totals offset the same way.
            reversalChecks.Add(new Paycheck
            {
                Id = Guid.NewGuid(), EmployeeId = p.EmployeeId, PeriodStart = p.PeriodStart, PeriodEnd = p.PeriodEnd, PayDate = DateTime.Today,
                HoursWorked = -p.HoursWorked, OvertimeHours = -p.OvertimeHours, PieceWork = -p.PieceWork,
                TipCash = -p.TipCash, TipCheck = -p.TipCheck, TipPay = -p.TipPay,
                GrossPay = -p.GrossPay, SupplementalWagesAmount = -p.SupplementalWagesAmount,
                SocialSecurityTax = -p.SocialSecurityTax, MedicareTax = -p.MedicareTax,
                FederalWithholding = -p.FederalWithholding, StateWithholding = -p.StateWithholding, LocalWithholding = -p.LocalWithholding,
                BenefitPreTaxDeductions = -p.BenefitPreTaxDeductions, BenefitPostTaxDeductions = -p.BenefitPostTaxDeductions,
                BenefitEmployeeTraditional401k = -p.BenefitEmployeeTraditional401k, BenefitEmployeeRoth401k = -p.BenefitEmployeeRoth401k,
                BenefitEmployeeSection125 = -p.BenefitEmployeeSection125, BenefitEmployeeHsa = -p.BenefitEmployeeHsa,
                BenefitImputedIncome = -p.BenefitImputedIncome,
                OtherDeductions = -p.OtherDeductions, AdditionalDeductions = -p.AdditionalDeductions,
                NetPay = -p.NetPay, IsDirectDeposit = p.IsDirectDeposit, IsCorrection = true,
                PayrollBatchId = correctionBatchId, CreatedAt = DateTime.UtcNow, Notes = $"Reversal of paycheck {p.Id}. Reason: {reason}"
            });
        }

        correction.TotalGross = reversalChecks.Sum(x => x.GrossPay);
        correction.TotalNet = reversalChecks.Sum(x => x.NetPay);
        // Only the five withholding and payroll tax fields count as taxes here; benefit and other
        // deductions are left out of TotalTaxes.
        correction.TotalTaxes = reversalChecks.Sum(x => x.FederalWithholding + x.StateWithholding + x.LocalWithholding + x.SocialSecurityTax + x.MedicareTax);
        correction.DirectDepositTotal = reversalChecks.Where(x => x.IsDirectDeposit).Sum(x => x.NetPay);

        db.PayrollBatches.Add(correction);
        db.Paychecks.AddRange(reversalChecks);
        // The status change goes into the same SaveChanges as the new batch and paychecks, so EF
        // Core commits them together or not at all.
        original.Status = PayrollBatchStatus.Reversed;
        await db.SaveChangesAsync(cancellationToken);

        // Audit entries are written after the save, so if one throws, the reversal is already
        // stored. An employee with several paychecks in the batch gets one entry per paycheck.
        foreach (var check in originalChecks)
        {
            await employeeService.AddAuditLogAsync(companyId, new EmployeeAuditLog
            {
                Id = Guid.NewGuid(), EmployeeId = check.EmployeeId, Action = "PayrollReversed", ChangedBy = changedBy,
                Details = $"Reversed payroll batch {originalBatchId} into correction batch {correctionBatchId}. Reason: {reason}"
            }, cancellationToken);
        }

        return correctionBatchId;
    }
}

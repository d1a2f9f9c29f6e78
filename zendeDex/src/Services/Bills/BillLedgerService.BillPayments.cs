/*
 * Records a payment against one bill after checking that the payment date is open for "Bills",
 * updating the bill's paid total, method and status and saving both together.
 */
using zendeDex.Database;
using zendeDex.Models.Bills;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Bills;

public sealed partial class BillLedgerService
{
    public async Task RecordBillPaymentAsync(Guid companyId, Guid billId, BillPaymentEntry payment, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        await zendeDex.Services.Accounting.AccountingPeriodLockService.EnsureDateUnlockedAsync(db, companyId, payment.PaymentDate, "Bills", ct);
        var bill = await db.BillEntries.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == billId, ct);
        // When no bill matches, nothing is saved and the method returns quietly.
        if (bill is not null)
        {
            payment.CompanyId = companyId;
            payment.BillEntryId = billId;
            payment.CreatedAt = DateTime.UtcNow;
            if (payment.Id == Guid.Empty) payment.Id = Guid.NewGuid();
            // A negative payment adds zero, and the total is capped at the bill amount: Amount
            // 100, paid 80, payment 50 gives 100, while the payment row keeps 50.
            bill.AmountPaid = Math.Min(bill.Amount, bill.AmountPaid + Math.Max(0m, payment.AmountPaid));
            bill.PaymentMethod = payment.PaymentMethod;
            bill.UpdatedAt = DateTime.UtcNow;
            bill.Status = ResolveStatus(bill.DueDate, bill.Amount, bill.AmountPaid);
            db.BillPaymentEntries.Add(payment);
            await db.SaveChangesAsync(ct);
        }
    }

}

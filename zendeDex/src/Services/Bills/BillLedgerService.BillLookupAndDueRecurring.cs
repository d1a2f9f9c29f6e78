/*
 * Fetches one company's bill, and turns active recurring templates into bills up to one month
 * ahead. For each template, ProcessDueRecurringAsync adds an unpaid bill unless an identical one
 * is already stored. It then advances the template's NextDueDate by its frequency, repeating until
 * that date passes the window. New bills and advanced templates are written in a single
 * SaveChangesAsync call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Models.Bills;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;

namespace zendeDex.Services.Bills;

public sealed partial class BillLedgerService
{
    public async Task<BillEntry?> GetBillAsync(Guid companyId, Guid billId, CancellationToken ct)
    {
        // The context is created for this company and disposed on return, and the query still
        // filters on CompanyId.
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        return await db.BillEntries.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == billId, ct);
    }

    private static async Task ProcessDueRecurringAsync(CompanyDbContext db, Guid companyId, CancellationToken ct)
    {
        var recurring = await db.RecurringBillEntries.Where(x => x.CompanyId == companyId && x.IsActive).ToListAsync(ct);
        // The window is local today plus one month, and comparisons use dates only, so a due date
        // on that day is included.
        var window = DateTime.Today.AddMonths(1).Date;
        var changed = false;

        foreach (var item in recurring)
        {
            // A template that is several periods behind gets one bill per missed period in this
            // loop.
            while (item.NextDueDate.Date <= window)
            {
                // A bill that already matches on vendor, category, due day and amount counts as
                // this period's bill, and the date still advances.
                var exists = await db.BillEntries.AnyAsync(x => x.CompanyId == companyId && x.Vendor == item.Vendor && x.Category == item.Category && x.DueDate.Date == item.NextDueDate.Date && x.Amount == item.Amount, ct);
                if (!exists)
                {
                    db.BillEntries.Add(new BillEntry
                    {
                        CompanyId = companyId,
                        BillDate = item.NextDueDate.Date,
                        DueDate = item.NextDueDate.Date,
                        Vendor = item.Vendor,
                        Category = item.Category,
                        Description = item.Description,
                        Amount = item.Amount,
                        PaymentTerms = item.PaymentTerms,
                        StoreLocation = item.StoreLocation,
                        Status = BillStatus.Unpaid,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    });
                }

                // Unknown frequencies fall back to monthly. AddMonths clamps to month end, so a
                // due date on the 31st becomes the 30th and stays there.
                item.NextDueDate = item.Frequency switch
                {
                    RecurringFrequency.Weekly => item.NextDueDate.AddDays(7),
                    RecurringFrequency.Monthly => item.NextDueDate.AddMonths(1),
                    RecurringFrequency.Quarterly => item.NextDueDate.AddMonths(3),
                    RecurringFrequency.Yearly => item.NextDueDate.AddYears(1),
                    _ => item.NextDueDate.AddMonths(1)
                };
                changed = true;
            }
        }

        // The save only happens when at least one template advanced.
        if (changed)
            await db.SaveChangesAsync(ct);
    }
}

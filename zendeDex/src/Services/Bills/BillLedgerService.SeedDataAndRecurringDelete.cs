/*
 * Seeds default bill categories and vendors for a company that has none, and deletes one recurring
 * bill entry. Seeding works in a context the caller passes and saves once; deletion opens and
 * disposes its own company context.
 */
using zendeDex.Database;
using zendeDex.Models.Bills;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Bills;

public sealed partial class BillLedgerService
{
    private static async Task EnsureSeedDataAsync(CompanyDbContext db, Guid companyId, CancellationToken ct)
    {
        // Seeding is all or nothing per table: one existing category of any name skips all seven
        // defaults.
        if (!await db.BillCategories.AnyAsync(x => x.CompanyId == companyId, ct))
        {
            db.BillCategories.AddRange(
                new BillCategory { CompanyId = companyId, Name = "Rent" },
                new BillCategory { CompanyId = companyId, Name = "Utilities" },
                new BillCategory { CompanyId = companyId, Name = "Vendor Invoice" },
                new BillCategory { CompanyId = companyId, Name = "Insurance" },
                new BillCategory { CompanyId = companyId, Name = "Subscription" },
                new BillCategory { CompanyId = companyId, Name = "Loan Payment" },
                new BillCategory { CompanyId = companyId, Name = "Repairs" });
        }

        if (!await db.BillVendors.AnyAsync(x => x.CompanyId == companyId, ct))
        {
            // Each DefaultCategory matches a category name seeded above, as a plain string.
            db.BillVendors.AddRange(
                new BillVendor { CompanyId = companyId, Name = "Landlord", DefaultCategory = "Rent", DefaultPaymentTerms = "Net 30" },
                new BillVendor { CompanyId = companyId, Name = "Electric Utility", DefaultCategory = "Utilities", DefaultPaymentTerms = "Net 15" },
                new BillVendor { CompanyId = companyId, Name = "Software Vendor", DefaultCategory = "Subscription", DefaultPaymentTerms = "Net 30" });
        }

        // One save covers both tables, and it runs even when nothing was added.
        await db.SaveChangesAsync(ct);
    }

    public async Task DeleteRecurringEntryAsync(Guid companyId, Guid recurringId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // Matching CompanyId as well as Id means another company's entry is never found.
        var row = await db.RecurringBillEntries.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == recurringId, ct);
        if (row == null)
        {
            // A missing entry is not an error, so repeating a delete does nothing.
            return;
        }

        db.RecurringBillEntries.Remove(row);
        await db.SaveChangesAsync(ct);
    }
}

/*
 * Saves a vendor into one company's database: a lookup by company and id decides between adding
 * the given object and copying edited fields onto the stored row, and one save commits either.
 */
using zendeDex.Database;
using zendeDex.Models.Bills;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace zendeDex.Services.Bills;

public sealed partial class BillLedgerService 
{
    public async Task UpsertVendorAsync(Guid companyId, BillVendor vendor, CancellationToken ct = default)
    {
        await using CompanyDbContext db = _companyDbContextFactory.CreateDbContext(companyId);

        BillVendor? existingVendor = await db.BillVendors
            .FirstOrDefaultAsync(x =>
                x.CompanyId == companyId &&
                x.Id == vendor.Id,
                ct);

        if (existingVendor is null)
        {
            // An empty id gets a fresh Guid, so callers can create vendors without choosing one.
            if (vendor.Id == Guid.Empty)
                vendor.Id = Guid.NewGuid();

            vendor.CompanyId = companyId;
            vendor.CreatedAt = DateTime.UtcNow;

            db.BillVendors.Add(vendor);
        }
        else
        {
            // Update changes only these three fields; id, company and CreatedAt keep their stored
            // values.
            existingVendor.Name = vendor.Name.Trim();
            existingVendor.DefaultCategory = vendor.DefaultCategory.Trim();
            existingVendor.DefaultPaymentTerms = vendor.DefaultPaymentTerms.Trim();
        }

        await db.SaveChangesAsync(ct);
    }
}

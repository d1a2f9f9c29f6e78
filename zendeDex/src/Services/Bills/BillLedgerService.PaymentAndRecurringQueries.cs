/*
 * Reads a company's bill payments and recurring bills without changing them. Each method opens its
 * own company-scoped context from the factory and disposes of it once the awaited query has run.
 * Every query uses no-tracking reads, so the returned entities are not attached to any context.
 * Payment lists come back newest first. The filtered payment path makes two round trips: the first
 * collects matching bill ids, and the second keeps only payments that belong to those bills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Database;
using zendeDex.Models.Bills;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Bills;

public sealed partial class BillLedgerService
{
    public async Task<IReadOnlyList<BillPaymentEntry>> GetPaymentsForBillAsync(Guid companyId, Guid billId, CancellationToken ct)
    {
        // The context is disposed only after the awaited ToListAsync finishes, so the list is
        // fully loaded before disposal.
        await using CompanyDbContext db = _companyDbContextFactory.CreateDbContext(companyId);

        return await db.BillPaymentEntries
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.BillEntryId == billId)
            .OrderByDescending(x => x.PaymentDate)
            .ToListAsync(ct);
    }

    public Task<IReadOnlyList<BillPaymentEntry>> GetPaymentsAsync(
        Guid companyId,
        DateTime startDate,
        DateTime endDate,
        string vendor,
        string category,
        string storeLocation,
        CancellationToken ct)
    {
        return GetPaymentsCoreAsync(companyId, startDate, endDate, vendor, category, storeLocation, ct);
    }

    private async Task<IReadOnlyList<BillPaymentEntry>> GetPaymentsCoreAsync(
        Guid companyId,
        DateTime startDate,
        DateTime endDate,
        string vendor,
        string category,
        string storeLocation,
        CancellationToken ct)
    {
        await using CompanyDbContext db = _companyDbContextFactory.CreateDbContext(companyId);

        // Comparing only the date parts makes the range cover whole days at both ends. For
        // example, a start of 3 May 15:00 and an end of 5 May 09:00 still include a payment at 3
        // May 08:00.
        IQueryable<BillPaymentEntry> query = db.BillPaymentEntries
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .Where(x => x.PaymentDate.Date >= startDate.Date && x.PaymentDate.Date <= endDate.Date);

        // Apply filters by matching the ids of bill entries that pass them
        bool hasFilters = !string.Equals(vendor, "All", StringComparison.OrdinalIgnoreCase) ||
                          !string.Equals(category, "All", StringComparison.OrdinalIgnoreCase) ||
                          !string.Equals(storeLocation, "All", StringComparison.OrdinalIgnoreCase);
        
        // Any filter equal to "All", in any letter case, is turned off. When all three are "All",
        // the bill lookup is skipped entirely.
        if (hasFilters)
        {
            // Each Where keeps its own "All" check, so a single query handles any mix of active
            // and inactive filters.
            var billIdsQuery = db.BillEntries
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId)
                .Where(x => string.Equals(vendor, "All", StringComparison.OrdinalIgnoreCase) || x.Vendor == vendor)
                .Where(x => string.Equals(category, "All", StringComparison.OrdinalIgnoreCase) || x.Category == category)
                .Where(x => string.Equals(storeLocation, "All", StringComparison.OrdinalIgnoreCase) || x.StoreLocation == storeLocation)
                .Select(x => x.Id);

            // If no bill matches, the set is empty and the method returns an empty list.
            var billIdSet = (await billIdsQuery.ToListAsync(ct)).ToHashSet();
            
            return await query
                .Where(x => billIdSet.Contains(x.BillEntryId))
                .OrderByDescending(x => x.PaymentDate)
                .ToListAsync(ct);
        }
        
        return await query.OrderByDescending(x => x.PaymentDate).ToListAsync(ct);
    }

    public Task<IReadOnlyList<RecurringBillEntry>> GetRecurringBillsAsync(Guid companyId, CancellationToken ct)
    {
        return GetRecurringBillsCoreAsync(companyId, ct);
    }

    /// <summary>
    /// Results are sorted by vendor, then by category within each vendor.
    /// </summary>
    private async Task<IReadOnlyList<RecurringBillEntry>> GetRecurringBillsCoreAsync(Guid companyId, CancellationToken ct)
    {
        await using CompanyDbContext db = _companyDbContextFactory.CreateDbContext(companyId);

        return await db.RecurringBillEntries
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderBy(x => x.Vendor)
            .ThenBy(x => x.Category)
            .ToListAsync(ct);
    }
}

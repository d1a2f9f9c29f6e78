/*
 * Reads one company's bill ledger. The queue read first brings stored data up to date by filling
 * defaults, generating recurring bills and refreshing statuses. It then filters bills by a
 * due-date range and by optional category, vendor, status and store location, and returns rows
 * ordered by due date, then vendor. Payment history is a plain read of one bill's payments, newest
 * first. Each method opens and disposes its own per-company context.
 */
using zendeDex.Database;
using Microsoft.EntityFrameworkCore;
using zendeDex.Models.Bills;
using System.Linq.Expressions;

namespace zendeDex.Services.Bills;

public sealed partial class BillLedgerService
{
    public async Task<IReadOnlyList<BillLedgerRow>> LoadQueueAsync(Guid companyId, BillFilter filter, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // These preparation steps run on the same context before the query, so the rows reflect
        // their results.
        await EnsureDefaultsAsync(db, companyId, ct);
        await GenerateRecurringBillsAsync(db, companyId, ct);
        await RefreshStatusesAsync(db, companyId, ct);

        // Comparing only the date parts makes both ends whole, inclusive days, so a bill due late
        // on EndDate still matches.
        var query = db.BillEntries.AsNoTracking().Where(x => x.CompanyId == companyId).Where(x => x.DueDate.Date >= filter.StartDate.Date && x.DueDate.Date <= filter.EndDate.Date);
        if (!string.Equals(filter.Category, "All", StringComparison.OrdinalIgnoreCase))
            query = query.Where(x => x.Category == filter.Category);
        if (!string.Equals(filter.Vendor, "All", StringComparison.OrdinalIgnoreCase))
            query = query.Where(x => x.Vendor == filter.Vendor);
        // A status that is not "All" but fails to parse adds no filter, so every status is
        // returned.
        if (!string.Equals(filter.Status, "All", StringComparison.OrdinalIgnoreCase) && Enum.TryParse<BillStatus>(filter.Status, out var status))
            query = query.Where(x => x.Status == status);
        if (!string.Equals(filter.StoreLocation, "All", StringComparison.OrdinalIgnoreCase))
            query = query.Where(x => x.StoreLocation == filter.StoreLocation);

        // The balance is floored at zero, so an amount of 100 with 120 paid gives 0, not -20.
        return await query.OrderBy(x => x.DueDate).ThenBy(x => x.Vendor).Select(x => new BillLedgerRow
        {
            BillId = x.Id,
            DueDate = x.DueDate,
            Vendor = x.Vendor,
            Category = x.Category,
            Description = x.Description,
            Amount = Round2(x.Amount),
            AmountPaid = Round2(x.AmountPaid),
            BalanceRemaining = Round2(Math.Max(0m, x.Amount - x.AmountPaid)),
            Status = x.Status,
            PaymentMethod = x.PaymentMethod ?? string.Empty,
            StoreLocation = x.StoreLocation
        }).ToListAsync(ct);
    }

    public async Task<IReadOnlyList<BillPaymentEntry>> LoadPaymentHistoryAsync(Guid companyId, Guid billId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        return await db.BillPaymentEntries.AsNoTracking().Where(x => x.CompanyId == companyId && x.BillEntryId == billId).OrderByDescending(x => x.PaymentDate).ToListAsync(ct);
    }
}

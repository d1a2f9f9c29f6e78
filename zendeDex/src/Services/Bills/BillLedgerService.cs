/*
 * Keeps a per-company bill ledger of bills, their payments, recurring templates, and vendor and
 * category lists. Each call opens its own database context from the factory and disposes it before
 * returning. Reading the ledger also writes: GetLedgerRowsAsync seeds default vendors and
 * categories, turns due recurring templates into bills, and rewrites every bill's paid amount and
 * status from its payment rows, saving after each step. Only then does it load and filter rows in
 * memory. GetDashboardAsync builds totals and groupings from those filtered rows, and statuses
 * come from ResolveStatus.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models.Bills;

namespace zendeDex.Services.Bills;

public sealed partial class BillLedgerService
{
    /// <summary>
    /// The only state the service holds; no context outlives a single method call.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbContextFactory;

    public BillLedgerService(ICompanyDbContextFactory companyDbContextFactory)
    {
        _companyDbContextFactory = companyDbContextFactory;
    }

    public async Task<BillDashboardData> GetDashboardAsync(Guid companyId, BillFilter filter, CancellationToken ct = default)
    {
        var rows = await GetLedgerRowsAsync(companyId, filter, ct);
        // Local date with no time part; both the week window and ResolveStatus use DateTime.Today.
        var today = DateTime.Today;
        // Both ends of the window are inclusive, so it spans eight calendar days: today 3 June
        // gives 3 to 10 June.
        var weekEnd = today.AddDays(7);

        // Sums the full bill amount, paid or not, whereas every other total and grouping below
        // sums the remaining balance.
        var totalBillsDue = rows.Sum(x => x.Amount);
        var overdue = rows.Count(x => x.Status == BillStatus.Overdue);
        var dueThisWeek = rows.Count(x => x.DueDate.Date >= today && x.DueDate.Date <= weekEnd && x.BalanceRemaining > 0m);
        // Rows arrive sorted by due date, so on a tie in balance the earlier-due bill is picked.
        // Fully paid bills are skipped, and an empty result shows "-".
        var largest = rows.Where(x => x.BalanceRemaining > 0m).OrderByDescending(x => x.BalanceRemaining).FirstOrDefault();

        var totalOutstanding = rows.Sum(x => x.BalanceRemaining);

        return new BillDashboardData
        {
            TotalBillsDue = Round2(totalBillsDue),
            OverdueBills = overdue,
            BillsDueThisWeek = dueThisWeek,
            LargestUpcomingBill = largest is null ? "-" : $"{largest.Vendor} ({largest.BalanceRemaining:N2})",
            TotalOutstandingBalance = Round2(totalOutstanding),
            Timeline = rows.GroupBy(x => x.DueDate.Date)
                .Select(g => (g.Key, Round2(g.Sum(x => x.BalanceRemaining))))
                .OrderBy(x => x.Key)
                .ToList(),
            CategoryRows = rows.GroupBy(x => x.Category)
                .Select(g => new BillCategorySummary { Category = g.Key, Amount = Round2(g.Sum(x => x.BalanceRemaining)) })
                .OrderByDescending(x => x.Amount)
                .ToList(),
            VendorRows = rows.GroupBy(x => x.Vendor)
                .Select(g => new BillVendorSummary { Vendor = g.Key, Amount = Round2(g.Sum(x => x.BalanceRemaining)) })
                .OrderByDescending(x => x.Amount)
                .ToList(),
            StatusRows = rows.GroupBy(x => x.Status.ToString())
                .Select(g => (g.Key, Round2(g.Sum(x => x.BalanceRemaining))))
                .OrderByDescending(x => x.Item2)
                .ToList(),
            LedgerRows = rows
        };
    }

    public async Task<IReadOnlyList<BillLedgerRow>> GetLedgerRowsAsync(Guid companyId, BillFilter filter, CancellationToken ct = default)
    {
        // The three steps below must run in this order: defaults first, then recurring generation,
        // so refreshed statuses cover bills created in this same call.
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        await EnsureDefaultsAsync(db, companyId, ct);
        await GenerateRecurringBillsAsync(db, companyId, ct);
        await RefreshStatusesAsync(db, companyId, ct);

        // Loads every bill for the company; all filters below run in memory after status is
        // computed, because status is not stored as a queryable result.
        var bills = await db.BillEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .ToListAsync(ct);

        var payments = await db.BillPayments.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .GroupBy(x => x.BillEntryId)
            .Select(g => new { BillId = g.Key, Paid = g.Sum(x => x.AmountPaid) })
            .ToListAsync(ct);
        // Bills with no payment rows are absent from this dictionary and get 0 below.
        var paidByBill = payments.ToDictionary(x => x.BillId, x => x.Paid);

        var rows = bills
            .Select(x =>
            {
                // Payments are summed as stored, so a total above the amount gives a negative
                // balance.
                var paid = paidByBill.TryGetValue(x.Id, out var p) ? p : 0m;
                return new BillLedgerRow
                {
                    BillId = x.Id,
                    DueDate = x.DueDate,
                    Vendor = x.Vendor,
                    Category = x.Category,
                    StoreLocation = x.StoreLocation,
                    Amount = x.Amount,
                    AmountPaid = Round2(paid),
                    BalanceRemaining = Round2(x.Amount - paid),
                    Status = ResolveStatus(x.DueDate, x.Amount, paid),
                    Notes = x.Notes,
                    BillFilePath = x.InvoicePath ?? string.Empty
                };
            })
            .Where(x => x.DueDate.Date >= filter.StartDate.Date && x.DueDate.Date <= filter.EndDate.Date)
            .Where(x => filter.Status == "All" || x.Status.ToString() == filter.Status)
            .Where(x => filter.Vendor == "All" || string.Equals(x.Vendor, filter.Vendor, StringComparison.OrdinalIgnoreCase))
            .Where(x => filter.Category == "All" || string.Equals(x.Category, filter.Category, StringComparison.OrdinalIgnoreCase))
            .Where(x => filter.StoreLocation == "All" || string.Equals(x.StoreLocation, filter.StoreLocation, StringComparison.OrdinalIgnoreCase))
            .Where(x => !filter.UnpaidOnly || x.BalanceRemaining > 0m)
            .Where(x => !filter.OverdueOnly || x.Status == BillStatus.Overdue)
            .OrderBy(x => x.DueDate)
            .ThenByDescending(x => x.BalanceRemaining)
            .ToList();

        return rows;
    }

    public async Task<IReadOnlyList<BillPaymentEntry>> GetPaymentsAsync(Guid companyId, Guid billId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        return await db.BillPayments.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.BillEntryId == billId)
            .OrderByDescending(x => x.PaymentDate)
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<BillPaymentEntry>> GetPaymentsInRangeAsync(Guid companyId, DateTime startDate, DateTime endDate,
        string vendor = "All", string category = "All", string storeLocation = "All",
        CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        
        var query = db.BillPayments.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.PaymentDate.Date >= startDate.Date && x.PaymentDate.Date <= endDate.Date);

        // The date range is applied in the query; vendor, category and location live on the bill,
        // so they are checked in memory afterwards.
        var payments = await query.OrderByDescending(x => x.PaymentDate).ToListAsync(ct);

        if (vendor != "All" || category != "All" || storeLocation != "All")
        {
            // Loads only the bills these payments reference, then keeps those matching every
            // non-"All" filter.
            var billIds = payments.Select(x => x.BillEntryId).Distinct().ToList();
            var bills = await db.BillEntries.AsNoTracking()
                .Where(x => billIds.Contains(x.Id))
                .ToListAsync(ct);

            var billIdSet = bills
                .Where(x =>
                    (vendor == "All" || string.Equals(x.Vendor, vendor, StringComparison.OrdinalIgnoreCase)) &&
                    (category == "All" || string.Equals(x.Category, category, StringComparison.OrdinalIgnoreCase)) &&
                    (storeLocation == "All" || string.Equals(x.StoreLocation, storeLocation, StringComparison.OrdinalIgnoreCase)))
                .Select(x => x.Id)
                .ToHashSet();

            // When any filter is set, a payment whose bill is not found is dropped; with no
            // filters it is returned regardless.
            return payments.Where(x => billIdSet.Contains(x.BillEntryId)).ToList();
        }

        return payments;
    }

    public async Task<BillEntry?> GetBillByIdAsync(Guid companyId, Guid billId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        return await db.BillEntries.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == billId, ct);
    }

    public async Task UpsertBillAsync(Guid companyId, BillEntry bill, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        await EnsureDefaultsAsync(db, companyId, ct);

        bill.CompanyId = companyId;
        // A caller that passes an existing bill with its CreatedAt set keeps that value; only
        // UpdatedAt is always reset.
        if (bill.CreatedAt == default) bill.CreatedAt = DateTime.UtcNow;
        bill.UpdatedAt = DateTime.UtcNow;

        // An empty Guid is the signal for a new bill. Status and AmountPaid are not recomputed
        // here; the next ledger read refreshes them.
        if (bill.Id == Guid.Empty)
            db.BillEntries.Add(bill);
        else
            db.BillEntries.Update(bill);

        await db.SaveChangesAsync(ct);
    }

    public async Task RecordPaymentAsync(Guid companyId, Guid billId, BillPaymentEntry payment, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var bill = await db.BillEntries.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == billId, ct)
            ?? throw new InvalidOperationException("Bill not found.");

        // Cast to nullable so a bill with no payments sums to null and then 0, rather than failing
        // on an empty set.
        var paid = await db.BillPayments.Where(x => x.CompanyId == companyId && x.BillEntryId == billId)
            .SumAsync(x => (decimal?)x.AmountPaid, ct) ?? 0m;

        var newTotalPaid = paid + payment.AmountPaid;
        // The bill's total paid is clamped to the range 0 to Amount. The payment row keeps the
        // amount given: 80 paid on a 100 bill plus a payment of 50 stores 50 and sets the bill to
        // 100. The next RefreshStatusesAsync resets AmountPaid to the raw sum of payment rows,
        // 130.
        if (newTotalPaid < 0m) newTotalPaid = 0m;
        if (newTotalPaid > bill.Amount) newTotalPaid = bill.Amount;

        payment.CompanyId = companyId;
        // Any Id the caller set is replaced, and the payment is tied to this company and bill
        // whatever it carried.
        payment.Id = Guid.NewGuid();
        payment.BillEntryId = billId;

        db.BillPayments.Add(payment);

        // The bill was loaded tracked, so these edits are saved together with the new payment in
        // one SaveChangesAsync.
        bill.AmountPaid = Round2(newTotalPaid);
        bill.Status = ResolveStatus(bill.DueDate, bill.Amount, bill.AmountPaid);
        bill.UpdatedAt = DateTime.UtcNow;

        await db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<RecurringBillEntry>> GetRecurringAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        return await db.RecurringBillEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderBy(x => x.NextDueDate)
            .ThenBy(x => x.Vendor)
            .ToListAsync(ct);
    }

    public async Task UpsertRecurringAsync(Guid companyId, RecurringBillEntry recurring, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        recurring.CompanyId = companyId;

        if (recurring.Id == Guid.Empty)
            db.RecurringBillEntries.Add(recurring);
        else
            db.RecurringBillEntries.Update(recurring);

        await db.SaveChangesAsync(ct);
    }

    public async Task DeleteRecurringAsync(Guid companyId, Guid recurringId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var entity = await db.RecurringBillEntries.FirstOrDefaultAsync(
            x => x.CompanyId == companyId && x.Id == recurringId, ct);
        // A missing or foreign-company template is ignored rather than reported.
        if (entity is null) return;
        db.RecurringBillEntries.Remove(entity);
        await db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<BillCategory>> GetCategoriesAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        await EnsureDefaultsAsync(db, companyId, ct);
        return await db.BillCategories.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderBy(x => x.Name)
            .ToListAsync(ct);
    }

    public async Task<IReadOnlyList<BillVendor>> GetVendorsAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        await EnsureDefaultsAsync(db, companyId, ct);
        return await db.BillVendors.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderBy(x => x.Name)
            .ToListAsync(ct);
    }

    public async Task UpsertCategoryAsync(Guid companyId, BillCategory category, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        category.CompanyId = companyId;

        if (category.Id == Guid.Empty)
            db.BillCategories.Add(category);
        else
            db.BillCategories.Update(category);

        await db.SaveChangesAsync(ct);
    }

    public async Task DeleteCategoryAsync(Guid companyId, Guid categoryId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // Bills keep their category as text, so removing the category leaves existing bills with
        // the old name.
        var entity = await db.BillCategories.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == categoryId, ct);
        if (entity is not null)
        {
            db.BillCategories.Remove(entity);
            await db.SaveChangesAsync(ct);
        }
    }

    public async Task DeleteVendorAsync(Guid companyId, Guid vendorId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var entity = await db.BillVendors.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == vendorId, ct);
        if (entity is not null)
        {
            db.BillVendors.Remove(entity);
            await db.SaveChangesAsync(ct);
        }
    }

    private static async Task EnsureDefaultsAsync(CompanyDbContext db, Guid companyId, CancellationToken ct)
    {
        // Seeding only runs when the company has no vendors at all, so deleting every vendor
        // brings the defaults back on the next call that runs this method. Vendors and categories
        // are checked independently.
        var hasVendors = await db.BillVendors.AnyAsync(x => x.CompanyId == companyId, ct);
        if (!hasVendors)
        {
            var defaultVendors = new[]
            {
                "Square", "Uber Eats", "Door Dash", "Libra Cuilder", "Golden Key", "PD Group", "Counters",
                "Thornbury Water", "Eco Queen pest management", "Alstra", "Senseisystems (nra indoor poor)", "PDQ",
                "LCBO", "pep", "Unionized", "Canada Gastronomy", "Bickfords", "Adis Grocery Store"
            };
            foreach (var vendor in defaultVendors)
            {
                db.BillVendors.Add(new BillVendor
                {
                    CompanyId = companyId,
                    Name = vendor,
                    CreatedAt = DateTime.UtcNow
                });
            }
        }

        var hasCategories = await db.BillCategories.AnyAsync(x => x.CompanyId == companyId, ct);
        if (!hasCategories)
        {
            var defaultCategories = new[]
            {
                "Rent", "Hydro", "Water", "Internet", "Phone", "Hydro gas", "Insurance", "Payroll taxes",
                "Waste collection", "Alcohol license agency", "Union agency", "HST", "Supplies", "Cost of goods"
            };

            for (var i = 0; i < defaultCategories.Length; i++)
            {
                db.BillCategories.Add(new BillCategory
                {
                    CompanyId = companyId,
                    Name = defaultCategories[i],
                    CreatedAt = DateTime.UtcNow
                });
            }
        }

        // Saves both seed batches at once; when nothing was added this writes nothing.
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Creates at most one bill per active template per call. The exists check on vendor, category,
    /// amount and due date keeps repeated calls from duplicating a bill.
    /// </summary>
    private static async Task GenerateRecurringBillsAsync(CompanyDbContext db, Guid companyId, CancellationToken ct)
    {
        var today = DateTime.Today;
        // Templates are loaded tracked so the NextDueDate change below is saved.
        var due = await db.RecurringBillEntries
            .Where(x => x.CompanyId == companyId && x.IsActive && x.NextDueDate.Date <= today)
            .ToListAsync(ct);

        foreach (var recurring in due)
        {
            // The match needs the same vendor, category, amount and due date, so editing a
            // template's amount after its bill was generated would create a second bill for that
            // date.
            var exists = await db.BillEntries.AnyAsync(x =>
                x.CompanyId == companyId &&
                x.Vendor == recurring.Vendor &&
                x.Category == recurring.Category &&
                x.Amount == recurring.Amount &&
                x.DueDate.Date == recurring.NextDueDate.Date, ct);

            if (!exists)
            {
                db.BillEntries.Add(new BillEntry
                {
                    CompanyId = companyId,
                    BillDate = recurring.NextDueDate.Date,
                    DueDate = recurring.NextDueDate.Date,
                    Vendor = recurring.Vendor,
                    Category = recurring.Category,
                    StoreLocation = recurring.StoreLocation,
                    Amount = recurring.Amount,
                    AmountPaid = 0m,
                    Status = BillStatus.Unpaid,
                    Description = recurring.Description,
                    PaymentTerms = recurring.PaymentTerms,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                });
            }

            var nextOccurrence = recurring.NextDueDate;
            // Steps until strictly after today, so periods missed between calls get no bill. A
            // monthly template due 1 March read on 20 May yields one bill for 1 March and moves to
            // 1 June.
            while (nextOccurrence.Date <= today)
            {
                nextOccurrence = CalculateNextOccurrence(
                    nextOccurrence,
                    recurring.Frequency);
            }

            recurring.NextDueDate = nextOccurrence;
        }

        await db.SaveChangesAsync(ct);
    }

    private static async Task RefreshStatusesAsync(CompanyDbContext db, Guid companyId, CancellationToken ct)
    {
        // Tracked load of every bill for the company; each ledger read rewrites AmountPaid and
        // Status on all of them.
        var bills = await db.BillEntries.Where(x => x.CompanyId == companyId).ToListAsync(ct);
        var paid = await db.BillPayments.Where(x => x.CompanyId == companyId)
            .GroupBy(x => x.BillEntryId)
            .Select(g => new { BillId = g.Key, Amount = g.Sum(x => x.AmountPaid) })
            .ToListAsync(ct);
        var paidLookup = paid.ToDictionary(x => x.BillId, x => x.Amount);

        foreach (var bill in bills)
        {
            var p = paidLookup.TryGetValue(bill.Id, out var value) ? value : 0m;
            // Replaces the stored AmountPaid with the rounded sum of payment rows, overriding the
            // clamped value RecordPaymentAsync set.
            bill.AmountPaid = Round2(p);
            bill.Status = ResolveStatus(bill.DueDate, bill.Amount, bill.AmountPaid);
        }

        await db.SaveChangesAsync(ct);
    }

    private static BillStatus ResolveStatus(DateTime dueDate, decimal amount, decimal amountPaid)
    {
        // Checks run in order, so any payment makes a bill PartiallyPaid even when it is past due;
        // only bills with nothing paid become Overdue. An amount of 0 resolves to Paid.
        var paid = Math.Max(0m, amountPaid);
        if (paid >= amount) return BillStatus.Paid;
        if (paid > 0m && paid < amount) return BillStatus.PartiallyPaid;
        if (dueDate.Date < DateTime.Today && amount > paid) return BillStatus.Overdue;
        return BillStatus.Unpaid;
    }

    private static IReadOnlyList<string> BuildOptions(IEnumerable<string> values)
    {
        // Blank entries are dropped and the rest trimmed. Case-insensitive Distinct keeps the
        // first spelling seen, so " Rent", "rent" and "" give "All", "Rent".
        var list = values.Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();
        // Leads with the same "All" sentinel the filters treat as no filter.
        list.Insert(0, "All");
        return list;
    }

    /// <summary>
    /// Midpoint values round away from zero: 2.345 becomes 2.35 where the default banker's rounding
    /// gives 2.34.
    /// </summary>
    private static decimal Round2(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Steps one period past the given date, so the result is always later. Month steps keep the
    /// day where the month has it: monthly from Jan 31 gives Feb 28.
    /// </summary>
    private static DateTime CalculateNextOccurrence(DateTime current, RecurringFrequency frequency) => frequency switch
    {
        RecurringFrequency.Weekly => current.Date.AddDays(7),
        RecurringFrequency.Quarterly => current.Date.AddMonths(3),
        RecurringFrequency.Yearly => current.Date.AddYears(1),
        _ => current.Date.AddMonths(1)
    };

    /// <summary>
    /// Lower-cased with runs of spaces collapsed, so "ACME  Supply " and "acme supply" match.
    /// </summary>
    private static string NormalizeVendorKey(string vendor) =>
        string.Join(' ', (vendor ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToLowerInvariant();

    private static string DetectCreatedBy(string notes) => FindNoteTag(notes, "Created by") ?? "System";

    /// <summary>
    /// Falls back to the creator tag and then "System" when neither tag is present.
    /// </summary>
    private static string DetectLastUpdatedBy(string notes) => FindNoteTag(notes, "Updated by") ?? DetectCreatedBy(notes);

    /// <summary>
    /// Reads the value of a "Label: value" line in the bill notes; null when no line has it.
    /// </summary>
    private static string? FindNoteTag(string notes, string label) =>
        (notes ?? string.Empty).Split('\n')
            .Select(x => x.Trim())
            .Where(x => x.StartsWith(label + ":", StringComparison.OrdinalIgnoreCase))
            .Select(x => x[(label.Length + 1)..].Trim())
            .LastOrDefault(x => x.Length > 0);
}

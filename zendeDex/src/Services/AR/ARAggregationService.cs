/*
 * Stores and reports accounts receivable for one company at a time: customers, invoices with line
 * items, and payments. Every public method opens its own per-company context from the factory and
 * filters each query by company id. Reads of invoices go through GetInvoicesAsync, which first
 * recomputes and saves invoice statuses, so even report calls can write. GetDetailRowsAsync turns
 * the filtered open invoices into balance and aging rows, and the dashboard, aging and
 * payment-history views all aggregate those rows. Money is rounded to two places with Round2 at
 * each step, and writes dated in a locked accounting period are refused before anything is
 * changed.
 */
using System.Text.Json;
using zendeDex.Database;
using zendeDex.Models.AR;
using zendeDex.Services.Accounting;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.AR;

public sealed class ARAggregationService
{
    /// <summary>
    /// Creates a fresh context for each call; every method disposes its own context, so no entity
    /// tracking is shared between calls.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbContextFactory;

    public ARAggregationService(ICompanyDbContextFactory companyDbContextFactory)
    {
        _companyDbContextFactory = companyDbContextFactory;
    }

    public async Task<ARFilterOptions> GetFilterOptionsAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // Seeding runs first so a company with no customers still gets the two default names in
        // the customer list.
        await EnsureDefaultsAsync(db, companyId, ct);

        var customers = await db.ARCustomers.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .Select(x => x.Name)
            .ToListAsync(ct);

        // Whole invoice rows are loaded so that categories and store locations can be taken from
        // them in memory.
        var invoices = await db.ARInvoices.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .ToListAsync(ct);

        return new ARFilterOptions
        {
            Customers = BuildOptions(customers),
            Categories = BuildOptions(invoices.Select(x => x.Category)),
            Stores = BuildOptions(invoices.Select(x => x.StoreLocation)),
            Statuses = new[] { "All" }.Concat(Enum.GetNames<ARInvoiceStatus>()).ToArray()
        };
    }

    public async Task<IReadOnlyList<ARCustomer>> GetCustomersAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // Seeds the defaults whenever the company has no customers, so deleting every customer
        // brings the two defaults back on the next read.
        await EnsureDefaultsAsync(db, companyId, ct);

        return await db.ARCustomers.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderBy(x => x.Name)
            .ToListAsync(ct);
    }

    public async Task UpsertCustomerAsync(Guid companyId, ARCustomer customer, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // Looks up by both company and id, so an id from another company is treated as new rather
        // than updated.
        var existing = await db.ARCustomers.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == customer.Id, ct);
        if (existing is null)
        {
            if (customer.Id == Guid.Empty) customer.Id = Guid.NewGuid();
            customer.CompanyId = companyId;
            customer.CreatedAt = DateTime.UtcNow;
            db.ARCustomers.Add(customer);
        }
        else
        {
            // Only these fields change on update; Id, CompanyId and CreatedAt keep their stored
            // values.
            existing.Name = customer.Name.Trim();
            existing.Email = customer.Email.Trim();
            existing.Phone = customer.Phone.Trim();
            existing.Address = customer.Address.Trim();
            existing.DefaultPaymentTerms = customer.DefaultPaymentTerms.Trim();
            existing.DefaultCategory = customer.DefaultCategory.Trim();
            existing.StoreLocation = customer.StoreLocation.Trim();
        }

        await db.SaveChangesAsync(ct);
    }

    public async Task DeleteCustomerAsync(Guid companyId, Guid customerId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var existing = await db.ARCustomers.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == customerId, ct);
        // A missing customer is ignored and nothing is saved.
        if (existing is null) return;

        db.ARCustomers.Remove(existing);
        await db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<ARInvoice>> GetInvoicesAsync(Guid companyId, ARFilter filter, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // Statuses are brought up to date and saved before filtering, so a Status filter sees, for
        // example, an invoice that became Overdue today.
        await RefreshStatusesAsync(db, companyId, ct);

        // The date range applies to due dates, inclusive at both ends, comparing dates only, so
        // time parts on either side are ignored.
        var query = db.ARInvoices.AsNoTracking().Where(x => x.CompanyId == companyId)
            .Where(x => x.DueDate.Date >= filter.StartDate.Date && x.DueDate.Date <= filter.EndDate.Date);

        // "All" in any case switches a filter off; any other value must match the stored text
        // exactly.
        if (!string.Equals(filter.Customer, "All", StringComparison.OrdinalIgnoreCase))
            query = query.Where(x => x.CustomerName == filter.Customer);

        if (!string.Equals(filter.Category, "All", StringComparison.OrdinalIgnoreCase))
            query = query.Where(x => x.Category == filter.Category);

        if (!string.Equals(filter.Store, "All", StringComparison.OrdinalIgnoreCase))
            query = query.Where(x => x.StoreLocation == filter.Store);

        // A status that is not "All" and does not parse to an enum name applies no status filter,
        // so every status is returned.
        if (!string.Equals(filter.Status, "All", StringComparison.OrdinalIgnoreCase)
            && Enum.TryParse<ARInvoiceStatus>(filter.Status, out var status))
        {
            query = query.Where(x => x.Status == status);
        }

        return await query.OrderByDescending(x => x.DueDate).ToListAsync(ct);
    }

    public async Task UpsertInvoiceAsync(Guid companyId, ARInvoice invoice, IReadOnlyList<ARInvoiceLineItem> lineItems, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // The new invoice date is checked against locked periods before any work is done; a
        // failure in this check leaves the database unchanged.
        await AccountingPeriodLockService.EnsureDateUnlockedAsync(db, companyId, invoice.InvoiceDate, "ARInvoice", ct);
        // Lines with blank descriptions are dropped. Example: quantity 0 and rate 12.345 become
        // quantity 1 and rate 12.345, giving LineTotal Round2(12.345) = 12.35.
        var cleanedLineItems = lineItems
            .Where(x => !string.IsNullOrWhiteSpace(x.Description))
            .Select(x =>
            {
                var quantity = x.Quantity <= 0 ? 1 : x.Quantity;
                var rate = x.Rate < 0 ? 0 : x.Rate;
                return new ARInvoiceLineItem
                {
                    Description = x.Description.Trim(),
                    Quantity = quantity,
                    Rate = rate,
                    LineTotal = Round2(quantity * rate)
                };
            })
            .ToList();

        // Totals are recomputed from the cleaned lines, not taken from the caller. Example:
        // subtotal 100, tax -5 and paid 150 give tax 0, total 100 and paid 100, so the status is
        // Paid.
        var subtotal = Round2(cleanedLineItems.Sum(x => x.LineTotal));
        var tax = Round2(invoice.TaxAmount < 0 ? 0 : invoice.TaxAmount);
        var total = Round2(subtotal + tax);
        var paid = Round2(Math.Max(0, Math.Min(invoice.AmountPaid, total)));
        var status = ResolveStatus(invoice.DueDate, total, paid);

        // The cleaned lines are saved as JSON on the invoice; DeserializeLineItems reads them
        // back.
        var json = JsonSerializer.Serialize(cleanedLineItems);

        var existing = await db.ARInvoices.FirstOrDefaultAsync(
            x => x.CompanyId == companyId && x.Id == invoice.Id,
            ct);

        if (existing is null)
        {
            if (invoice.Id == Guid.Empty) invoice.Id = Guid.NewGuid();
            invoice.CompanyId = companyId;
            invoice.Subtotal = subtotal;
            invoice.TaxAmount = tax;
            invoice.TotalAmount = total;
            invoice.AmountPaid = paid;
            invoice.Status = status;
            invoice.LineItemsJson = json;
            invoice.CreatedAt = DateTime.UtcNow;
            invoice.UpdatedAt = DateTime.UtcNow;
            db.ARInvoices.Add(invoice);
        }
        else
        {
            // The stored invoice date is checked too, so an invoice can be neither edited inside a
            // locked period nor moved out of one.
            await AccountingPeriodLockService.EnsureDateUnlockedAsync(db, companyId, existing.InvoiceDate, "ARInvoice", ct);
            existing.InvoiceDate = invoice.InvoiceDate;
            existing.DueDate = invoice.DueDate;
            existing.CustomerName = invoice.CustomerName.Trim();
            existing.Category = invoice.Category.Trim();
            existing.StoreLocation = invoice.StoreLocation.Trim();
            // Null notes are stored as an empty string.
            existing.Notes = invoice.Notes ?? string.Empty;
            existing.Subtotal = subtotal;
            existing.TaxAmount = tax;
            existing.TotalAmount = total;
            existing.AmountPaid = paid;
            existing.Status = status;
            existing.LineItemsJson = json;
            existing.UpdatedAt = DateTime.UtcNow;
        }

        await db.SaveChangesAsync(ct);
    }

    public async Task RecordPaymentAsync(Guid companyId, Guid invoiceId, ARPaymentEntry payment, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // The lock check uses the payment date, not the invoice date, and runs before the invoice
        // lookup.
        await AccountingPeriodLockService.EnsureDateUnlockedAsync(db, companyId, payment.PaymentDate, "ARPayment", ct);
        var invoice = await db.ARInvoices.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == invoiceId, ct);
        // An unknown invoice id ends the call without saving the payment.
        if (invoice is null) return;

        // Only the invoice's running total is capped. Example: total 100, already paid 80, payment
        // 50 gives AmountPaid 100 and status Paid, while the entry is added with its own
        // AmountPaid as passed.
        var paymentAmount = Round2(Math.Max(0m, payment.AmountPaid));
        invoice.AmountPaid = Round2(Math.Min(invoice.TotalAmount, invoice.AmountPaid + paymentAmount));
        invoice.Status = ResolveStatus(invoice.DueDate, invoice.TotalAmount, invoice.AmountPaid);
        invoice.UpdatedAt = DateTime.UtcNow;

        payment.CompanyId = companyId;
        payment.InvoiceId = invoiceId;
        if (payment.Id == Guid.Empty) payment.Id = Guid.NewGuid();
        payment.CreatedAt = DateTime.UtcNow;
        db.ARPaymentEntries.Add(payment);

        await db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<ARPaymentHistoryRow>> GetPaymentHistoryAsync(Guid companyId, ARFilter filter, string scope = "All", CancellationToken ct = default)
    {
        // Payments are limited to invoices that still have a balance and match the filter and
        // scope, because the detail rows hold only those invoices.
        var details = await GetDetailRowsAsync(companyId, filter, scope, ct);
        var invoiceIds = details.Select(x => x.InvoiceId).Distinct().ToList();
        if (invoiceIds.Count == 0) return Array.Empty<ARPaymentHistoryRow>();

        // Detail rows have one row per invoice, so the keys are unique; a payment whose invoice
        // has no row gets "Unknown".
        var customerByInvoice = details.ToDictionary(x => x.InvoiceId, x => x.Customer);
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var payments = await db.ARPaymentEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && invoiceIds.Contains(x.InvoiceId))
            .OrderByDescending(x => x.PaymentDate)
            .ToListAsync(ct);

        return payments.Select(x => new ARPaymentHistoryRow
        {
            InvoiceId = x.InvoiceId,
            Customer = customerByInvoice.GetValueOrDefault(x.InvoiceId, "Unknown"),
            PaymentDate = x.PaymentDate,
            AmountPaid = Round2(x.AmountPaid),
            PaymentMethod = x.PaymentMethod,
            Notes = x.Notes
        }).ToList();
    }

    public async Task<ARDashboardData> GetDashboardAsync(Guid companyId, ARFilter filter, CancellationToken ct = default)
    {
        var details = await GetDetailRowsAsync(companyId, filter, "All", ct);

        // Overdue counts only rows whose due date is before today, where DaysOutstanding is
        // positive.
        var totalOutstanding = Round2(details.Sum(x => x.BalanceRemaining));
        var totalOverdue = Round2(details.Where(x => x.DaysOutstanding > 0).Sum(x => x.BalanceRemaining));

        // The average counts invoices that are not yet due as zero days. Example: 10, -5 and 40
        // days give (10 + 0 + 40) / 3, which rounds to 16.67.
        var avgCollect = details.Count == 0
            ? 0
            : Round2((decimal)details.Average(x => Math.Max(0, x.DaysOutstanding)));

        var byCustomer = details.GroupBy(x => x.Customer)
            .Select(g => new
            {
                Customer = g.Key,
                Balance = Round2(g.Sum(x => x.BalanceRemaining))
            })
            .OrderByDescending(x => x.Balance)
            .ToList();

        // With no open rows this is null and the label below becomes "-"; otherwise it reads as
        // name and balance, such as "Acme (1,250.00)".
        var top = byCustomer.FirstOrDefault();

        // Payments cover every invoice picked by the due-date filter, paid ones included (the
        // detail rows above hold open invoices only). Only the received total is narrowed to
        // payment dates inside the range.
        var invoiceIds = (await GetInvoicesAsync(companyId, filter, ct)).Select(x => x.Id).ToList();
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var payments = (await db.ARPaymentEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && invoiceIds.Contains(x.InvoiceId))
            .ToListAsync(ct))
            .Select(x => (x.PaymentDate, AmountPaid: Round2(x.AmountPaid)))
            .ToList();
        var paymentsReceived = Round2(payments
            .Where(x => x.PaymentDate.Date >= filter.StartDate.Date && x.PaymentDate.Date <= filter.EndDate.Date)
            .Sum(x => x.AmountPaid));

        // The trend groups payments by calendar day over every payment found, with no date-range
        // filter applied.
        var trend = payments
            .GroupBy(x => x.PaymentDate.Date)
            .Select(g => (Date: g.Key, Amount: Round2(g.Sum(x => x.AmountPaid))))
            .OrderBy(x => x.Date)
            .ToList();

        return new ARDashboardData
        {
            TotalOutstanding = totalOutstanding,
            TotalOverdue = totalOverdue,
            AverageDaysToCollect = avgCollect,
            LargestCustomerBalance = string.IsNullOrWhiteSpace(top?.Customer)
                ? "-"
                : $"{top.Customer} ({top.Balance:N2})",
            PaymentsReceived = paymentsReceived,
            AgingBuckets = BuildBuckets(details),
            PaymentsTrend = trend,
            ByCustomer = byCustomer.Select(x => (x.Customer, x.Balance)).ToList(),
            ByCategory = details.GroupBy(x => x.Category)
                .Select(g => (Category: g.Key, Balance: Round2(g.Sum(x => x.BalanceRemaining))))
                .OrderByDescending(x => x.Balance)
                .ToList(),
            DetailRows = details
        };
    }

    public async Task<ARAgingData> GetAgingDataAsync(Guid companyId, ARFilter filter, CancellationToken ct = default)
    {
        var details = await GetDetailRowsAsync(companyId, filter, "All", ct);

        // Bucket sums compare the exact labels that ResolveBucket returns, so a renamed label
        // there would give zeros here.
        var rows = details
            .GroupBy(x => x.Customer)
            .Select(g => new ARAgingCustomerRow
            {
                Customer = g.Key,
                Current0To30 = Round2(g.Where(x => x.AgingBucket == "Current (0-30)").Sum(x => x.BalanceRemaining)),
                Days31To60 = Round2(g.Where(x => x.AgingBucket == "31-60").Sum(x => x.BalanceRemaining)),
                Days61To90 = Round2(g.Where(x => x.AgingBucket == "61-90").Sum(x => x.BalanceRemaining)),
                Days90Plus = Round2(g.Where(x => x.AgingBucket == "90+").Sum(x => x.BalanceRemaining)),
                TotalBalance = Round2(g.Sum(x => x.BalanceRemaining)),
                LastPaymentDate = g.Where(x => x.LastPaymentDate.HasValue).Max(x => x.LastPaymentDate)
            })
            .OrderByDescending(x => x.TotalBalance)
            .ToList();

        return new ARAgingData
        {
            CustomerRows = rows,
            Buckets = BuildBuckets(details)
        };
    }

    public async Task<IReadOnlyList<ARInvoiceDetailRow>> GetDetailRowsAsync(Guid companyId, ARFilter filter, string scope = "All", CancellationToken ct = default)
    {
        var invoices = await GetInvoicesAsync(companyId, filter, ct);
        // Leaves out invoices marked Paid and any whose rounded balance is zero or less, so only
        // open invoices remain.
        invoices = invoices.Where(x => x.Status != ARInvoiceStatus.Paid && Round2(x.TotalAmount - x.AmountPaid) > 0).ToList();

        // Scope is "All", blank, or a prefix plus a value, such as "Customer:Acme", which keeps
        // invoices whose customer is "Acme" in any case. An unknown prefix leaves the list
        // unchanged.
        if (!string.IsNullOrWhiteSpace(scope) && !string.Equals(scope, "All", StringComparison.OrdinalIgnoreCase))
        {
            if (scope.StartsWith("Customer:", StringComparison.OrdinalIgnoreCase))
            {
                var customer = scope["Customer:".Length..];
                invoices = invoices.Where(x => x.CustomerName.Equals(customer, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else if (scope.StartsWith("Bucket:", StringComparison.OrdinalIgnoreCase))
            {
                var bucket = scope["Bucket:".Length..];
                // Bucket scope recomputes the bucket from today's date, the same way the rows
                // below get theirs.
                invoices = invoices.Where(x => ResolveBucket(x.DueDate, DateTime.Today).Equals(bucket, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            else if (scope.StartsWith("Store:", StringComparison.OrdinalIgnoreCase))
            {
                var store = scope["Store:".Length..];
                invoices = invoices.Where(x => x.StoreLocation.Equals(store, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        var invoiceIds = invoices.Select(x => x.Id).ToList();

        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var payments = await db.ARPaymentEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && invoiceIds.Contains(x.InvoiceId))
            .OrderByDescending(x => x.PaymentDate)
            .ToListAsync(ct);

        // Keeps the latest payment day per invoice; invoices without payments get null through
        // GetValueOrDefault.
        var lastPaymentsByInvoice = payments
            .GroupBy(x => x.InvoiceId)
            .ToDictionary(g => g.Key, g => (DateTime?)g.Max(p => p.PaymentDate.Date));

        var rows = invoices.Select(x =>
        {
            // Positive means days past due; an invoice due in five days gets -5.
            var daysOutstanding = (DateTime.Today.Date - x.DueDate.Date).Days;
            return new ARInvoiceDetailRow
            {
                InvoiceId = x.Id,
                InvoiceDate = x.InvoiceDate.Date,
                DueDate = x.DueDate.Date,
                DaysOutstanding = daysOutstanding,
                AgingBucket = ResolveBucket(x.DueDate, DateTime.Today),
                Customer = x.CustomerName,
                Category = x.Category,
                StoreLocation = x.StoreLocation,
                Subtotal = Round2(x.Subtotal),
                TotalAmount = Round2(x.TotalAmount),
                AmountPaid = Round2(x.AmountPaid),
                BalanceRemaining = Round2(Math.Max(0, x.TotalAmount - x.AmountPaid)),
                Status = x.Status,
                LastPaymentDate = lastPaymentsByInvoice.GetValueOrDefault(x.Id),
                Notes = x.Notes
            };
        })
        .OrderByDescending(x => x.BalanceRemaining)
        .ThenBy(x => x.DueDate)
        .ToList();

        return rows;
    }

    public static IReadOnlyList<ARInvoiceLineItem> DeserializeLineItems(string? json)
    {
        // Blank text, and JSON that deserializes to null, both give an empty list.
        if (string.IsNullOrWhiteSpace(json))
            return new List<ARInvoiceLineItem>();

        return JsonSerializer.Deserialize<List<ARInvoiceLineItem>>(json) ?? new List<ARInvoiceLineItem>();
    }

    private static async Task EnsureDefaultsAsync(CompanyDbContext db, Guid companyId, CancellationToken ct)
    {
        // AsNoTracking keeps this check apart from the change tracker, so the save below writes
        // only the seeded customers.
        var has = await db.ARCustomers.AsNoTracking().AnyAsync(x => x.CompanyId == companyId, ct);
        if (has) return;

        db.ARCustomers.AddRange(
            new ARCustomer
            {
                CompanyId = companyId,
                Name = "Walk-in Customer",
                DefaultCategory = "Service",
                StoreLocation = "Main",
                DefaultPaymentTerms = "Net 15"
            },
            new ARCustomer
            {
                CompanyId = companyId,
                Name = "House Account",
                DefaultCategory = "Credit Sale",
                StoreLocation = "Main",
                DefaultPaymentTerms = "Net 30"
            });

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Tracked load of all the company's invoices, ignoring any filter; save is called only when at
    /// least one status changed.
    /// </summary>
    private static async Task RefreshStatusesAsync(CompanyDbContext db, Guid companyId, CancellationToken ct)
    {
        var invoices = await db.ARInvoices
            .Where(x => x.CompanyId == companyId)
            .ToListAsync(ct);

        var changed = false;
        foreach (var invoice in invoices)
        {
            var next = ResolveStatus(invoice.DueDate, invoice.TotalAmount, invoice.AmountPaid);
            if (next != invoice.Status)
            {
                invoice.Status = next;
                invoice.UpdatedAt = DateTime.UtcNow;
                changed = true;
            }
        }

        if (changed)
            await db.SaveChangesAsync(ct);
    }

    private static ARInvoiceStatus ResolveStatus(DateTime dueDate, decimal total, decimal paid)
    {
        // A zero total with nothing paid counts as Paid. Example: total 50, paid 0, due yesterday
        // gives Overdue; due today gives Unpaid.
        var safePaid = Math.Max(0, paid);
        if (safePaid >= total) return ARInvoiceStatus.Paid;
        if (safePaid > 0) return ARInvoiceStatus.PartiallyPaid;
        return dueDate.Date < DateTime.Today ? ARInvoiceStatus.Overdue : ARInvoiceStatus.Unpaid;
    }

    private static IReadOnlyList<ARAgingBucketSummary> BuildBuckets(IReadOnlyList<ARInvoiceDetailRow> details)
    {
        // Each bucket reports both its summed balance and how many rows fall in it.
        ARAgingBucketSummary Build(string label, IReadOnlyList<ARInvoiceDetailRow> rows, string bucket)
        {
            return new ARAgingBucketSummary
            {
                BucketLabel = label,
                TotalBalance = Round2(rows.Where(x => x.AgingBucket == bucket).Sum(x => x.BalanceRemaining)),
                InvoiceCount = rows.Count(x => x.AgingBucket == bucket)
            };
        }

        // Always returns the four buckets in age order, with zero totals and counts for empty
        // buckets.
        return new[]
        {
            Build("Current (0-30)", details, "Current (0-30)"),
            Build("31-60", details, "31-60"),
            Build("61-90", details, "61-90"),
            Build("90+", details, "90+")
        };
    }

    private static string ResolveBucket(DateTime dueDate, DateTime asOf)
    {
        // Days from due date to the as-of date. Example: 45 days past due falls in "31-60"; a
        // future due date gives a negative age, which falls in "Current (0-30)".
        var age = (asOf.Date - dueDate.Date).Days;
        if (age <= 30) return "Current (0-30)";
        if (age <= 60) return "31-60";
        if (age <= 90) return "61-90";
        return "90+";
    }

    private static IReadOnlyList<string> BuildOptions(IEnumerable<string> values)
    {
        // Duplicates that differ only in case collapse to the first one seen after trimming; an
        // empty input returns just "All".
        var all = values
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();

        all.Insert(0, "All");
        return all;
    }

    /// <summary>
    /// Rounds halves away from zero: 2.345 becomes 2.35 and -2.345 becomes -2.35.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}

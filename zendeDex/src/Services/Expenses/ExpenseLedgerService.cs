/*
 * Builds a company's expense ledger by merging manually entered expense rows with payroll and
 * 1099-payment lines computed on the fly, and manages expense categories and vendors. Each public
 * call opens its own per-company database context from the factory and disposes it when done.
 * Reads go through LoadMergedEntriesAsync, which queries manual entries, derives 1099 lines from
 * vendor payments and, unless per-company settings turn it off, derives payroll lines from
 * finalized or printed batches, then sorts them all together. GetLedgerAsync adds an opening total
 * of everything dated before the filter start and walks the merged list to produce a negative
 * running balance. Entry inserts and the category and vendor seeding repair a missing expense
 * schema once and retry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Accounting;
using zendeDex.Models.Expenses;
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Expenses;

/// <summary>
/// Holds only the two injected services in readonly fields; every public method opens a fresh
/// per-company context, and settings are reloaded on each settings lookup, so no data is cached
/// between calls.
/// </summary>
public sealed class ExpenseLedgerService
{
    /// <summary>
    /// Creates a database context scoped to one company id; each method disposes the context it
    /// creates through await using.
    /// </summary>
    private readonly ICompanyDbContextFactory _companyDbContextFactory;
    private readonly ISettingsService _settingsService;

    public ExpenseLedgerService(ICompanyDbContextFactory companyDbContextFactory, ISettingsService? settingsService = null)
    {
        _companyDbContextFactory = companyDbContextFactory;
        // With no settings service supplied, a default SettingsService is constructed, so payroll
        // auto-lines and finance options come from whatever that service loads.
        _settingsService = settingsService ?? new SettingsService();
    }

    /// <summary>
    /// Stamps the entry with the company id, a new id when none is set and the current UTC time as
    /// CreatedAt, then inserts it. The entry object passed in is modified in place, so the caller
    /// sees the assigned id and timestamp afterwards.
    /// </summary>
    public async Task AddEntryAsync(Guid companyId, ExpenseEntry entry, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // Runs against the expense date before the entry is stamped or tracked, so a rejection
        // from the lock check leaves nothing pending in this context and the entry unchanged.
        await Accounting.AccountingPeriodLockService.EnsureDateUnlockedAsync(db, companyId, entry.ExpenseDate, "Expenses", ct);
        entry.CompanyId = companyId;
        if (entry.Id == default)
        {
            entry.Id = Guid.NewGuid();
        }

        // CreatedAt is the sort key after ExpenseDate when ledgers are built, so entries on the
        // same day appear in insertion order.
        entry.CreatedAt = DateTime.UtcNow;
        db.ExpenseEntries.Add(entry);
        try
        {
            await db.SaveChangesAsync(ct);
            return;
        }
        catch (DbUpdateException ex) when (LooksLikeLegacyExpenseSchemaIssue(ex))
        {
            // Production DB may predate the expense tracker tables; repair schema then retry once.
            db.ChangeTracker.Clear();
            // Because the tracker was cleared, the entry is added again below; only this one retry
            // is made, and a failure on it propagates to the caller.
            CompanyDatabaseMigrationHelper.EnsureExpenseTracker(db);
            db.ExpenseEntries.Add(entry);
            await db.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Unwraps to the innermost exception and accepts only SQLite errors whose message names a
    /// missing ExpenseEntries, ExpenseCategories or ExpenseVendors table, or any missing column.
    /// The column test is not tied to an expense table, so a missing column anywhere in the failing
    /// statement also triggers the repair path. Any other exception type returns false and is not
    /// caught by the callers' filters.
    /// </summary>
    private static bool LooksLikeLegacyExpenseSchemaIssue(Exception ex)
    {
        if (ex.GetBaseException() is not Microsoft.Data.Sqlite.SqliteException sql)
        {
            return false;
        }

        // A null message falls back to empty, which matches none of the phrases.
        var msg = sql.Message ?? string.Empty;
        return msg.Contains("no such table: ExpenseEntries", StringComparison.OrdinalIgnoreCase)
               || msg.Contains("no such table: ExpenseCategories", StringComparison.OrdinalIgnoreCase)
               || msg.Contains("no such table: ExpenseVendors", StringComparison.OrdinalIgnoreCase)
               || msg.Contains("no such column", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the filtered merged list without running balances; it uses the same sources as
    /// GetLedgerAsync but computes no opening total.
    /// </summary>
    public async Task<IReadOnlyList<ExpenseEntry>> GetEntriesAsync(Guid companyId, ExpenseFilter filter, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        return await LoadMergedEntriesAsync(db, companyId, filter, ct);
    }

    /// <summary>
    /// Computes an opening total of all expense sources dated before filter.StartDate, then walks
    /// the merged, sorted entries in range, subtracting each amount. Example: prior manual 100,
    /// payroll 50 and 1099 25 give a start of -175; entries of 10 and 20 then yield running
    /// balances of -185 and -205.
    /// </summary>
    public async Task<IReadOnlyList<ExpenseLedgerRow>> GetLedgerAsync(Guid companyId, ExpenseFilter filter, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // The prior manual sum filters only by company and date, so the Category, Vendor,
        // PaymentMethod and StoreLocation filters narrow the listed rows but not this part of the
        // opening balance.
        var priorManual = await GetManualExpenseSumBeforeAsync(db, companyId, filter.StartDate, ct);
        // When payroll auto-lines are turned off for the company, the payroll part of the opening
        // total is zero, matching their absence from the list below.
        var priorPayroll = await IsPayrollAutoDisabledAsync(companyId, ct)
            ? 0m
            : await GetPayrollExpenseSumBeforeAsync(db, companyId, filter.StartDate, ct);
        var priorVendor1099 = await GetVendor1099SyntheticSumBeforeAsync(db, companyId, filter.StartDate, ct);
        var priorTotal = priorManual + priorPayroll + priorVendor1099;

        // Ledger running balance is shown as negative cash flow.
        var running = -priorTotal;
        var entries = await LoadMergedEntriesAsync(db, companyId, filter, ct);
        var rows = new List<ExpenseLedgerRow>(entries.Count);

        foreach (var x in entries)
        {
            // running accumulates unrounded amounts; rounding is applied only to the copy shown on
            // each row, so cent differences don't compound across rows.
            running -= x.Amount;
            rows.Add(MapToLedgerRow(x, running));
        }

        return rows;
    }

    /// <summary>
    /// Copies an entry into a display row, rounding Amount and RunningBalance to two places with
    /// midpoints away from zero, e.g. 10.005 becomes 10.01 and -10.005 becomes -10.01. A null
    /// Vendor becomes an empty string.
    /// </summary>
    private static ExpenseLedgerRow MapToLedgerRow(ExpenseEntry entry, decimal running)
    {
        var vendor = entry.Vendor ?? string.Empty;
        // A row is flagged auto when the vendor either starts with "Payroll" and holds "(auto)",
        // or holds "1099 auto". "Payroll taxes (auto)" passes because of the "Payroll"
        // prefix.
        bool isPayrollAuto = (vendor.Contains("(auto)", StringComparison.OrdinalIgnoreCase)
                && vendor.StartsWith("Payroll", StringComparison.OrdinalIgnoreCase))
            || vendor.Contains("1099 auto", StringComparison.OrdinalIgnoreCase);

        return new ExpenseLedgerRow
        {
            Date = entry.ExpenseDate,
            Vendor = entry.Vendor ?? string.Empty,
            Category = entry.Category,
            Description = entry.Description,
            Amount = decimal.Round(entry.Amount, 2, MidpointRounding.AwayFromZero),
            PaymentMethod = entry.PaymentMethod,
            StoreLocation = entry.StoreLocation,
            RunningBalance = decimal.Round(running, 2, MidpointRounding.AwayFromZero),
            Notes = entry.Notes,
            ReceiptPath = entry.ReceiptPath,
            IsPayrollAuto = isPayrollAuto
        };
    }

    /// <summary>
    /// Gathers manual rows, 1099 synthetic rows and, when enabled, payroll synthetic rows, then
    /// sorts them together. Each source applies the same inclusive date window and the four text
    /// filters itself, so the merged list needs no further filtering.
    /// </summary>
    private async Task<IReadOnlyList<ExpenseEntry>> LoadMergedEntriesAsync(CompanyDbContext db, Guid companyId, ExpenseFilter filter, CancellationToken ct)
    {
        var manual = await QueryManualEntriesAsync(db, companyId, filter, ct);
        var vendor1099 = await BuildVendor1099SyntheticEntriesAsync(db, companyId, filter, ct);
        // Settings are loaded after the 1099 rows are built; the payroll builder, with its extra
        // queries, runs only when the flag is false.
        var payrollDisabled = await IsPayrollAutoDisabledAsync(companyId, ct);
        if (payrollDisabled)
        {
            var withoutPayroll = manual.Concat(vendor1099);
            return SortMerged(withoutPayroll);
        }

        var payroll = await BuildPayrollSyntheticEntriesAsync(db, companyId, filter, ct);
        return SortMerged(manual.Concat(payroll).Concat(vendor1099));
    }

    /// <summary>
    /// Orders by expense date, then CreatedAt, then Id, so rows with equal dates and creation times
    /// still come out in a fixed order across calls.
    /// </summary>
    private static List<ExpenseEntry> SortMerged(IEnumerable<ExpenseEntry> entries)
    {
        return entries
            .OrderBy(x => x.ExpenseDate)
            .ThenBy(x => x.CreatedAt)
            .ThenBy(x => x.Id)
            .ToList();
    }

    /// <summary>
    /// Compares dates only, with both ends inclusive, so an entry at any time on EndDate is
    /// included. Each of the four text filters is skipped when it equals "All" ignoring case;
    /// otherwise it adds an exact equality test evaluated by the database.
    /// </summary>
    private static async Task<List<ExpenseEntry>> QueryManualEntriesAsync(CompanyDbContext db, Guid companyId, ExpenseFilter filter, CancellationToken ct)
    {
        var query = db.ExpenseEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .Where(x => x.ExpenseDate.Date >= filter.StartDate.Date && x.ExpenseDate.Date <= filter.EndDate.Date);
        if (!string.Equals(filter.Category, "All", StringComparison.OrdinalIgnoreCase))
        {
            query = query.Where(x => x.Category == filter.Category);
        }

        if (!string.Equals(filter.Vendor, "All", StringComparison.OrdinalIgnoreCase))
        {
            query = query.Where(x => x.Vendor == filter.Vendor);
        }

        if (!string.Equals(filter.PaymentMethod, "All", StringComparison.OrdinalIgnoreCase))
        {
            query = query.Where(x => x.PaymentMethod == filter.PaymentMethod);
        }

        if (!string.Equals(filter.StoreLocation, "All", StringComparison.OrdinalIgnoreCase))
        {
            query = query.Where(x => x.StoreLocation == filter.StoreLocation);
        }

        // This order is replaced by SortMerged in the caller, which also adds Id as a final
        // tie-breaker.
        return await query
            .OrderBy(x => x.ExpenseDate)
            .ThenBy(x => x.CreatedAt)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Looks up the company's flag under its id formatted as 32 hex digits without hyphens ("N"
    /// format). A missing dictionary, a missing key or a false value all mean payroll auto-lines
    /// are enabled.
    /// </summary>
    private async Task<bool> IsPayrollAutoDisabledAsync(Guid companyId, CancellationToken ct)
    {
        var settings = await _settingsService.LoadAsync().ConfigureAwait(false);
        var key = companyId.ToString("N");
        return settings.ExpenseDisablePayrollAutoByCompany != null &&
               settings.ExpenseDisablePayrollAutoByCompany.TryGetValue(key, out var disabled) &&
               disabled;
    }

    /// <summary>
    /// Sums manual amounts dated strictly before the start day. The sum is taken as a nullable
    /// double, so an empty set yields null, which becomes 0; the double is converted back to
    /// decimal and rounded to two places.
    /// </summary>
    private static async Task<decimal> GetManualExpenseSumBeforeAsync(CompanyDbContext db, Guid companyId, DateTime startDate, CancellationToken ct)
    {
        var manual = await db.ExpenseEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.ExpenseDate.Date < startDate.Date)
            .SumAsync(x => (double?)x.Amount, ct) ?? 0;
        return decimal.Round((decimal)manual, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Rebuilds payroll synthetic lines over a window from the fixed early start date up to the day
    /// before startDate and totals them; e.g. a startDate on the 10th gives an EndDate of the 9th.
    /// It checks the disable flag itself, so it returns 0 even when a caller skips that check.
    /// </summary>
    private async Task<decimal> GetPayrollExpenseSumBeforeAsync(CompanyDbContext db, Guid companyId, DateTime startDate, CancellationToken ct)
    {
        if (await IsPayrollAutoDisabledAsync(companyId, ct))
        {
            return 0m;
        }

        var payrollSynthetic = await BuildPayrollSyntheticEntriesAsync(db, companyId, new ExpenseFilter
        {
            StartDate = new DateTime(1900, 1, 1),
            EndDate = startDate.Date.AddDays(-1)
        }, ct);
        return decimal.Round(payrollSynthetic.Sum(x => x.Amount), 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Uses the same window as the payroll sum, applied to 1099 payment lines, and totals and
    /// rounds them to two places.
    /// </summary>
    private async Task<decimal> GetVendor1099SyntheticSumBeforeAsync(CompanyDbContext db, Guid companyId, DateTime startDate, CancellationToken ct)
    {
        var synthetic = await BuildVendor1099SyntheticEntriesAsync(db, companyId, new ExpenseFilter
        {
            StartDate = new DateTime(1900, 1, 1),
            EndDate = startDate.Date.AddDays(-1)
        }, ct);
        return decimal.Round(synthetic.Sum(x => x.Amount), 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Reads three per-company settings. Basis is Cash only when the stored text equals "Cash"
    /// ignoring case; any other or missing value means accrual. The employer-tax split takes effect
    /// only on cash basis and only when store allocation is off, e.g. accrual with split turned on
    /// still yields one combined line per batch.
    /// </summary>
    private async Task<PayrollLedgerFinanceOptions> LoadPayrollLedgerFinanceOptionsAsync(Guid companyId, CancellationToken ct)
    {
        var settings = await _settingsService.LoadAsync().ConfigureAwait(false);
        var key = companyId.ToString("N");
        var basis = AccountingBasis.Accrual;
        if (settings.FinanceAccountingBasisByCompany != null &&
            settings.FinanceAccountingBasisByCompany.TryGetValue(key, out var b) &&
            string.Equals(b, "Cash", StringComparison.OrdinalIgnoreCase))
        {
            basis = AccountingBasis.Cash;
        }

        var split = settings.FinanceSplitEmployerPayrollTaxOnRemittanceByCompany != null &&
                    settings.FinanceSplitEmployerPayrollTaxOnRemittanceByCompany.TryGetValue(key, out var s) &&
                    s;
        var allocate = settings.FinanceAllocatePayrollLaborByStoreByCompany != null &&
                       settings.FinanceAllocatePayrollLaborByStoreByCompany.TryGetValue(key, out var a) &&
                       a;

        var splitEffective = split && basis == AccountingBasis.Cash;
        if (allocate)
        {
            // Store allocation overrides employer-tax split.
            splitEffective = false;
        }

        return new PayrollLedgerFinanceOptions(basis, splitEffective, allocate);
    }

    /// <summary>
    /// Selects finalized or printed batches for the company whose pay date lies in a widened
    /// window, or whose employer tax remittance date falls inside the filter days. Line dates are
    /// computed later from other batch fields, and BuildPayrollSyntheticEntriesAsync trims to the
    /// real range after building lines, so this query only has to avoid missing candidates.
    /// </summary>
    private async Task<List<PayrollBatch>> LoadCandidatePayrollBatchesAsync(CompanyDbContext db, Guid companyId, ExpenseFilter filter, CancellationToken ct)
    {
        // Load a slightly wider pay-date window so cash-basis rows can still be included
        // when disbursement falls in-period even if pay date is outside.
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;
        // A start before 1950, as with the fixed early date used for opening sums, sets the lower
        // bound ten years before end; otherwise it is four years before start. Batches with pay
        // dates below that bound are loaded only through the remittance-date clause.
        var looseMin = start < new DateTime(1950, 1, 1)
            ? end.AddYears(-10)
            : start.AddYears(-4);
        // The upper bound reaches 550 days past end.
        var looseMax = end.AddDays(550);

        return await db.PayrollBatches.AsNoTracking()
            .Where(b => b.CompanyId == companyId && (b.Status == PayrollBatchStatus.Finalized || b.Status == PayrollBatchStatus.Printed))
            .Where(b =>
                (b.PayDate >= looseMin && b.PayDate <= looseMax)
                || (b.EmployerPayrollTaxRemittanceDate != null
                    && b.EmployerPayrollTaxRemittanceDate.Value.Date >= start
                    && b.EmployerPayrollTaxRemittanceDate.Value.Date <= end))
            .ToListAsync(ct);
    }

    /// <summary>
    /// Maps each requested employee id to a trimmed store name, using "Main" for blank assignments
    /// and for ids with no employee row, so every id passed in has a key. An empty id list returns
    /// an empty map without querying.
    /// </summary>
    private static async Task<Dictionary<Guid, string>> LoadEmployeeStoreAssignmentsAsync(CompanyDbContext db, IReadOnlyCollection<Guid> employeeIds, CancellationToken ct)
    {
        if (employeeIds.Count == 0)
        {
            return new Dictionary<Guid, string>();
        }

        var ids = employeeIds.ToList();
        var rows = await db.Employees.AsNoTracking()
            .Where(e => ids.Contains(e.Id))
            .Select(e => new { e.Id, e.StoreAssignment })
            .ToListAsync(ct);
        var map = new Dictionary<Guid, string>(rows.Count);
        foreach (var r in rows)
        {
            var store = string.IsNullOrWhiteSpace(r.StoreAssignment) ? "Main" : r.StoreAssignment.Trim();
            map[r.Id] = store;
        }

        foreach (var id in ids.Where(id => !map.ContainsKey(id)))
        {
            map[id] = "Main";
        }

        return map;
    }

    /// <summary>
    /// Splits on the platform's invalid file-name characters, drops empty pieces and joins the rest
    /// with underscores, e.g. "North/East" and "North//East" both become "North_East". Null input,
    /// or input made only of such characters, gives "Main". The result goes into the line kind that
    /// feeds the synthetic entry id.
    /// </summary>
    private static string SanitizeLineKindSegment(string value)
    {
        var parts = (value ?? "Main").Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries);
        var combined = string.Join("_", parts);
        return string.IsNullOrEmpty(combined) ? "Main" : combined;
    }

    /// <summary>
    /// Loads finance options and candidate batches, then fetches non-void paychecks for those
    /// batches and groups them by batch id. Batches with no remaining paychecks produce nothing.
    /// Lines are built per batch in pay-date order, then dropped if their computed expense date is
    /// outside the filter days or they fail the text filters, and finally sorted the same way as
    /// SortMerged.
    /// </summary>
    private async Task<List<ExpenseEntry>> BuildPayrollSyntheticEntriesAsync(CompanyDbContext db, Guid companyId, ExpenseFilter filter, CancellationToken ct)
    {
        var opt = await LoadPayrollLedgerFinanceOptionsAsync(companyId, ct);
        var batches = await LoadCandidatePayrollBatchesAsync(db, companyId, filter, ct);
        if (batches.Count == 0)
        {
            return new List<ExpenseEntry>();
        }

        var batchIds = batches.Select(b => b.BatchId).Distinct().ToList();
        var paychecks = await db.Paychecks.AsNoTracking()
            .Where(p => p.PayrollBatchId != null && batchIds.Contains(p.PayrollBatchId.Value) && !p.IsVoid)
            .ToListAsync(ct);

        var byBatchId = paychecks
            .GroupBy(p => p.PayrollBatchId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());

        var employeeIds = paychecks.Select(p => p.EmployeeId).Distinct().ToList();
        // Store assignments are looked up once for all employees across the batches, so building
        // the lines for each batch needs no further queries.
        var employeeStores = await LoadEmployeeStoreAssignmentsAsync(db, employeeIds, ct);

        var list = new List<ExpenseEntry>();
        foreach (var batch in batches.OrderBy(b => b.PayDate).ThenBy(b => b.BatchId))
        {
            if (!byBatchId.TryGetValue(batch.BatchId, out var checks) || checks.Count == 0)
            {
                continue;
            }

            list.AddRange(BuildSyntheticLinesForBatch(batch, checks, employeeStores, opt, companyId));
        }

        return list
            .Where(x => x.ExpenseDate.Date >= filter.StartDate.Date && x.ExpenseDate.Date <= filter.EndDate.Date)
            .Where(x => MatchesSyntheticFilter(x, filter))
            .OrderBy(x => x.ExpenseDate)
            .ThenBy(x => x.CreatedAt)
            .ThenBy(x => x.Id)
            .ToList();
    }

    /// <summary>
    /// Produces one batch's lines in one of three modes, checked in order: store allocation,
    /// employer-tax split, then a single combined line. CreatedAt for every line is the batch's
    /// FinalizedAt, or its CreatedAt when that is null, and the period label uses the current
    /// culture's short date format.
    /// </summary>
    private static List<ExpenseEntry> BuildSyntheticLinesForBatch(
        PayrollBatch batch,
        List<Paycheck> checks,
        IReadOnlyDictionary<Guid, string> employeeStores,
        PayrollLedgerFinanceOptions opt,
        Guid companyId)
    {
        var list = new List<ExpenseEntry>();
        var created = batch.FinalizedAt ?? batch.CreatedAt;
        var periodLabel = $"{batch.PayPeriodStart:d}–{batch.PayPeriodEnd:d}";

        if (opt.AllocateLaborByStore)
        {
            // The employer total comes from the helper over all checks; a total of zero or less
            // produces no lines for the batch.
            var grossTotal = checks.Sum(c => c.GrossPay);
            var employerTotal = PayrollExpenseLedgerHelper.ComputeBatchEmployerExpense(checks);
            if (employerTotal <= 0m)
            {
                return list;
            }

            var byStore = checks.GroupBy(c => employeeStores.GetValueOrDefault(c.EmployeeId, "Main")).ToList();
            foreach (var g in byStore)
            {
                var rows = g.ToList();
                var sumGross = rows.Sum(c => c.GrossPay);
                // Each store's share is its gross over the batch gross; if the batch gross is
                // zero, stores split equally. Example: a total of 1000 with store gross of 600 and
                // 400 gives 600.00 and 400.00. Each share is rounded on its own, so three equal
                // stores on 100 get 33.33 each, summing to 99.99.
                var share = grossTotal > 0m ? sumGross / grossTotal : 1m / Math.Max(1, byStore.Count);
                var allocated = decimal.Round(employerTotal * share, 2, MidpointRounding.AwayFromZero);
                // Stores whose rounded share is zero or less get no line.
                if (allocated <= 0m)
                {
                    continue;
                }

                var storeName = g.Key;
                // The date depends only on the batch and the basis, so all store lines of a batch
                // share it.
                var date = opt.Basis == AccountingBasis.Accrual
                    ? PayrollExpenseLedgerHelper.GetAccrualExpenseDate(batch)
                    : PayrollExpenseLedgerHelper.GetCashDisbursementDate(batch);

                // The line kind is "store:" plus the sanitized store name, so each store's line
                // gets its own id input within the batch.
                var lineKind = "store:" + SanitizeLineKindSegment(storeName);
                list.Add(new ExpenseEntry
                {
                    Id = PayrollExpenseLedgerHelper.StableSyntheticEntryId(batch.BatchId, lineKind),
                    CompanyId = companyId,
                    ExpenseDate = date,
                    Vendor = "Payroll (auto)",
                    Category = "Payroll",
                    Description = $"Payroll {periodLabel} — {storeName} ({rows.Count} checks)",
                    Amount = allocated,
                    PaymentMethod = "Payroll",
                    StoreLocation = storeName,
                    Notes = "Auto payroll allocated by employee store (proportional to gross).",
                    CreatedAt = created
                });
            }

            return list;
        }

        // Wages and benefits and employer payroll tax become separate lines with their own dates,
        // each skipped when its portion is zero or less. Both lines carry StoreLocation "Main".
        if (opt.SplitEmployerTaxByRemittance)
        {
            var wages = PayrollExpenseLedgerHelper.ComputeWagesAndBenefitsPortion(checks);
            var empTax = PayrollExpenseLedgerHelper.ComputeEmployerPayrollTaxPortion(checks);

            if (wages > 0m)
            {
                var wageDate = PayrollExpenseLedgerHelper.GetWagesExpenseDateForSplit(batch, opt.Basis);
                list.Add(new ExpenseEntry
                {
                    Id = PayrollExpenseLedgerHelper.StableSyntheticEntryId(batch.BatchId, "wages"),
                    CompanyId = companyId,
                    ExpenseDate = wageDate,
                    Vendor = "Payroll (auto)",
                    Category = "Payroll",
                    Description = $"Payroll wages & benefits {periodLabel} ({checks.Count} checks)",
                    Amount = wages,
                    PaymentMethod = "Payroll",
                    StoreLocation = "Main",
                    Notes = "Auto from finalized payroll (wages + employer-paid benefits + employer WC premium). Employer payroll taxes are on a separate line when split.",
                    CreatedAt = created
                });
            }

            if (empTax > 0m)
            {
                var taxDate = PayrollExpenseLedgerHelper.GetEmployerTaxExpenseDate(batch, opt.Basis);
                list.Add(new ExpenseEntry
                {
                    Id = PayrollExpenseLedgerHelper.StableSyntheticEntryId(batch.BatchId, "ertax"),
                    CompanyId = companyId,
                    ExpenseDate = taxDate,
                    Vendor = "Payroll taxes (auto)",
                    Category = "Payroll",
                    Description = "Employer payroll taxes (est.) — " + periodLabel,
                    Amount = empTax,
                    PaymentMethod = "Payroll",
                    StoreLocation = "Main",
                    Notes = "Estimated employer FICA/Medicare. Set batch employer tax remittance date for cash-basis timing.",
                    CreatedAt = created
                });
            }

            return list;
        }

        // In single mode, one line holds the helper's full employer expense for the batch, dated
        // by the accrual helper on accrual or by the cash disbursement helper on cash. Nothing is
        // added when the total is zero or less, and the line kind is empty.
        var total = PayrollExpenseLedgerHelper.ComputeBatchEmployerExpense(checks);
        if (total <= 0m)
        {
            return list;
        }

        var dateSingle = opt.Basis == AccountingBasis.Accrual
            ? PayrollExpenseLedgerHelper.GetAccrualExpenseDate(batch)
            : PayrollExpenseLedgerHelper.GetCashDisbursementDate(batch);
        var notes = opt.Basis == AccountingBasis.Accrual
            ? "Auto from finalized payroll (accrual: pay date). Wages + est. employer payroll taxes + employer benefits + employer WC premium."
            : "Auto from finalized payroll (cash: NACHA send / finalize / pay date). Wages + est. employer payroll taxes + employer benefits + employer WC premium.";

        list.Add(new ExpenseEntry
        {
            Id = PayrollExpenseLedgerHelper.StableSyntheticEntryId(batch.BatchId, string.Empty),
            CompanyId = companyId,
            ExpenseDate = dateSingle,
            Vendor = "Payroll (auto)",
            Category = "Payroll",
            Description = $"Payroll {periodLabel} ({checks.Count} checks)",
            Amount = total,
            PaymentMethod = "Payroll",
            StoreLocation = "Main",
            Notes = notes,
            CreatedAt = created
        });

        return list;
    }

    /// <summary>
    /// Reads vendor 1099 payments whose pay date falls from the start day up to, but not including,
    /// the day after EndDate, so payments at any time on the end day count. Each payment can yield
    /// up to four lines, for nonemployee compensation, rent, royalties and other income, with the
    /// categories Subcontractors, Rent, Royalties and Miscellaneous.
    /// </summary>
    private async Task<List<ExpenseEntry>> BuildVendor1099SyntheticEntriesAsync(CompanyDbContext db, Guid companyId, ExpenseFilter filter, CancellationToken ct)
    {
        var start = filter.StartDate.Date;
        var endExclusive = filter.EndDate.Date.AddDays(1);

        var payments = await db.Vendor1099Payments.AsNoTracking()
            .Where(p => p.PayDate >= start && p.PayDate < endExclusive)
            .OrderBy(p => p.PayDate)
            .ThenBy(p => p.Id)
            .ToListAsync(ct);

        if (payments.Count == 0)
        {
            return new List<ExpenseEntry>();
        }

        var vendorIds = payments.Select(p => p.VendorId).Distinct().ToList();
        var vendorNames = await db.Vendors.AsNoTracking()
            .Where(v => vendorIds.Contains(v.Id))
            .Select(v => new { v.Id, v.Name })
            .ToListAsync(ct);
        // Vendors not found, or with blank names, show as "Unknown vendor"; found names are
        // trimmed.
        var map = vendorNames.ToDictionary(x => x.Id, x => x.Name);

        var list = new List<ExpenseEntry>(payments.Count * 2);
        foreach (var p in payments)
        {
            var vendorName = map.TryGetValue(p.VendorId, out var n) && !string.IsNullOrWhiteSpace(n)
                ? n.Trim()
                : "Unknown vendor";
            var payDay = p.PayDate.Date;
            // Lines get a CreatedAt of noon UTC on the pay day plus one millisecond per line
            // built, so in SortMerged a payment's lines keep the order nec, rent, royalties,
            // other.
            var baseCreated = new DateTime(payDay.Year, payDay.Month, payDay.Day, 12, 0, 0, DateTimeKind.Utc);
            var lineIndex = 0;

            // Rounds the amount to two places and skips the line when the result is zero or
            // negative, e.g. 0.004 rounds to 0.00 and is dropped. The id comes from the payment id
            // and the line kind. The row is built before the text filter runs, so lineIndex still
            // advances for rows the filter rejects.
            void Add(decimal rawAmount, string lineKind, string category, string description, string notes)
            {
                var amt = decimal.Round(rawAmount, 2, MidpointRounding.AwayFromZero);
                if (amt <= 0m)
                {
                    return;
                }

                var row = new ExpenseEntry
                {
                    Id = Vendor1099ExpenseLedgerHelper.StableSyntheticEntryId(p.Id, lineKind),
                    CompanyId = companyId,
                    ExpenseDate = payDay,
                    Vendor = vendorName + " (1099 auto)",
                    Category = category,
                    Description = description,
                    Amount = amt,
                    PaymentMethod = "1099",
                    StoreLocation = "Main",
                    Notes = notes,
                    CreatedAt = baseCreated.AddMilliseconds(lineIndex++)
                };
                if (MatchesSyntheticFilter(row, filter))
                {
                    list.Add(row);
                }
            }

            Add(p.NonEmployeeCompensation, "nec", "Subcontractors", Vendor1099ExpenseLedgerHelper.DescribeNec(vendorName, payDay), "Bookkeeping: Subcontractors / contract labor. Report on IRS Form 1099-NEC, Box 1. Federal/state withholding is not included in this expense line.");
            Add(p.Rent, "rent", "Rent", Vendor1099ExpenseLedgerHelper.DescribeMiscRent(vendorName, payDay), "Bookkeeping: Rent expense. Report on IRS Form 1099-MISC, Box 1 (Rents).");
            Add(p.Royalties, "royalties", "Royalties", Vendor1099ExpenseLedgerHelper.DescribeMiscRoyalties(vendorName, payDay), "Bookkeeping: Royalties. Report on IRS Form 1099-MISC, Box 2.");
            Add(p.OtherIncome, "other", "Miscellaneous", Vendor1099ExpenseLedgerHelper.DescribeMiscOther(vendorName, payDay), "Bookkeeping: Miscellaneous / other. IRS Form 1099-MISC, Box 3 includes many payment types—reclassify in your books if needed (e.g., to Supplies, Repairs).");
        }

        return list;
    }

    /// <summary>
    /// Applies the four text filters in memory with case-insensitive comparison; each is skipped
    /// when its value is "All" ignoring case. Synthetic rows therefore match filters regardless of
    /// letter case, while manual rows are compared by the database query.
    /// </summary>
    private static bool MatchesSyntheticFilter(ExpenseEntry x, ExpenseFilter f)
    {
        if (!string.Equals(f.Category, "All", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(x.Category, f.Category, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (!string.Equals(f.Vendor, "All", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(x.Vendor, f.Vendor, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (!string.Equals(f.PaymentMethod, "All", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(x.PaymentMethod, f.PaymentMethod, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return string.Equals(f.StoreLocation, "All", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(x.StoreLocation, f.StoreLocation, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Seeds default categories and vendors before reading, so the first read for a company can
    /// write rows. Results are sorted by name.
    /// </summary>
    public async Task<IReadOnlyList<ExpenseCategory>> GetCategoriesAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        await EnsureDefaultsAsync(db, companyId, ct);
        return await db.ExpenseCategories.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderBy(x => x.Name)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Seeds defaults as GetCategoriesAsync does, then returns the company's vendors sorted by
    /// name.
    /// </summary>
    public async Task<IReadOnlyList<ExpenseVendor>> GetVendorsAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        await EnsureDefaultsAsync(db, companyId, ct);
        return await db.ExpenseVendors.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderBy(x => x.Name)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Finds the category by id within the company. If none matches, it inserts the passed object
    /// as it is, assigning a new id when it has none. On update only Name changes, and it is
    /// trimmed; an inserted name is stored without trimming. On the update path Name must be
    /// non-null, since Trim is called on it.
    /// </summary>
    public async Task UpsertCategoryAsync(Guid companyId, ExpenseCategory category, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        category.CompanyId = companyId;
        var row = await db.ExpenseCategories.FirstOrDefaultAsync(x => x.Id == category.Id && x.CompanyId == companyId, ct);
        if (row == null)
        {
            if (category.Id == default)
            {
                category.Id = Guid.NewGuid();
            }

            db.ExpenseCategories.Add(category);
        }
        else
        {
            row.Name = category.Name.Trim();
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Removes the company's category with this id; when none matches, nothing is saved and no
    /// error is raised.
    /// </summary>
    public async Task DeleteCategoryAsync(Guid companyId, Guid categoryId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var row = await db.ExpenseCategories.FirstOrDefaultAsync(x => x.Id == categoryId && x.CompanyId == companyId, ct);
        if (row != null)
        {
            db.ExpenseCategories.Remove(row);
            await db.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Follows the same pattern as UpsertCategoryAsync: inserts the vendor as given when there is
    /// no match, otherwise copies the trimmed Name, DefaultCategory and DefaultPaymentMethod, each
    /// of which must be non-null.
    /// </summary>
    public async Task UpsertVendorAsync(Guid companyId, ExpenseVendor vendor, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        vendor.CompanyId = companyId;
        var row = await db.ExpenseVendors.FirstOrDefaultAsync(x => x.Id == vendor.Id && x.CompanyId == companyId, ct);
        if (row == null)
        {
            if (vendor.Id == default)
            {
                vendor.Id = Guid.NewGuid();
            }

            db.ExpenseVendors.Add(vendor);
        }
        else
        {
            row.Name = vendor.Name.Trim();
            row.DefaultCategory = vendor.DefaultCategory.Trim();
            row.DefaultPaymentMethod = vendor.DefaultPaymentMethod.Trim();
        }

        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Removes the company's vendor with this id if it exists; otherwise does nothing.
    /// </summary>
    public async Task DeleteVendorAsync(Guid companyId, Guid vendorId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var row = await db.ExpenseVendors.FirstOrDefaultAsync(x => x.Id == vendorId && x.CompanyId == companyId, ct);
        if (row != null)
        {
            db.ExpenseVendors.Remove(row);
            await db.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Seeds nine default categories and three default vendors for a company that has none of each;
    /// a company that already has categories only gets whichever of Subcontractors, Royalties and
    /// Miscellaneous it lacks. All additions are saved in one SaveChangesAsync call. The filter
    /// accepts any exception type, so schema errors from the AnyAsync queries as well as from the
    /// save are handled.
    /// </summary>
    private static async Task EnsureDefaultsAsync(CompanyDbContext db, Guid companyId, CancellationToken ct)
    {
        try
        {
            var hasCategories = await db.ExpenseCategories.AnyAsync(x => x.CompanyId == companyId, ct);
            if (!hasCategories)
            {
                db.ExpenseCategories.AddRange(
                    new ExpenseCategory { CompanyId = companyId, Name = "Rent" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Payroll" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Utilities" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Supplies" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Marketing" },
                    new ExpenseCategory { CompanyId = companyId, Name = "General" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Subcontractors" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Royalties" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Miscellaneous" });
            }
            else
            {
                await EnsureMissing1099BookkeepingCategoriesAsync(db, companyId, ct);
            }

            var hasVendors = await db.ExpenseVendors.AnyAsync(x => x.CompanyId == companyId, ct);
            if (!hasVendors)
            {
                db.ExpenseVendors.AddRange(
                    new ExpenseVendor { CompanyId = companyId, Name = "Office Depot", DefaultCategory = "Supplies", DefaultPaymentMethod = "Card" },
                    new ExpenseVendor { CompanyId = companyId, Name = "Utility Provider", DefaultCategory = "Utilities", DefaultPaymentMethod = "ACH" },
                    new ExpenseVendor { CompanyId = companyId, Name = "Landlord", DefaultCategory = "Rent", DefaultPaymentMethod = "Bank Transfer" });
            }

            await db.SaveChangesAsync(ct);
        }
        catch (Exception ex) when (LooksLikeLegacyExpenseSchemaIssue(ex))
        {
            // Clears pending additions from the failed attempt, repairs the schema, then repeats
            // the same seeding once; an error in this block propagates.
            db.ChangeTracker.Clear();
            CompanyDatabaseMigrationHelper.EnsureExpenseTracker(db);

            var hasCategories = await db.ExpenseCategories.AnyAsync(x => x.CompanyId == companyId, ct);
            if (!hasCategories)
            {
                db.ExpenseCategories.AddRange(
                    new ExpenseCategory { CompanyId = companyId, Name = "Rent" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Payroll" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Utilities" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Supplies" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Marketing" },
                    new ExpenseCategory { CompanyId = companyId, Name = "General" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Subcontractors" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Royalties" },
                    new ExpenseCategory { CompanyId = companyId, Name = "Miscellaneous" });
            }
            else
            {
                await EnsureMissing1099BookkeepingCategoriesAsync(db, companyId, ct);
            }

            var hasVendors = await db.ExpenseVendors.AnyAsync(x => x.CompanyId == companyId, ct);
            if (!hasVendors)
            {
                db.ExpenseVendors.AddRange(
                    new ExpenseVendor { CompanyId = companyId, Name = "Office Depot", DefaultCategory = "Supplies", DefaultPaymentMethod = "Card" },
                    new ExpenseVendor { CompanyId = companyId, Name = "Utility Provider", DefaultCategory = "Utilities", DefaultPaymentMethod = "ACH" },
                    new ExpenseVendor { CompanyId = companyId, Name = "Landlord", DefaultCategory = "Rent", DefaultPaymentMethod = "Bank Transfer" });
            }

            await db.SaveChangesAsync(ct);
        }
    }

    /// <summary>
    /// Adds only the 1099 categories not already present, comparing names ignoring case, e.g. an
    /// existing "royalties" counts as Royalties. Additions are tracked but not saved here; the
    /// caller's SaveChangesAsync persists them.
    /// </summary>
    private static async Task EnsureMissing1099BookkeepingCategoriesAsync(CompanyDbContext db, Guid companyId, CancellationToken ct)
    {
        var existing = await db.ExpenseCategories.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .Select(x => x.Name)
            .ToListAsync(ct);
        var set = new HashSet<string>(existing, StringComparer.OrdinalIgnoreCase);
        var needed = new[] { "Subcontractors", "Royalties", "Miscellaneous" };
        foreach (var name in needed)
        {
            if (set.Contains(name))
            {
                continue;
            }

            db.ExpenseCategories.Add(new ExpenseCategory { CompanyId = companyId, Name = name });
            set.Add(name);
        }
    }

    /// <summary>
    /// Holds the finance settings resolved once per payroll build: the basis, whether the
    /// employer-tax split is in effect after the cash-only and allocation rules, and whether labor
    /// is allocated by store.
    /// </summary>
    private readonly record struct PayrollLedgerFinanceOptions(AccountingBasis Basis, bool SplitEmployerTaxByRemittance, bool AllocateLaborByStore);
}

/*
 * Computes one company's income figures: filter choices, dashboard totals and trends, filtered
 * transaction lists, plus upkeep of income types and manual income entries. Each public method
 * opens its own context from the factory for the given company and disposes it on return. Every
 * read goes through LoadTransactionsAsync, which seeds default income types first and then returns
 * the stored income rows. When the company has no stored rows and the per-company setting allows
 * it, those rows are instead estimated from paychecks that are not void. Filtering and grouping
 * run in memory on the loaded list, and manual entries pass an accounting period lock check before
 * they are saved.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Income;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using zendeDex.Services.Accounting;

namespace zendeDex.Services.Income;

public sealed class IncomeAggregationService
{
    private readonly ICompanyDbContextFactory _companyDbContextFactory;
    private readonly ISettingsService _settingsService;

    public IncomeAggregationService(ICompanyDbContextFactory companyDbContextFactory, ISettingsService? settingsService = null)
    {
        _companyDbContextFactory = companyDbContextFactory;
        // When no settings service is passed, a new SettingsService is created; it is read only to
        // decide whether paycheck estimates are allowed.
        _settingsService = settingsService ?? new SettingsService();
    }

    public async Task<IncomeFilterOptions> GetFilterOptionsAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        // LoadTransactionsAsync repeats this check, which then finds the seeded rows and returns
        // without writing.
        await EnsureDefaultIncomeTypesAsync(db, companyId, ct);
        var all = await LoadTransactionsAsync(db, companyId, ct);
        // Each list starts with "All", the value ApplyFilterAsync treats as no filter for that
        // field.
        return new IncomeFilterOptions
        {
            Stores = BuildOptionList(all.Select(x => x.Store)),
            Categories = BuildOptionList(all.Select(x => x.Category)),
            PaymentMethods = BuildOptionList(all.Select(x => x.PaymentMethod))
        };
    }

    public async Task<IncomeDashboardData> GetDashboardAsync(Guid companyId, IncomeFilter filter, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var filtered = await ApplyFilterAsync(db, companyId, filter, ct);
        // The previous window has the same inclusive length and ends the day before StartDate.
        // Example: 10th to 16th at midnight gives periodDays 6, so the previous window is the 3rd
        // to the 9th. ApplyFilterAsync compares dates only, so time parts do not matter.
        var periodDays = (filter.EndDate - filter.StartDate).TotalDays;
        var previousFilter = new IncomeFilter
        {
            StartDate = filter.StartDate.AddDays(-periodDays - 1),
            EndDate = filter.StartDate.AddDays(-1),
            Store = filter.Store,
            Category = filter.Category,
            PaymentMethod = filter.PaymentMethod
        };
        var previous = await ApplyFilterAsync(db, companyId, previousFilter, ct);

        var total = filtered.Sum(x => x.Amount);
        // Counts days inclusively, with a floor of 1. Example: the 10th to the 16th gives 7, and
        // an EndDate before StartDate gives 1, which avoids dividing by zero.
        var periodDaysInt = Math.Max(1, (filter.EndDate.Date - filter.StartDate.Date).Days + 1);
        var avg = total / periodDaysInt;
        var trend = filtered
            .GroupBy(x => x.TransactionDate.Date)
            .Select(g => new IncomeTrendPoint { Date = g.Key, Amount = g.Sum(x => x.Amount) })
            .OrderBy(x => x.Date)
            .ToList();

        // Because ordering is stable, the earliest of several days with equal amounts wins. With
        // no rows this is null, and the summary falls back to StartDate with an amount of 0.
        var high = trend.OrderByDescending(x => x.Amount).FirstOrDefault();
        var previousTotal = previous.Sum(x => x.Amount);
        // A previous total of zero or less cannot be a divisor, so growth becomes 100 when there
        // is current income and 0 otherwise. Example: previous 200 and current 250 give 25.
        var growth = previousTotal <= 0
            ? (total > 0 ? 100 : 0)
            : ((total - previousTotal) / previousTotal) * 100;
        var previousRounded = Round2(previousTotal);

        // The projection scales the income within EndDate's month per day up to that month, counting elapsed days
        // from the 1st even when StartDate is later. Example: 1,500 by the 10th of a 30-day month
        // projects 4,500.
        var monthDays = DateTime.DaysInMonth(filter.EndDate.Year, filter.EndDate.Month);
        var elapsedDays = Math.Max(1, filter.EndDate.Day);
        // Only rows that passed the filter count here, so income earlier in the month but before
        // StartDate is left out of monthTotal.
        var monthTotal = filtered
            .Where(x => x.TransactionDate.Year == filter.EndDate.Year && x.TransactionDate.Month == filter.EndDate.Month)
            .Sum(x => x.Amount);
        var projected = (monthTotal / elapsedDays) * monthDays;

        // DailyRows points at the same list as Trend. Weeks are keyed by their Monday. Stores
        // group case-insensitively and keep the first spelling seen, while categories and payment
        // methods group case-sensitively after trimming. Blank values go to "Uncategorized",
        // "Main" or "Other".
        return new IncomeDashboardData
        {
            Summary = new IncomeSummary
            {
                TotalIncome = Round2(total),
                PreviousPeriodTotalIncome = previousRounded,
                AverageDailyIncome = Round2(avg),
                HighestRevenueDay = high?.Date ?? filter.StartDate.Date,
                HighestRevenueAmount = Round2(high?.Amount ?? 0),
                GrowthPercent = Round2(growth),
                ProjectedMonthEndIncome = Round2(projected)
            },
            Trend = trend,
            WeeklyTrend = filtered
                .GroupBy(x => StartOfWeek(x.TransactionDate.Date))
                .Select(g => new IncomeTrendPoint { Date = g.Key, Amount = g.Sum(x => x.Amount) })
                .OrderBy(x => x.Date)
                .ToList(),
            MonthlyTrend = filtered
                .GroupBy(x => new DateTime(x.TransactionDate.Year, x.TransactionDate.Month, 1))
                .Select(g => new IncomeTrendPoint { Date = g.Key, Amount = g.Sum(x => x.Amount) })
                .OrderBy(x => x.Date)
                .ToList(),
            DailyRows = trend,
            CategoryRows = filtered
                .GroupBy(x => string.IsNullOrWhiteSpace(x.Category) ? "Uncategorized" : x.Category.Trim())
                .Select(g => new IncomeCategoryBreakdown { Category = g.Key, Amount = Round2(g.Sum(x => x.Amount)) })
                .OrderByDescending(x => x.Amount)
                .ToList(),
            StoreRows = filtered
                .GroupBy(x => string.IsNullOrWhiteSpace(x.Store) ? "Main" : x.Store.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(g => new IncomeStoreBreakdown { Store = g.Key, Amount = Round2(g.Sum(x => x.Amount)) })
                .OrderByDescending(x => x.Amount)
                .ToList(),
            PaymentRows = filtered
                .GroupBy(x => string.IsNullOrWhiteSpace(x.PaymentMethod) ? "Other" : x.PaymentMethod.Trim())
                .Select(g => new IncomePaymentBreakdown { PaymentMethod = g.Key, Amount = Round2(g.Sum(x => x.Amount)) })
                .OrderByDescending(x => x.Amount)
                .ToList()
        };
    }

    public async Task<IReadOnlyList<IncomeTransaction>> GetTransactionsAsync(Guid companyId, IncomeFilter filter, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var filtered = await ApplyFilterAsync(db, companyId, filter, ct);
        // Sorts newest first; rows with the same timestamp show the larger amount first.
        return filtered.OrderByDescending(x => x.TransactionDate).ThenByDescending(x => x.Amount).ToList();
    }

    private async Task<List<IncomeTransaction>> ApplyFilterAsync(CompanyDbContext db, Guid companyId, IncomeFilter filter, CancellationToken ct)
    {
        var rows = await LoadTransactionsAsync(db, companyId, ct);
        // Both bounds are inclusive and compared by calendar date, so any time on EndDate's day
        // still counts.
        var filtered = rows.Where(x => x.TransactionDate.Date >= filter.StartDate.Date && x.TransactionDate.Date <= filter.EndDate.Date);
        // "All" in any casing skips a field. Any other value must equal the stored value ignoring
        // case, with no trimming on either side.
        if (!string.Equals(filter.Store, "All", StringComparison.OrdinalIgnoreCase))
            filtered = filtered.Where(x => string.Equals(x.Store, filter.Store, StringComparison.OrdinalIgnoreCase));
        if (!string.Equals(filter.Category, "All", StringComparison.OrdinalIgnoreCase))
            filtered = filtered.Where(x => string.Equals(x.Category, filter.Category, StringComparison.OrdinalIgnoreCase));
        if (!string.Equals(filter.PaymentMethod, "All", StringComparison.OrdinalIgnoreCase))
            filtered = filtered.Where(x => string.Equals(x.PaymentMethod, filter.PaymentMethod, StringComparison.OrdinalIgnoreCase));

        return filtered.ToList();
    }

    private static IReadOnlyList<string> BuildOptionList(IEnumerable<string?> values)
    {
        // Drops blank values and trims the rest. Duplicates that differ only by case keep their
        // first spelling. The result is sorted with the default string comparer before "All" goes
        // in front.
        var list = values
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();
        list.Insert(0, "All");
        return list;
    }

    /// <summary>
    /// Midpoints move away from zero: 2.345 becomes 2.35 and -2.345 becomes -2.35.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    private static DateTime StartOfWeek(DateTime date)
    {
        // Maps Monday to 0 through Sunday to 6. Example: a Sunday has index (0 + 6) % 7 = 6 and
        // moves back six days to Monday. Time of day is kept, so callers pass a date with no time
        // part.
        var index = ((int)date.DayOfWeek + 6) % 7;
        return date.AddDays(-index);
    }

    private async Task<List<IncomeTransaction>> LoadTransactionsAsync(CompanyDbContext db, Guid companyId, CancellationToken ct)
    {
        await EnsureDefaultIncomeTypesAsync(db, companyId, ct);
        var rows = await db.IncomeTransactions.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .ToListAsync(ct);

        // Stored rows, if there are any, are used as they are; paycheck estimates appear only when
        // the company has no income rows.
        if (rows.Count > 0)
            return rows;

        var disableFallback = await IsPaycheckFallbackDisabledAsync(companyId, ct);
        if (disableFallback)
            return [];

        var storeByEmployee = await db.Employees.AsNoTracking()
            .Select(x => new { x.Id, x.StoreAssignment })
            .ToListAsync(ct);
        // Employees with a blank store assignment, and paychecks whose employee is not found, are
        // both placed under "Main".
        var employeeStore = storeByEmployee.ToDictionary(
            x => x.Id,
            x => string.IsNullOrWhiteSpace(x.StoreAssignment) ? "Main" : x.StoreAssignment.Trim());
        var payChecks = await db.Paychecks.AsNoTracking().Where(x => !x.IsVoid).ToListAsync(ct);
        // Each estimated row reuses the paycheck Id. Any positive TipPay labels the whole row as
        // Tips, including gross pay. Amount adds gross pay to all three tip fields. The reference
        // is "PAY-" plus the first eight characters of the Id's default text form, and a CreatedAt
        // with no value becomes the current UTC time.
        return payChecks.Select(p => new IncomeTransaction
        {
            Id = p.Id,
            CompanyId = companyId,
            TransactionDate = p.PayDate,
            IncomeType = p.TipPay > 0 ? "Tips" : "Payroll-derived",
            Store = employeeStore.TryGetValue(p.EmployeeId, out var store) ? store : "Main",
            Category = p.TipPay > 0 ? "Tips" : "Payroll estimate (not sales)",
            PaymentMethod = p.IsDirectDeposit ? "Direct Deposit" : "Check/Cash",
            Amount = p.GrossPay + p.TipPay + p.TipCash + p.TipCheck,
            ReferenceNumber = "PAY-" + p.Id.ToString()[..8],
            Description = p.TipPay > 0
                ? "Estimated from paycheck (tips). Add income entries for real sales totals."
                : "No income entries yet—estimated from paycheck gross+tips. Not business revenue; payroll is an expense in accounting exports.",
            CreatedAt = p.CreatedAt == default ? DateTime.UtcNow : p.CreatedAt
        }).ToList();
    }

    private async Task<bool> IsPaycheckFallbackDisabledAsync(Guid companyId, CancellationToken ct)
    {
        var settings = await _settingsService.LoadAsync(ct);
        var key = companyId.ToString("N");
        // Settings are keyed by the company Id as 32 hex digits without hyphens. A missing
        // dictionary, a missing key or false all leave the fallback enabled.
        return settings.IncomeDisablePaycheckFallbackByCompany != null
               && settings.IncomeDisablePaycheckFallbackByCompany.TryGetValue(key, out var disabled) && disabled;
    }

    public async Task<IReadOnlyList<IncomeType>> GetIncomeTypesAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        await EnsureDefaultIncomeTypesAsync(db, companyId, ct);
        return await db.IncomeTypes.AsNoTracking().Where(x => x.CompanyId == companyId).OrderBy(x => x.Name).ToListAsync(ct);
    }

    public async Task UpsertIncomeTypeAsync(Guid companyId, IncomeType incomeType, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        incomeType.CompanyId = companyId;
        // The match needs both Id and company, so a row belonging to another company is never
        // found or updated here.
        var existing = await db.IncomeTypes.FirstOrDefaultAsync(x => x.Id == incomeType.Id && x.CompanyId == companyId, ct);
        if (existing == null)
        {
            // A new type is stored as given, apart from CompanyId and a generated Id when it is
            // empty. Trimming and the "General" and "Main" defaults apply only when an existing
            // row is updated.
            if (incomeType.Id == Guid.Empty) incomeType.Id = Guid.NewGuid();
            db.IncomeTypes.Add(incomeType);
        }
        else
        {
            existing.Name = incomeType.Name.Trim();
            existing.DefaultCategory = string.IsNullOrWhiteSpace(incomeType.DefaultCategory) ? "General" : incomeType.DefaultCategory.Trim();
            existing.DefaultStore = string.IsNullOrWhiteSpace(incomeType.DefaultStore) ? "Main" : incomeType.DefaultStore.Trim();
        }

        await db.SaveChangesAsync(ct);
    }

    public async Task DeleteIncomeTypeAsync(Guid companyId, Guid incomeTypeId, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        var row = await db.IncomeTypes.FirstOrDefaultAsync(x => x.Id == incomeTypeId && x.CompanyId == companyId, ct);
        // Deleting an Id that does not exist for this company does nothing. Removing the last type
        // causes the six defaults to be seeded again on the next read.
        if (row == null) return;
        db.IncomeTypes.Remove(row);
        await db.SaveChangesAsync(ct);
    }

    public async Task AddManualIncomeAsync(Guid companyId, IncomeTransaction transaction, CancellationToken ct = default)
    {
        await using var db = _companyDbContextFactory.CreateDbContext(companyId);
        await EnsureDefaultIncomeTypesAsync(db, companyId, ct);
        // This check runs before any field of the transaction is changed or any row is added, so
        // if it throws, nothing has been modified or saved.
        await AccountingPeriodLockService.EnsureDateUnlockedAsync(db, companyId, transaction.TransactionDate, "Income", ct);
        transaction.CompanyId = companyId;
        if (transaction.Id == Guid.Empty) transaction.Id = Guid.NewGuid();
        if (transaction.CreatedAt == default) transaction.CreatedAt = DateTime.UtcNow;
        transaction.IncomeType = string.IsNullOrWhiteSpace(transaction.IncomeType) ? "Other Income" : transaction.IncomeType.Trim();
        if (string.IsNullOrWhiteSpace(transaction.PaymentMethod)) transaction.PaymentMethod = "Card";
        if (string.IsNullOrWhiteSpace(transaction.ReferenceNumber))
            transaction.ReferenceNumber = $"INC-{DateTime.UtcNow:yyyyMMddHHmmss}";
        // Looks up the type by its exact name after trimming. Its defaults fill in a blank
        // category or store; if no type matches, "General" and "Main" are used.
        var mappedType = await db.IncomeTypes.AsNoTracking().FirstOrDefaultAsync(
            x => x.CompanyId == companyId && x.Name == transaction.IncomeType, ct);
        transaction.Category = string.IsNullOrWhiteSpace(transaction.Category)
            ? mappedType?.DefaultCategory ?? "General"
            : transaction.Category.Trim();
        transaction.Store = string.IsNullOrWhiteSpace(transaction.Store)
            ? mappedType?.DefaultStore ?? "Main"
            : transaction.Store.Trim();
        db.IncomeTransactions.Add(transaction);
        try
        {
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException ex) when (LooksLikeLegacyIncomeSchemaIssue(ex))
        {
            // Heal legacy company DBs that didn't get migration-added columns/tables.
            db.ChangeTracker.Clear();
            // After the schema is repaired, the save is tried once more, and an error on this
            // second attempt propagates to the caller.
            CompanyDatabaseMigrationHelper.EnsureIncomeTracker(db);
            CompanyDatabaseMigrationHelper.EnsureIncomeType(db);
            // The row is added again because ChangeTracker.Clear detached it along with everything
            // else.
            db.IncomeTransactions.Add(transaction);
            await db.SaveChangesAsync(ct);
        }
    }

    private static bool LooksLikeLegacyIncomeSchemaIssue(DbUpdateException ex)
    {
        // Only SQLite errors qualify, and only when the message reports a missing income table or
        // any missing column. All other errors are rethrown by the caller's catch filter.
        if (ex.GetBaseException() is not SqliteException sql)
            return false;
        var msg = sql.Message ?? string.Empty;
        return msg.Contains("no such table: IncomeTransactions", StringComparison.OrdinalIgnoreCase)
               || msg.Contains("no such table: IncomeTypes", StringComparison.OrdinalIgnoreCase)
               || msg.Contains("no such column", StringComparison.OrdinalIgnoreCase);
    }

    private static async Task EnsureDefaultIncomeTypesAsync(CompanyDbContext db, Guid companyId, CancellationToken ct)
    {
        // Seeding happens only when the company has no types at all, so a company that keeps even
        // one custom type never gets the defaults back.
        var exists = await db.IncomeTypes.AnyAsync(x => x.CompanyId == companyId, ct);
        if (exists) return;

        db.IncomeTypes.AddRange(new[]
        {
            new IncomeType { CompanyId = companyId, Name = "Credit Sale", DefaultCategory = "Sales", DefaultStore = "Main" },
            new IncomeType { CompanyId = companyId, Name = "Service Sale", DefaultCategory = "Service Revenue", DefaultStore = "Main" },
            new IncomeType { CompanyId = companyId, Name = "Product Sale", DefaultCategory = "Product Revenue", DefaultStore = "Main" },
            new IncomeType { CompanyId = companyId, Name = "Gift Card Sale", DefaultCategory = "Gift Card Revenue", DefaultStore = "Main" },
            new IncomeType { CompanyId = companyId, Name = "Tips", DefaultCategory = "Tips", DefaultStore = "Main" },
            new IncomeType { CompanyId = companyId, Name = "Other Income", DefaultCategory = "Other", DefaultStore = "Main" }
        });
        // Saved at once, on its own, so later reads on the same context and other contexts see the
        // seeded types.
        await db.SaveChangesAsync(ct);
    }
}

/*
 * Builds a labor cost snapshot for one company and date range. It loads non-void paychecks and
 * approved time entries from the company database, splits each paycheck across stores by the hours
 * worked in its pay period, and adds wages, employer taxes, benefits, overtime and PTO/sick cost
 * into per-store, per-employee and per-trend-bucket totals. Sales for the same range come from
 * accounting entries in the app database. Finished snapshots are cached in memory for five minutes
 * under a key built from the normalized filter, so normalizing must happen before the key is
 * built.
 */
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Analytics;
using zendeDex.Models.TimeTracking;

namespace zendeDex.Services.Analytics;

public sealed class LaborCostAnalyticsService : ILaborCostAnalyticsService
{
    /// <summary>
    /// Entries older than this are treated as expired: they are dropped on read and pruned on
    /// write.
    /// </summary>
    private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(5);

    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly IDbContextFactory<AppDbContext> _appDbFactory;
    private readonly object _cacheLock = new();
    /// <summary>
    /// Keyed by BuildCacheKey output and guarded by _cacheLock, which every read and write of this
    /// dictionary takes.
    /// </summary>
    private readonly Dictionary<string, (DateTime CachedAtUtc, LaborCostSnapshot Snapshot)> _cache = new();

    public LaborCostAnalyticsService(
        ICompanyDbContextFactory companyDbFactory,
        IDbContextFactory<AppDbContext> appDbFactory)
    {
        _companyDbFactory = companyDbFactory;
        _appDbFactory = appDbFactory;
    }

    /// <summary>
    /// A cache hit returns before any database work. On a miss the snapshot is built from company
    /// data, sales are added from the app database, and the result is stored under the same key.
    /// </summary>
    public async Task<LaborCostSnapshot> BuildSnapshotAsync(Guid companyId, LaborCostFilter filter, CancellationToken cancellationToken = default)
    {
        var normalized = Normalize(filter);
        var cacheKey = BuildCacheKey(companyId, normalized);

        if (TryGetCached(cacheKey, out var cached))
        {
            return cached;
        }

        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // All employees are loaded, not just those with paychecks, because they supply the pay
        // rates and display names used later.
        var employees = await db.Employees
            .AsNoTracking()
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        var paychecksQuery = db.Paychecks.AsNoTracking()
            .Where(x => x.PayDate >= normalized.StartDate && x.PayDate <= normalized.EndDate && !x.IsVoid);

        if (normalized.EmployeeId.HasValue)
        {
            paychecksQuery = paychecksQuery.Where(x => x.EmployeeId == normalized.EmployeeId.Value);
        }

        var paychecks = await paychecksQuery.ToListAsync(cancellationToken);

        // windowEnd is the last tick of the end day, so a time entry clocked in at any time on
        // that day still falls inside the window.
        var windowStart = normalized.StartDate.Date;
        var windowEnd = normalized.EndDate.Date.AddDays(1).AddTicks(-1);
        // Time entries are loaded only for employees who have a paycheck in range, since entries
        // without a paycheck contribute nothing.
        var employeeIds = paychecks.Select(x => x.EmployeeId).Distinct().ToHashSet();

        var entriesQuery = db.TimeEntries.AsNoTracking()
            .Where(x => employeeIds.Contains(x.EmployeeId) && x.Status == TimeEntryStatus.Approved && x.ClockIn >= windowStart && x.ClockIn <= windowEnd);

        var entries = await entriesQuery.ToListAsync(cancellationToken);

        var byStoreMap = new Dictionary<string, LaborAccumulator>(StringComparer.OrdinalIgnoreCase);
        var byEmployeeMap = new Dictionary<Guid, LaborAccumulator>();
        var byTrendMap = new Dictionary<DateTime, LaborAccumulator>();

        foreach (var paycheck in paychecks)
        {
            // The entries are filtered in memory against this paycheck's own pay period, widened
            // to whole days. The query is deferred, so it is enumerated again for the store
            // allocation and for the PTO/sick hours.
            var shiftsByPaycheck = entries.Where(x => x.EmployeeId == paycheck.EmployeeId
                && x.ClockIn >= paycheck.PeriodStart.Date
                && x.ClockIn <= paycheck.PeriodEnd.Date.AddDays(1).AddTicks(-1));

            var allocation = BuildStoreAllocation(shiftsByPaycheck);
            // A paycheck with no positive hours in its period is charged entirely to "Unassigned".
            if (!allocation.Any())
            {
                allocation["Unassigned"] = 1m;
            }

            // This drops the whole paycheck early when none of its stores matches the store
            // filter.
            if (!ShouldKeepAnyStore(normalized.StoreId, allocation.Keys))
            {
                continue;
            }

            var employee = employees.GetValueOrDefault(paycheck.EmployeeId);
            var overtimeRate = GetOvertimeRate(employee);
            var baseHourlyRate = GetBaseRate(employee);
            // Overtime cost is derived from hours and rate, not read from the paycheck. For
            // example, 4 overtime hours with no explicit overtime rate and a base rate of 20 gives
            // 4 × 30 = 120.
            var employerTaxes = paycheck.SocialSecurityTax + paycheck.MedicareTax;
            var overtimeCostForPeriod = Math.Max(0m, paycheck.OvertimeHours) * overtimeRate;
            var ptoSickHours = shiftsByPaycheck
                .Where(x => x.EntryType == TimeEntryType.PTO || x.EntryType == TimeEntryType.Sick)
                .Sum(x => Math.Max(0m, x.RegularHours + x.OvertimeHours));
            var ptoSickCostForPeriod = ptoSickHours * baseHourlyRate;
            var sourcePayDate = paycheck.PayDate;
            var trendBucket = GetTrendBucketStart(sourcePayDate.Date, normalized.TrendGrouping);

            // Without a store filter the fractions sum to 1. For example, 30 and 10 hours give
            // 0.75 and 0.25, so a gross pay of 1000 splits into 750 and 250. With a filter, only
            // the matching store's share is kept.
            foreach (var (storeId, fraction) in allocation)
            {
                if (!ShouldKeepStore(normalized.StoreId, storeId))
                {
                    continue;
                }

                var value = new LaborAccumulator
                {
                    Wages = paycheck.GrossPay * fraction,
                    EmployerTaxes = employerTaxes * fraction,
                    Benefits = paycheck.EmployerBenefitContributions * fraction,
                    OvertimeCost = overtimeCostForPeriod * fraction,
                    PtoSickCost = ptoSickCostForPeriod * fraction
                };

                // The same share goes into all three maps, so the totals agree whichever map they
                // are summed from.
                Add(byStoreMap, NormalizeStore(storeId), value);
                Add(byEmployeeMap, paycheck.EmployeeId, value);
                Add(byTrendMap, trendBucket, value);
            }
        }

        // Breakdowns are ordered by TotalLaborCost, which leaves out overtime and PTO/sick cost.
        var snapshot = new LaborCostSnapshot
        {
            GeneratedAtUtc = DateTime.UtcNow,
            Filter = normalized,
            WagesCost = byStoreMap.Values.Sum(x => x.Wages),
            EmployerTaxCost = byStoreMap.Values.Sum(x => x.EmployerTaxes),
            BenefitCost = byStoreMap.Values.Sum(x => x.Benefits),
            OvertimeCost = byStoreMap.Values.Sum(x => x.OvertimeCost),
            PtoSickCost = byStoreMap.Values.Sum(x => x.PtoSickCost),
            ByStore = byStoreMap
                .OrderByDescending(x => x.Value.TotalLaborCost)
                .Select(x => ToBreakdown(x.Key, x.Key, x.Value))
                .ToList(),
            ByEmployee = byEmployeeMap
                .OrderByDescending(x => x.Value.TotalLaborCost)
                .Select(x => ToBreakdown(x.Key.ToString(), employees.TryGetValue(x.Key, out var employee) ? employee.FullName : "Unknown Employee", x.Value))
                .ToList(),
            Trend = byTrendMap
                .OrderBy(x => x.Key)
                .Select(x => new LaborCostTrendPoint
                {
                    BucketStart = x.Key,
                    BucketLabel = FormatBucketLabel(x.Key, normalized.TrendGrouping),
                    Wages = x.Value.Wages,
                    EmployerTaxes = x.Value.EmployerTaxes,
                    Benefits = x.Value.Benefits,
                    OvertimeCost = x.Value.OvertimeCost,
                    PtoSickCost = x.Value.PtoSickCost
                })
                .ToList()
        };

        snapshot.SalesAmount = await GetSalesAmountAsync(companyId, normalized, cancellationToken);

        SetCached(cacheKey, snapshot);
        return snapshot;

    }

    /// <summary>
    /// Drops the time of day from both dates and swaps a reversed range. A blank store filter
    /// becomes null and any other store filter is trimmed, so equivalent filters share one cache
    /// key.
    /// </summary>
    private static LaborCostFilter Normalize(LaborCostFilter filter)
    {
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;

        if (end < start)
        {
            (start, end) = (end, start);
        }

        return new LaborCostFilter
        {
            StartDate = start,
            EndDate = end,
            StoreId = string.IsNullOrWhiteSpace(filter.StoreId) ? null : filter.StoreId.Trim(),
            EmployeeId = filter.EmployeeId,
            TrendGrouping = filter.TrendGrouping
        };
    }

    /// <summary>
    /// Sums sale, revenue and income accounting entries for the company over whole days. It returns
    /// null when no such entries exist in range, but 0 when entries exist and none of them matches
    /// the store filter.
    /// </summary>
    private async Task<decimal?> GetSalesAmountAsync(Guid companyId, LaborCostFilter filter, CancellationToken cancellationToken)
    {
        await using var db = await _appDbFactory.CreateDbContextAsync(cancellationToken);

        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date.AddDays(1).AddTicks(-1);

        var entries = await db.AccountingEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId
                && x.EntryDate >= start
                && x.EntryDate <= end
                && (x.EntryType.Contains("sale")
                    || x.EntryType.Contains("revenue")
                    || x.EntryType.Contains("income")))
            .ToListAsync(cancellationToken);

        if (!entries.Any())
        {
            return null;
        }

        if (string.IsNullOrWhiteSpace(filter.StoreId))
        {
            return entries.Sum(x => x.Amount);
        }

        var scoped = entries.Where(x => MatchesStore(filter.StoreId, x.Description, x.ReferenceNumber));
        return scoped.Sum(x => x.Amount);
    }

    /// <summary>
    /// A store matches when its trimmed id occurs, ignoring case, anywhere in the entry's
    /// description or reference number. An entry with neither field set never matches a specific
    /// store.
    /// </summary>
    private static bool MatchesStore(string? storeId, string? description, string? reference)
    {
        if (string.IsNullOrWhiteSpace(storeId))
        {
            return true;
        }

        if (string.IsNullOrWhiteSpace(description) && string.IsNullOrWhiteSpace(reference))
        {
            return false;
        }

        var target = storeId.Trim();
        return description?.Contains(target, StringComparison.OrdinalIgnoreCase) == true
               || reference?.Contains(target, StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <summary>
    /// Groups entries by normalized store and sums hours, treating negative totals per entry as
    /// zero and dropping stores with no hours. It returns each store's share of the total, or an
    /// empty map when there are no hours at all.
    /// </summary>
    private static Dictionary<string, decimal> BuildStoreAllocation(IEnumerable<TimeEntry> entries)
    {
        var grouped = entries
            .GroupBy(x => NormalizeStore(x.StoreId))
            .Select(x => new
            {
                Store = x.Key,
                Hours = x.Sum(t => Math.Max(0m, t.RegularHours + t.OvertimeHours))
            })
            .Where(x => x.Hours > 0m)
            .ToList();

        var totalHours = grouped.Sum(x => x.Hours);
        if (totalHours <= 0m)
        {
            return new Dictionary<string, decimal>();
        }

        return grouped.ToDictionary(
            x => x.Store,
            x => x.Hours / totalHours,
            StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Blank or missing store ids all collapse into the single "Unassigned" bucket.
    /// </summary>
    private static string NormalizeStore(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? "Unassigned" : value.Trim();
    }

    /// <summary>
    /// With no store filter every paycheck is kept. Otherwise at least one allocated store must
    /// equal the filter, ignoring case.
    /// </summary>
    private static bool ShouldKeepAnyStore(string? filterStoreId, IEnumerable<string> stores)
    {
        if (string.IsNullOrWhiteSpace(filterStoreId))
        {
            return true;
        }

        var expected = NormalizeStore(filterStoreId);
        return stores.Any(x => string.Equals(NormalizeStore(x), expected, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// This check decides for each store share, after ShouldKeepAnyStore has already admitted the
    /// paycheck as a whole.
    /// </summary>
    private static bool ShouldKeepStore(string? filterStoreId, string storeId)
    {
        if (string.IsNullOrWhiteSpace(filterStoreId))
        {
            return true;
        }

        return string.Equals(NormalizeStore(filterStoreId), NormalizeStore(storeId), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// PayRate takes priority, then HourlyRate. A missing employee, or one with no positive rate,
    /// costs PTO/sick hours at zero.
    /// </summary>
    private static decimal GetBaseRate(Employee? employee)
    {
        if (employee == null)
        {
            return 0m;
        }

        if (employee.PayRate > 0m)
        {
            return employee.PayRate;
        }

        return employee.HourlyRate > 0m ? employee.HourlyRate : 0m;
    }

    /// <summary>
    /// An explicit positive OvertimeRate wins. Otherwise the rate is 1.5 times the base rate, so a
    /// base of 20 gives 30.
    /// </summary>
    private static decimal GetOvertimeRate(Employee? employee)
    {
        if (employee == null)
        {
            return 0m;
        }

        if (employee.OvertimeRate > 0m)
        {
            return employee.OvertimeRate;
        }

        var baseRate = GetBaseRate(employee);
        return baseRate > 0m ? baseRate * 1.5m : 0m;
    }

    /// <summary>
    /// The quarter label comes from the month. August gives (7 / 3) + 1 = 3, so the label is "Q3".
    /// </summary>
    private static string FormatBucketLabel(DateTime bucketStart, LaborTrendGrouping grouping)
    {
        return grouping switch
        {
            LaborTrendGrouping.Daily => bucketStart.ToString("yyyy-MM-dd"),
            LaborTrendGrouping.Weekly => $"{bucketStart:yyyy-MM-dd} wk",
            LaborTrendGrouping.Monthly => bucketStart.ToString("yyyy-MM"),
            LaborTrendGrouping.Quarterly => $"{bucketStart:yyyy} Q{((bucketStart.Month - 1) / 3) + 1}",
            _ => bucketStart.ToString("yyyy-MM-dd")
        };
    }

    /// <summary>
    /// Weekly buckets start on Sunday because DayOfWeek counts Sunday as 0, so a Wednesday moves
    /// back 3 days. Quarterly buckets start on the quarter's first month: August gives ((7 / 3) ×
    /// 3) + 1 = 7, so the bucket is July 1.
    /// </summary>
    private static DateTime GetTrendBucketStart(DateTime value, LaborTrendGrouping grouping)
    {
        var day = value.Date;

        return grouping switch
        {
            LaborTrendGrouping.Daily => day,
            LaborTrendGrouping.Weekly => day.AddDays(-(int)day.DayOfWeek),
            LaborTrendGrouping.Monthly => new DateTime(day.Year, day.Month, 1),
            LaborTrendGrouping.Quarterly => new DateTime(day.Year, (((day.Month - 1) / 3) * 3) + 1, 1),
            _ => day
        };
    }

    private static LaborCostBreakdownItem ToBreakdown(string key, string label, LaborAccumulator acc)
    {
        return new LaborCostBreakdownItem
        {
            Key = key,
            Label = label,
            Wages = acc.Wages,
            EmployerTaxes = acc.EmployerTaxes,
            Benefits = acc.Benefits,
            OvertimeCost = acc.OvertimeCost,
            PtoSickCost = acc.PtoSickCost
        };
    }

    /// <summary>
    /// The first value for a key creates a zeroed accumulator, and later values add to it field by
    /// field.
    /// </summary>
    private static void Add<T>(IDictionary<T, LaborAccumulator> map, T key, LaborAccumulator value)
    {
        if (!map.TryGetValue(key, out var existing))
        {
            existing = new LaborAccumulator();
            map[key] = existing;
        }

        existing.Wages += value.Wages;
        existing.EmployerTaxes += value.EmployerTaxes;
        existing.Benefits += value.Benefits;
        existing.OvertimeCost += value.OvertimeCost;
        existing.PtoSickCost += value.PtoSickCost;
    }

    /// <summary>
    /// Mutable running totals for one store, employee or trend bucket.
    /// </summary>
    private sealed class LaborAccumulator
    {
        public decimal Wages { get; set; }

        public decimal EmployerTaxes { get; set; }

        public decimal Benefits { get; set; }

        public decimal OvertimeCost { get; set; }

        public decimal PtoSickCost { get; set; }

        /// <summary>
        /// Overtime and PTO/sick cost are reported separately and are not counted here.
        /// </summary>
        public decimal TotalLaborCost => Wages + EmployerTaxes + Benefits;
    }

    /// <summary>
    /// Only the date parts of the range go into the key. A store id is used as written, so ids that
    /// differ only in case get separate entries.
    /// </summary>
    private static string BuildCacheKey(Guid companyId, LaborCostFilter filter)
    {
        var employeePart = filter.EmployeeId?.ToString() ?? "all-employees";
        var storePart = filter.StoreId ?? "all-stores";

        return $"{companyId:N}|{filter.StartDate:yyyyMMdd}|{filter.EndDate:yyyyMMdd}|{storePart}|{employeePart}|{filter.TrendGrouping}";
    }

    /// <summary>
    /// An expired entry is removed when it is found. On a miss the out value is an empty snapshot
    /// and the caller rebuilds.
    /// </summary>
    private bool TryGetCached(string key, out LaborCostSnapshot snapshot)
    {
        lock (_cacheLock)
        {
            if (_cache.TryGetValue(key, out var cached))
            {
                if (DateTime.UtcNow - cached.CachedAtUtc < CacheDuration)
                {
                    snapshot = cached.Snapshot;
                    return true;
                }

                _cache.Remove(key);
            }
        }

        snapshot = new LaborCostSnapshot();
        return false;
    }

    /// <summary>
    /// Pruning runs only once the cache holds more than 50 entries, and it removes only expired
    /// ones, so the count can stay above 50 while all entries are fresh.
    /// </summary>
    private void SetCached(string key, LaborCostSnapshot snapshot)
    {
        lock (_cacheLock)
        {
            _cache[key] = (DateTime.UtcNow, snapshot);

            if (_cache.Count <= 50)
            {
                return;
            }

            var staleKeys = _cache
                .Where(x => DateTime.UtcNow - x.Value.CachedAtUtc > CacheDuration)
                .Select(x => x.Key)
                .ToList();

            foreach (var staleKey in staleKeys)
            {
                _cache.Remove(staleKey);
            }
        }
    }
}

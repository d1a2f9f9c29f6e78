/*
 * Reads a company's income transactions and condenses them into per-item sales signals, or into a
 * per-day history for one item. LoadAsync loads the rows in a date range, filters store and
 * category in memory, and groups them by cleaned item, category and store. For the 120
 * fastest-selling groups it derives price, estimated cost, monthly velocity, growth and
 * volatility. LoadItemHistoryAsync matches item and store on their raw stored values and builds
 * one point per calendar day.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models.Income;

namespace zendeDex.Services.AI;

internal sealed class SalesHistoryService
{
    public async Task<IReadOnlyList<SalesSignal>> LoadAsync(CompanyDbContext db, Guid companyId, DateTime start, DateTime end, string store, string category, CancellationToken ct)
    {
        var rows = await db.IncomeTransactions.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .Where(x => x.TransactionDate.Date >= start && x.TransactionDate.Date <= end)
            .ToListAsync(ct);
        // "All" in any casing skips a filter; any other value must match ignoring case.
        if (!string.Equals(store, "All", StringComparison.OrdinalIgnoreCase))
        {
            rows = rows.Where(x => string.Equals(x.Store, store, StringComparison.OrdinalIgnoreCase)).ToList();
        }
        if (!string.Equals(category, "All", StringComparison.OrdinalIgnoreCase))
        {
            rows = rows.Where(x => string.Equals(x.Category, category, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        // Blank names fall into placeholder groups and names are trimmed, so " A" and "A" share a
        // group.
        return rows.GroupBy(x => new
            {
                Item = string.IsNullOrWhiteSpace(x.IncomeType) ? "Unlabeled Service" : x.IncomeType.Trim(),
                Category = string.IsNullOrWhiteSpace(x.Category) ? "General" : x.Category.Trim(),
                Store = string.IsNullOrWhiteSpace(x.Store) ? "Main" : x.Store.Trim()
            })
            .Select(g =>
            {
                var ordered = g.OrderBy(x => x.TransactionDate).ToList();
                var count = Math.Max(1, ordered.Count);
                var avgPrice = ordered.Sum(x => x.Amount) / count;
                // Cost is taken as 62% of the average price, so a price of 100 gives 62.
                var unitCost = avgPrice * 0.62m;
                // The halves follow time order, and an odd count puts the extra sale in the later
                // half (5 sales split 2 and 3). Totals of 200 then 300 give 50% growth; a zero
                // first half gives 100 if the second half is positive.
                var firstHalf = ordered.Take(count / 2).Sum(x => x.Amount);
                var secondHalf = ordered.Skip(count / 2).Sum(x => x.Amount);
                var growth = firstHalf <= 0 ? secondHalf > 0 ? 100m : 0m : (secondHalf - firstHalf) / firstHalf * 100m;
                // A single sale gets 10; otherwise the deviation is taken as a percentage of the
                // average price, with a divisor of at least 1.
                var volatility = count <= 1
                    ? 10m
                    : (decimal)ordered.Select(x => (double)x.Amount).StandardDeviation() / Math.Max(1m, avgPrice) * 100m;
                return new SalesSignal
                {
                    ItemName = g.Key.Item,
                    Category = g.Key.Category,
                    Store = g.Key.Store,
                    CurrentPrice = Math.Round(avgPrice, 2, MidpointRounding.AwayFromZero),
                    UnitCost = Math.Round(unitCost, 2, MidpointRounding.AwayFromZero),
                    SalesVelocity = Math.Round(count / Math.Max(1m, (decimal)(end - start).TotalDays) * 30m, 2, MidpointRounding.AwayFromZero),
                    RecentGrowthPercent = Math.Round(growth, 2, MidpointRounding.AwayFromZero),
                    PriceVolatility = Math.Round(Math.Clamp(volatility, 5m, 90m), 2, MidpointRounding.AwayFromZero),
                    LastSaleDate = ordered.Last().TransactionDate.Date
                };
            })
            .OrderByDescending(x => x.SalesVelocity)
            .Take(120)
            .ToList();
    }

    public async Task<IReadOnlyList<SalesHistoryPoint>> LoadItemHistoryAsync(CompanyDbContext db, Guid companyId, string itemName, string store, CancellationToken ct)
    {
        var rows = await db.IncomeTransactions.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.IncomeType == itemName && x.Store == store)
            .OrderBy(x => x.TransactionDate)
            .ToListAsync(ct);
        return rows.GroupBy(x => x.TransactionDate.Date).Select(g =>
        {
            var revenue = g.Sum(x => x.Amount);
            // Quantity counts transactions that day, not units.
            var qty = Math.Max(1, g.Count());
            var price = revenue / qty;
            // With the fixed 62% cost this is always 38 for any positive price.
            var margin = price <= 0 ? 0m : (price - price * 0.62m) / price * 100m;
            // Moves 5 either side of 95 by month: March gives 100, September 90, December 95.
            var seasonal = 95m + (decimal)Math.Sin(g.Key.Month / 12.0 * Math.PI * 2.0) * 5m;
            return new SalesHistoryPoint
            {
                Date = g.Key,
                Price = Math.Round(price, 2, MidpointRounding.AwayFromZero),
                Quantity = qty,
                Revenue = Math.Round(revenue, 2, MidpointRounding.AwayFromZero),
                MarginPercent = Math.Round(margin, 2, MidpointRounding.AwayFromZero),
                InventoryLevel = Math.Round(Math.Max(5m, 100m - qty), 2, MidpointRounding.AwayFromZero),
                DemandCurve = Math.Round(Math.Min(100m, qty * 10m), 2, MidpointRounding.AwayFromZero),
                SeasonalCurve = Math.Round(seasonal, 2, MidpointRounding.AwayFromZero)
            };
        }).ToList();
    }
}

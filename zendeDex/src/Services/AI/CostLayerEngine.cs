/*
 * Estimates unit costs for each category and store pair, then Resolve picks one by mode name.
 * BuildAsync loads the company's expenses once and groups the sales rows by category and store.
 * Each group blends its average invoice unit cost from the sales rows with costs derived from
 * matching expenses. This produces average, last and FIFO figures.
 */
using zendeDex.Database;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.AI;

internal static class CostLayerEngine
{
    public static async Task<IReadOnlyDictionary<(string Category, string Store), CostLayerSnapshot>> BuildAsync(
        CompanyDbContext db,
        Guid companyId,
        DateTime start,
        DateTime end,
        IReadOnlyList<SalesSignal> salesRows,
        CancellationToken ct)
    {
        // The window reaches two months before start and includes both ends, comparing on the date
        // part of ExpenseDate.
        var expenses = await db.ExpenseEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .Where(x => x.ExpenseDate.Date >= start.AddMonths(-2) && x.ExpenseDate.Date <= end)
            .ToListAsync(ct);

        return salesRows
            .GroupBy(x => (x.Category, x.Store))
            .ToDictionary(
                g => g.Key,
                g =>
                {
                    var invoiceAverage = g.Average(x => x.UnitCost);
                    // An expense joins a group when either its category or its store matches,
                    // ignoring case, so one expense can feed several groups. Date order makes [0]
                    // the oldest and [^1] the newest.
                    var relatedExpenses = expenses
                        .Where(x => string.Equals(x.Category, g.Key.Category, StringComparison.OrdinalIgnoreCase)
                                    || string.Equals(x.StoreLocation, g.Key.Store, StringComparison.OrdinalIgnoreCase))
                        .OrderBy(x => x.ExpenseDate)
                        .ToList();

                    // Expense amounts become per-unit costs by dividing by twice the group's mean
                    // sales velocity, with a floor of 1 to avoid dividing by zero. For example,
                    // amounts 100 and 200 with mean velocity 10 give 150 / 20 = 7.5. With no
                    // matching expenses, the invoice average stands in.
                    var expenseAverage = relatedExpenses.Count == 0
                        ? invoiceAverage
                        : relatedExpenses.Average(x => x.Amount) / Math.Max(1m, g.Average(x => x.SalesVelocity) * 2m);
                    var lastCost = relatedExpenses.Count == 0
                        ? invoiceAverage
                        : relatedExpenses[^1].Amount / Math.Max(1m, g.Average(x => x.SalesVelocity) * 2m);
                    // FIFO weights the oldest expense 65% and the newest 35%. With zero or one
                    // expense it falls back to expenseAverage.
                    var fifoCost = relatedExpenses.Count <= 1
                        ? expenseAverage
                        : (relatedExpenses[0].Amount / Math.Max(1m, g.Average(x => x.SalesVelocity) * 2m)) * 0.65m
                          + (relatedExpenses[^1].Amount / Math.Max(1m, g.Average(x => x.SalesVelocity) * 2m)) * 0.35m;

                    // The invoice average gets 60% in the average cost and 50% in the other two
                    // costs. Each result is floored at 0.01 and rounded to cents. For example,
                    // invoice 10 and expense average 7.5 give 6 + 3 = 9.00.
                    return new CostLayerSnapshot
                    {
                        AverageCost = Round2(Math.Max(0.01m, (invoiceAverage * 0.6m) + (expenseAverage * 0.4m))),
                        LastCost = Round2(Math.Max(0.01m, (invoiceAverage * 0.5m) + (lastCost * 0.5m))),
                        FifoCost = Round2(Math.Max(0.01m, (invoiceAverage * 0.5m) + (fifoCost * 0.5m)))
                    };
                });
    }

    /// <summary>
    /// Mode names match ignoring case, and any other mode means average. The fallback is used only
    /// in that case, when AverageCost is zero or less.
    /// </summary>
    public static decimal Resolve(string mode, decimal fallback, CostLayerSnapshot snapshot)
        => mode.Equals("Last", StringComparison.OrdinalIgnoreCase) ? snapshot.LastCost
            : mode.Equals("FIFO", StringComparison.OrdinalIgnoreCase) ? snapshot.FifoCost
            : snapshot.AverageCost <= 0 ? fallback : snapshot.AverageCost;

    private static decimal Round2(decimal value)
        => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}

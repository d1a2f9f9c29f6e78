/*
 * With at least three points, compares the latest-dated expense to the mean of all points. It
 * returns a 2.5 margin adjustment when the latest exceeds the mean by over 15%. Otherwise it
 * returns 0.
 */
using zendeDex.Services.Expenses;

namespace zendeDex.Services.AI;

internal sealed class PricingGeneralLedgerService
{
    public PricingLedgerSignal Analyze(IReadOnlyList<ExpenseTrendPoint> expenses)
    {
        if (expenses.Count < 3)
            return new PricingLedgerSignal();

        var avg = expenses.Average(x => x.Amount);
        var latest = expenses.OrderBy(x => x.Date).Last().Amount;
        var variancePercent = avg <= 0 ? 0 : ((latest - avg) / avg) * 100m;
        return new PricingLedgerSignal
        {
            MarginAdjustment = variancePercent > 15m ? 2.5m : 0m
        };
    }
}

internal sealed class PricingLedgerSignal
{
    public decimal MarginAdjustment { get; set; }
}

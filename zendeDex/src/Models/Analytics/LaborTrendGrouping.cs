/*
 * Time buckets for grouping labor trends, from daily through quarterly.
 */
namespace zendeDex.Models.Analytics;

public enum LaborTrendGrouping
{
    Daily = 0,
    Weekly = 1,
    Monthly = 2,
    Quarterly = 3,
}

/*
 * Time buckets for grouping e-file analytics: day, week or month.
 */
using zendeDex.Models;

namespace zendeDex.Services.EFile;

public enum EFileAnalyticsTimeGrouping
{
    Day,
    Week,
    Month
}

/*
 * Sample standard deviation, dividing by n − 1. It returns 0 for zero or one value.
 */
namespace zendeDex.Services.AI;

internal static class StatisticsExtensions
{
    public static double StandardDeviation(this IEnumerable<double> values)
    {
        var list = values.ToList();
        if (list.Count <= 1) return 0;
        var avg = list.Average();
        return Math.Sqrt(list.Sum(v => Math.Pow(v - avg, 2)) / (list.Count - 1));
    }
}

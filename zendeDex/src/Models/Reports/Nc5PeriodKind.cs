/*
 * Chooses whether an NC-5 report period is one month or a quarter.
 */
namespace zendeDex.Models.Reports;

public enum Nc5PeriodKind
{
    Month,
    Quarter
}

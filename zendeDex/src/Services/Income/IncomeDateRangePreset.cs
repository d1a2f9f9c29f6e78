/*
 * Date range choices for income, with Custom for caller-set dates.
 */
namespace zendeDex.Services.Income;

public enum IncomeDateRangePreset
{
    Today,
    ThisWeek,
    ThisMonth,
    Custom
}

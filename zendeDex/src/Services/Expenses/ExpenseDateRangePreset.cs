/*
 * Date range choices for expenses, with Custom for caller-set ranges.
 */
namespace zendeDex.Services.Expenses;

public enum ExpenseDateRangePreset
{
    Today,
    ThisWeek,
    ThisMonth,
    Custom
}

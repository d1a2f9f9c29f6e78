/*
 * Pairs a date with an amount, one row per day.
 */
namespace zendeDex.ViewModels.Income;

public sealed class IncomeDailyRow
{
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
}

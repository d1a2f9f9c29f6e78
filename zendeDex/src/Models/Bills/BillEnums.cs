/*
 * Bill payment states and recurrence periods, from weekly to yearly.
 */
namespace zendeDex.Models.Bills;

public enum BillStatus
{
    Unpaid = 0,
    PartiallyPaid = 1,
    Paid = 2,
    Overdue = 3,
}

public enum RecurringFrequency
{
    Weekly = 0,
    Monthly = 1,
    Quarterly = 2,
    Yearly = 3,
}

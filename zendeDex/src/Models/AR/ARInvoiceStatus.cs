/*
 * Four payment states of an AR invoice, numbered explicitly from zero.
 */
namespace zendeDex.Models.AR;

public enum ARInvoiceStatus
{
    Unpaid = 0,
    PartiallyPaid = 1,
    Paid = 2,
    Overdue = 3,
}

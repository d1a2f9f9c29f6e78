/*
 * Choice between Cash and Accrual accounting, numbered zero and one.
 */
namespace zendeDex.Models.Accounting;

public enum AccountingBasis
{
    Cash = 0,
    Accrual = 1,
}

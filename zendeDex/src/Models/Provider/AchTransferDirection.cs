/*
 * Direction or purpose of an ACH transfer, numbered zero through three.
 */
namespace zendeDex.Models.Provider;

public enum AchTransferDirection
{
    EmployerDebit = 0,
    EmployeeCredit = 1,
    TaxRemittance = 2,
    Prenote = 3,
}

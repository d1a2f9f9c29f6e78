/*
 * Status and payment category of an EFTPS payment, including Form 941 and Form 940 variants.
 */
namespace zendeDex.Models.Eftps;

public enum EftpsPaymentStatus
{
    Scheduled = 0,
    Completed = 1,
    Failed = 2,
}

public enum EftpsPaymentType
{
    Form941Deposit = 0,
    Form941BalanceDue = 1,
    Form940Annual = 2,
    FederalPayrollTaxLiability = 3,
    FederalIncome = 4,
    Fica = 5,
}

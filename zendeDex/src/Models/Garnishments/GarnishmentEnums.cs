/*
 * Garnishment types, how an order amount is computed, how often it applies, and the state of a
 * remittance.
 */
namespace zendeDex.Models.Garnishments;

public enum GarnishmentFrequency
{
    PerPaycheck = 0,
    Monthly = 1,
}

public enum GarnishmentOrderAmountType
{
    FixedAmount = 0,
    PercentageOfDisposable = 1,
    Tiered = 2,
}

public enum GarnishmentRemittanceStatus
{
    Pending = 0,
    Sent = 1,
    Confirmed = 2,
}

public enum GarnishmentType
{
    ChildSupport = 0,
    TaxLevy = 1,
    Creditor = 2,
    StudentLoan = 3,
    Other = 4,
}

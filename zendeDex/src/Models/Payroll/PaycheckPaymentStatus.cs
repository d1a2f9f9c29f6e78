namespace zendeDex.Models.Payroll;

/// <summary>Where a paycheck stands between printing and payment; a void moves it to Voided.</summary>
public enum PaycheckPaymentStatus
{
    NotPrinted,
    Printed,
    PartiallyPaid,
    Paid,
    Voided
}

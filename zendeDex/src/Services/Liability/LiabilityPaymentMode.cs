/*
 * The four modes a liability payment can be recorded under.
 */
namespace zendeDex.Services.Liability;

public enum LiabilityPaymentMode
{
    Full,
    Partial,
    Overpayment,
    Underpayment
}

/*
 * Separates state withholding tax payments from state unemployment (SUTA) payments.
 */
namespace zendeDex.Models.StateTax;

public enum StateTaxPaymentType
{
    Withholding,
    Suta
}

/*
 * Derives federal and FICA taxable wages for a paycheck from gross pay minus pre-tax benefit
 * deductions, using the itemised benefit fields when any are set. FICA wages add the traditional
 * 401k back, and both results are floored at zero.
 */
using zendeDex.Models;

namespace zendeDex.Services.Benefits;

public static class PaycheckTaxableWageHelper
{
    public static decimal FederalTaxableWages(Paycheck p)
        => Math.Max(0m, TaxableWagesCore(p) + p.BenefitImputedIncome);

    /// <summary>
    /// Example: gross 2000 with 401k 100, Section 125 50 and BenefitPreTaxDeductions 200 gives a
    /// core of 1800, federal wages 1800 and FICA wages 1900.
    /// </summary>
    public static decimal FicaTaxableWages(Paycheck p)
        => Math.Max(0m, TaxableWagesCore(p) + p.BenefitEmployeeTraditional401k + p.BenefitImputedIncome);

    private static decimal TaxableWagesCore(Paycheck p)
    {
        if (!HasBenefitBreakdown(p))
            return Math.Max(0m, p.GrossPay - p.BenefitPreTaxDeductions);

        var preTaxTotal = p.BenefitEmployeeTraditional401k + p.BenefitEmployeeSection125 + p.BenefitEmployeeHsa;

        // Pre-tax deductions beyond the itemised fields are still subtracted, so the amount taken
        // off is the larger of the itemised sum and BenefitPreTaxDeductions; Roth amounts are
        // never subtracted.
        var unitemisedPreTax = Math.Max(0m, p.BenefitPreTaxDeductions - (p.BenefitEmployeeTraditional401k + p.BenefitEmployeeSection125 + p.BenefitEmployeeHsa));
        preTaxTotal += unitemisedPreTax;

        return Math.Max(0m, p.GrossPay - preTaxTotal);
    }

    private static bool HasBenefitBreakdown(Paycheck p)
        => p.BenefitEmployeeTraditional401k != 0m
           || p.BenefitEmployeeRoth401k != 0m
           || p.BenefitEmployeeSection125 != 0m
           || p.BenefitEmployeeHsa != 0m
           || p.BenefitImputedIncome != 0m;
}

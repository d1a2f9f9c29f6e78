/*
 * Sorts a benefit result's employee amounts into traditional 401k, Roth 401k, Section 125 and HSA
 * buckets and builds the paycheck breakdown and tax characterization from them. The pre-tax total
 * is the larger of the itemised pre-tax sum and the declared figure, so a declared total can raise
 * it but never lower it.
 */
using zendeDex.Models.Benefits;

namespace zendeDex.Services.Benefits;

public static class BenefitTaxClassification
{
    public static (BenefitTaxTreatmentCharacterization Characterization, PaycheckBenefitBreakdown Breakdown) Compute(
        BenefitCalculationResult result,
        decimal declaredTotalPreTaxEmployee)
    {
        decimal traditional401k = 0, section125 = 0, hsa = 0, roth401k = 0;
        foreach (var l in result.Lines)
        {
            // Roth lines count whether or not IsPreTax is set and are kept out of the pre-tax
            // total.
            if (l.Type == BenefitPlanType.Roth401k)
            {
                roth401k += l.EmployeeAmount;
                continue;
            }

            if (!l.IsPreTax)
                continue;

            // A pre-tax line whose type is not listed here adds to no bucket, but it can still be
            // covered by the declared total.
            switch (l.Type)
            {
                case BenefitPlanType.Retirement401k:
                    traditional401k += l.EmployeeAmount;
                    break;
                case BenefitPlanType.Hsa:
                    hsa += l.EmployeeAmount;
                    break;
                case BenefitPlanType.Health:
                case BenefitPlanType.Dental:
                case BenefitPlanType.Vision:
                case BenefitPlanType.Fsa:
                case BenefitPlanType.Other:
                    section125 += l.EmployeeAmount;
                    break;
            }
        }

        var fromLines = traditional401k + hsa + section125;
        // Example: 401k 200 and HSA 50 with declared 300 give an extra 50 and a total of 300;
        // declared 200 gives no extra and a total of 250.
        var extraPreTax = Math.Max(0m, declaredTotalPreTaxEmployee - fromLines);
        var totalPreTaxEmployee = traditional401k + hsa + section125 + extraPreTax;

        var bd = new PaycheckBenefitBreakdown(
            traditional401k,
            roth401k,
            section125,
            hsa,
            0m);

        var ch = new BenefitTaxTreatmentCharacterization(
            totalPreTaxEmployee,
            totalPreTaxEmployee,
            0m);

        return (ch, bd);
    }
}

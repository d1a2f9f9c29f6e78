using zendeDex.Models;
using zendeDex.Models.Tax;

namespace zendeDex.Services.Payroll;

/// <summary>
/// Federal income tax withholding by the IRS Publication 15-T annual percentage method
/// (Worksheet 1A for a 2020-or-later Form W-4, Worksheet 1B for a 2019-or-earlier one).
/// </summary>
public static class FederalWithholdingEngine
{
    /// <summary>Pub 15-T Worksheet 1A line 1g is two allowances (single) or three (married jointly).</summary>
    private const int StandardAdjustmentAllowancesSingle = 2;
    private const int StandardAdjustmentAllowancesMarried = 3;

    public static decimal CalculatePerPayPeriodWithholding(
        decimal taxableWagesThisPeriod,
        FederalTaxConfig fed,
        EmployeeTaxSetup? taxSetup,
        int payPeriodsPerYear,
        decimal priorYtdTaxableWages,
        int priorNonVoidPaycheckCount)
    {
        if (taxSetup?.Exempt == true)
            return 0m;

        var periods = Math.Max(1, payPeriodsPerYear);
        var annualWages = StateWithholdingEngine.ProjectAnnualizedTaxableWages(
            Math.Max(0m, taxableWagesThisPeriod),
            periods,
            priorYtdTaxableWages,
            priorNonVoidPaycheckCount);
        var isLegacyW4 = IsLegacyW4(taxSetup);
        var annualTaxable = ToAnnualizedFederalTaxableIncome(annualWages, fed, taxSetup, isLegacyW4);
        var annualTax = ComputeAnnualFederalIncomeTaxFromAnnualizedTaxable(annualTaxable, fed, taxSetup, isLegacyW4);
        var extra = Math.Max(0m, taxSetup?.ExtraWithholding ?? 0m);

        return Round2(annualTax / periods + extra);
    }

    public static bool IsLegacyW4(EmployeeTaxSetup? taxSetup) =>
        string.Equals(taxSetup?.FederalW4Version?.Trim(), "2019OrEarlier", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Adjusted annual wage amount less the standard deduction of the withholding schedule, floored
    /// at 0. A 2020-or-later W-4 adds Step 4(a) and subtracts Step 4(b); the Step 2 checkbox halves
    /// the deduction. A 2019-or-earlier W-4 subtracts its allowances instead of the Worksheet 1A
    /// line 1g amount.
    /// </summary>
    public static decimal ToAnnualizedFederalTaxableIncome(
        decimal annualWages,
        FederalTaxConfig fed,
        EmployeeTaxSetup? taxSetup,
        bool isLegacyW4)
    {
        var status = ResolveSchedule(taxSetup, isLegacyW4);
        var standardDeduction = StandardDeductionFor(fed, status);
        decimal taxable;
        if (isLegacyW4)
        {
            var allowanceValue = Math.Max(0m, fed.WithholdingAllowanceAnnualValue);
            var lineOneG = allowanceValue * (status == Schedule.Married
                ? StandardAdjustmentAllowancesMarried
                : StandardAdjustmentAllowancesSingle);
            var allowances = Math.Max(0m, taxSetup?.FederalWithholdingAllowances ?? 0m);
            taxable = annualWages - allowances * allowanceValue - Math.Max(0m, standardDeduction - lineOneG);
        }
        else
        {
            var deduction = taxSetup?.MultipleJobsCheckbox == true ? standardDeduction / 2m : standardDeduction;
            taxable = annualWages
                      + Math.Max(0m, taxSetup?.OtherIncome ?? 0m)
                      - Math.Max(0m, taxSetup?.Deductions ?? 0m)
                      - deduction;
        }

        return Math.Max(0m, taxable);
    }

    /// <summary>
    /// Annual tax from the schedule, less the Step 3 dependents amount on a 2020-or-later W-4,
    /// floored at 0. The Step 2 checkbox schedule has brackets half as wide.
    /// </summary>
    public static decimal ComputeAnnualFederalIncomeTaxFromAnnualizedTaxable(
        decimal annualizedTaxable,
        FederalTaxConfig fed,
        EmployeeTaxSetup? taxSetup,
        bool isLegacyW4)
    {
        var status = ResolveSchedule(taxSetup, isLegacyW4);
        IReadOnlyList<FederalBracket> brackets = BracketsFor(fed, status);
        if (!isLegacyW4 && taxSetup?.MultipleJobsCheckbox == true)
        {
            brackets = brackets
                .Select(b => new FederalBracket
                {
                    Min = b.Min / 2m,
                    Max = b.Max == decimal.MaxValue ? decimal.MaxValue : b.Max / 2m,
                    Rate = b.Rate
                })
                .ToList();
        }

        var tax = StateWithholdingEngine.CalculateProgressiveTax(Math.Max(0m, annualizedTaxable), brackets);
        if (!isLegacyW4)
            tax -= Math.Max(0m, taxSetup?.DependentsAmount ?? 0m);

        return Math.Max(0m, tax);
    }

    private enum Schedule
    {
        Single,
        Married,
        HeadOfHousehold
    }

    /// <summary>
    /// Married filing jointly and qualifying surviving spouse use the married schedule; married
    /// filing separately uses the single one. A 2019-or-earlier W-4 knows only single and married,
    /// and "married, but withhold at the higher single rate" uses single.
    /// </summary>
    private static Schedule ResolveSchedule(EmployeeTaxSetup? taxSetup, bool isLegacyW4)
    {
        var status = taxSetup?.FilingStatus?.Trim() ?? string.Empty;
        var married = status.Contains("married", StringComparison.OrdinalIgnoreCase)
                      && !status.Contains("separate", StringComparison.OrdinalIgnoreCase)
                      || status.Contains("qualifying", StringComparison.OrdinalIgnoreCase)
                      && status.Contains("surviv", StringComparison.OrdinalIgnoreCase);
        if (isLegacyW4)
            return married && taxSetup?.FederalLegacyWithholdAsSingle != true ? Schedule.Married : Schedule.Single;
        if (married)
            return Schedule.Married;
        return status.Contains("head", StringComparison.OrdinalIgnoreCase) ? Schedule.HeadOfHousehold : Schedule.Single;
    }

    private static decimal StandardDeductionFor(FederalTaxConfig fed, Schedule status) => status switch
    {
        Schedule.Married when fed.StandardDeductionMarried > 0 => fed.StandardDeductionMarried,
        Schedule.HeadOfHousehold when fed.StandardDeductionHeadOfHousehold > 0 => fed.StandardDeductionHeadOfHousehold,
        _ => fed.StandardDeduction
    };

    private static List<FederalBracket> BracketsFor(FederalTaxConfig fed, Schedule status) => status switch
    {
        Schedule.Married when fed.BracketsMarried.Count > 0 => fed.BracketsMarried,
        Schedule.HeadOfHousehold when fed.BracketsHeadOfHousehold.Count > 0 => fed.BracketsHeadOfHousehold,
        _ => fed.Brackets
    };

    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}

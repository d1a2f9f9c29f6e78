/*
 * Estimates state income tax withheld from one paycheck. It annualizes the period's taxable wages,
 * subtracts a standard deduction and an allowance amount, applies brackets or a flat rate, divides
 * by pay periods, and adds voluntary extra withholding. The flat-rate overload builds a full
 * config and passes it to the main overload. States with no wage income tax withhold only the
 * extra amount.
 */
using zendeDex.Models.Tax;
using zendeDex.Services.Compliance;

namespace zendeDex.Services.Payroll;

/// <summary>Approximate resident withholding — per-state annual progressive-or-flat wage tax.</summary>
public static class StateWithholdingEngine
{
    public static IReadOnlyList<string> SupportedStateCodes { get; } = StateComplianceCatalog.PayrollWithholdingStateCodes;

    /// <summary>
    /// The code is trimmed and upper-cased, then compared ignoring case.
    /// </summary>
    public static bool IsSupported(string? stateCode) =>
        !string.IsNullOrWhiteSpace(stateCode) && SupportedStateCodes.Contains(stateCode.Trim().ToUpperInvariant(), StringComparer.OrdinalIgnoreCase);

    public static decimal CalculatePerPayPeriodWithholding(
        StateIncomeTaxConfig config,
        decimal taxableWagesThisPeriod,
        string? filingStatus,
        int payPeriodsPerYear,
        decimal priorYtdTaxableWages,
        int priorNonVoidPaycheckCount,
        decimal extraWithholdingPerPayPeriod = 0m,
        decimal stateWithholdingAllowances = 0m)
    {
        // With no wage tax, only the voluntary extra is withheld, and a negative extra becomes 0.
        if (config.HasNoIncomeTaxOnWages)
            return Round2(Math.Max(0m, extraWithholdingPerPayPeriod));

        // Flooring periods at 1 prevents a divide by zero later, and negative wages count as 0.
        var periods = Math.Max(1, payPeriodsPerYear);
        var periodTaxable = Math.Max(0m, taxableWagesThisPeriod);

        var annualized = ProjectAnnualizedTaxableWages(periodTaxable, periods, priorYtdTaxableWages, priorNonVoidPaycheckCount);

        var stdDed = ResolveStandardDeduction(config, filingStatus);
        // The per-allowance annual amount times the allowance count; a negative value on either
        // side counts as 0. For example, 2 allowances × 1,000 take 2,000 off annual taxable wages.
        var allowanceReduction =
            Math.Max(0m, stateWithholdingAllowances) * Math.Max(0m, config.AllowanceAnnualCredit);
        var annualTaxable = Math.Max(0m, annualized - stdDed - allowanceReduction);

        decimal annualTax;
        if (config.UsesBracketMethod)
        {
            annualTax = CalculateProgressiveTax(annualTaxable, config.Brackets);
        }
        else
        {
            var rate = config.FlatRate;
            annualTax = annualTaxable * rate;
        }

        // Example: 40,000 annual taxable at a 0.05 flat rate is 2,000; divided by 26 periods that
        // is 76.923…, plus an extra of 10 it becomes 86.92 after rounding.
        var perPeriodPortion = annualTax / periods;
        var extra = Math.Max(0m, extraWithholdingPerPayPeriod);

        return Round2(Math.Max(0m, perPeriodPortion + extra));
    }

    public static decimal CalculatePerPayPeriodWithholding(
        FlatRateStateTaxConfig config,
        decimal taxableWagesThisPeriod,
        string? filingStatus,
        int payPeriodsPerYear,
        decimal priorYtdTaxableWages,
        int priorNonVoidPaycheckCount,
        decimal extraWithholdingPerPayPeriod = 0m,
        decimal stateWithholdingAllowances = 0m)
    {
        // A config that is already the full type passes straight through, which keeps its brackets
        // and allowance credit. Otherwise only the year, rate and deductions are copied into a new
        // config marked "flat".
        if (config is StateIncomeTaxConfig cfg)
        {
            return CalculatePerPayPeriodWithholding(
                cfg,
                taxableWagesThisPeriod,
                filingStatus,
                payPeriodsPerYear,
                priorYtdTaxableWages,
                priorNonVoidPaycheckCount,
                extraWithholdingPerPayPeriod,
                stateWithholdingAllowances);
        }

        return CalculatePerPayPeriodWithholding(
            new StateIncomeTaxConfig
            {
                Year = config.Year,
                FlatRate = config.FlatRate,
                StandardDeductionSingle = config.StandardDeductionSingle,
                StandardDeductionMarried = config.StandardDeductionMarried,
                CalculationMethod = "flat",
            },
            taxableWagesThisPeriod,
            filingStatus,
            payPeriodsPerYear,
            priorYtdTaxableWages,
            priorNonVoidPaycheckCount,
            extraWithholdingPerPayPeriod,
            stateWithholdingAllowances);
    }

    public static decimal ResolveStandardDeduction(FlatRateStateTaxConfig config, string? filingStatus)
    {
        // A missing status gets the single deduction.
        if (string.IsNullOrWhiteSpace(filingStatus))
            return config.StandardDeductionSingle;

        var normalized = filingStatus.Trim();

        // Any status containing "married", including forms such as "married filing separately",
        // gets the married deduction.
        if (normalized.Contains("married", StringComparison.OrdinalIgnoreCase))
            return config.StandardDeductionMarried;

        if (IsQualifyingSurvivingSpouseFilingStatus(normalized))
            return config.StandardDeductionMarried;

        return config.StandardDeductionSingle;
    }

    public static decimal ProjectAnnualizedTaxableWages(
        decimal taxableWagesThisPeriod,
        int payPeriodsPerYear,
        decimal priorYtdTaxableWages,
        int priorNonVoidPaycheckCount)
    {
        var periods = Math.Max(1, payPeriodsPerYear);

        // On the first paycheck, this period's wages are projected over the year: 2,000 × 26 =
        // 52,000.
        if (priorNonVoidPaycheckCount <= 0)
            return taxableWagesThisPeriod * periods;

        // On later paychecks, the average over all paychecks to date is projected. For example,
        // prior YTD 6,000 over 3 checks plus 2,000 now gives 8,000 / 4 = 2,000, then × 26 =
        // 52,000.
        var cumulative = priorYtdTaxableWages + taxableWagesThisPeriod;
        var periodsToDate = priorNonVoidPaycheckCount + 1;
        return (cumulative / periodsToDate) * periods;
    }

    public static decimal CalculateProgressiveTax(decimal taxable, IReadOnlyList<FederalBracket> brackets)
    {
        if (taxable <= 0m || brackets.Count == 0)
            return 0m;

        // Brackets are ordered by Min, but each slice runs from the income already taxed up to the
        // bracket's Max. Example: 0–10,000 at 2% and 10,000–1,000,000 at 5% on 15,000 give 200 +
        // 250 = 450.
        var sorted = brackets.OrderBy(x => x.Min).ToList();
        decimal tax = 0m;
        decimal incomeProcessed = 0m;

        foreach (var bracket in sorted)
        {
            // The loop stops once all taxable income has been assigned to brackets.
            if (taxable <= incomeProcessed)
                break;

            var upper = Math.Min(taxable, bracket.Max);
            // A bracket whose Max lies at or below the income already processed adds nothing.
            if (upper <= incomeProcessed)
                continue;

            var slice = upper - incomeProcessed;
            tax += slice * bracket.Rate;
            incomeProcessed = upper;
        }

        return tax;
    }

    private static bool IsQualifyingSurvivingSpouseFilingStatus(string normalized) =>
        normalized.Contains("qualifying", StringComparison.OrdinalIgnoreCase)
        && normalized.Contains("surviv", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Halves round away from zero, so 86.925 becomes 86.93.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}

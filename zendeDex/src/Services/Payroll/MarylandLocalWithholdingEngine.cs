using zendeDex.Models.Tax;

namespace zendeDex.Services.Payroll;

/// <summary>
/// Resident local (county, city, municipality) wage tax: the state's annual taxable wages times the
/// jurisdiction's rate, spread per pay period. Used for every state in StateLocalWithholdingSupport.
/// </summary>
public static class MarylandLocalWithholdingEngine
{
    /// <summary>
    /// Returns 0 when the code is blank or not among the config's local jurisdictions.
    /// </summary>
    public static decimal CalculatePerPayPeriodLocal(
        StateIncomeTaxConfig stateConfig,
        string? localJurisdictionCode,
        decimal taxableWagesThisPeriod,
        string? filingStatus,
        int payPeriodsPerYear,
        decimal priorYtdTaxableWages,
        int priorNonVoidPaycheckCount,
        decimal stateWithholdingAllowances = 0m)
    {
        if (string.IsNullOrWhiteSpace(localJurisdictionCode))
            return 0m;

        var code = localJurisdictionCode.Trim();
        var jurisdiction = stateConfig.LocalJurisdictions
            .FirstOrDefault(x => string.Equals(x.Code?.Trim(), code, StringComparison.OrdinalIgnoreCase));
        if (jurisdiction is null || jurisdiction.Rate <= 0m)
            return 0m;

        var periods = Math.Max(1, payPeriodsPerYear);
        var annualized = StateWithholdingEngine.ProjectAnnualizedTaxableWages(
            Math.Max(0m, taxableWagesThisPeriod),
            periods,
            priorYtdTaxableWages,
            priorNonVoidPaycheckCount);
        var annualTaxable = Math.Max(
            0m,
            annualized
            - StateWithholdingEngine.ResolveStandardDeduction(stateConfig, filingStatus)
            - Math.Max(0m, stateWithholdingAllowances) * Math.Max(0m, stateConfig.AllowanceAnnualCredit));

        return Math.Round(annualTaxable * jurisdiction.Rate / periods, 2, MidpointRounding.AwayFromZero);
    }
}

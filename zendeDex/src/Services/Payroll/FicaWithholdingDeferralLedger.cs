namespace zendeDex.Services.Payroll;

/// <summary>
/// Social Security and Medicare withheld below what a check owes (its computed tax plus the
/// catch-up applied) are deferred per employee; withholding above that recovers the deferral.
/// </summary>
public static class FicaWithholdingDeferralLedger
{
    /// <summary>
    /// Returns the shortfall to accrue and the surplus that recovers the prior deferral. The surplus
    /// is capped at what remains of the prior deferral after the catch-up. Owing 62.00 with 50.00
    /// withheld accrues 12.00.
    /// </summary>
    public static (decimal Shortfall, decimal SurplusRecovery) ComputePosting(decimal priorDeferred, decimal computedTax, decimal catchUpApplied, decimal withheld)
    {
        var owed = FederalIncomeTaxCarryforwardLedger.Round2(computedTax + catchUpApplied);
        var difference = FederalIncomeTaxCarryforwardLedger.Round2(withheld - owed);
        if (difference < 0m)
            return (-difference, 0m);

        var remaining = Math.Max(0m, FederalIncomeTaxCarryforwardLedger.Round2(priorDeferred - catchUpApplied));
        return (0m, Math.Min(difference, remaining));
    }
}

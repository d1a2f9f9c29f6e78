namespace zendeDex.Services.Payroll;

/// <summary>
/// Federal income tax withheld below the computed amount is carried forward per employee and
/// recovered over later pays (the "FederalCf" balance the batch service keeps).
/// </summary>
public static class FederalIncomeTaxCarryforwardLedger
{
    public static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// The part of an outstanding carryforward to withhold on this pay: the balance spread evenly
    /// over the company's number of pays, never more than the balance. 90.00 over 4 pays gives 22.50.
    /// </summary>
    public static decimal ComputeRecoverySlice(decimal outstanding, int spreadPays)
    {
        if (outstanding <= 0m)
            return 0m;

        return Math.Min(outstanding, Round2(outstanding / Math.Max(1, spreadPays)));
    }

    /// <summary>
    /// What one check adds to and takes from the carryforward: withholding below the computed tax
    /// accrues the shortfall; withholding above it recovers the excess, up to the prior balance.
    /// </summary>
    public static (decimal Accrued, decimal Recovered) ComputeLedgerMovement(decimal computed, decimal withheld, decimal priorCarryforward)
    {
        var difference = Round2(withheld - computed);
        if (difference < 0m)
            return (-difference, 0m);

        return (0m, Math.Min(difference, Math.Max(0m, Round2(priorCarryforward))));
    }
}

namespace zendeDex.Models.Deposits;

/// <summary>The deposit cadence one jurisdiction requires for a year.</summary>
public sealed class DepositSchedule
{
    public string JurisdictionCode { get; set; } = string.Empty;
    public string LiabilityType { get; set; } = string.Empty;
    public DepositFrequencyType Frequency { get; set; }
    public DateTime EffectiveFrom { get; set; }
    public string Notes { get; set; } = string.Empty;
}

namespace zendeDex.Models.Banking;

/// <summary>
/// Per-company thresholds for matching bank lines to ledger transactions.
/// </summary>
public class BankMatchingThresholdProfile
{
    public Guid Id { get; set; }
    public decimal AutoClearThresholdPercent { get; set; }
    public Guid CompanyId { get; set; }
    public decimal HighConfidencePercent { get; set; }
    public decimal MediumConfidencePercent { get; set; }
    public string ProfileKey { get; set; } = string.Empty;
    /// <summary>
    /// An int, so the distance is counted in whole days.
    /// </summary>
    public int SuspiciousDateDistanceDays { get; set; }
    public decimal SuspiciousDescriptionSimilarityPercent { get; set; }
    public DateTime UpdatedAtUtc { get; set; }
}

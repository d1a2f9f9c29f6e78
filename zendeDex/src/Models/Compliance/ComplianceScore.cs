namespace zendeDex.Models.Compliance;

/// <summary>A company's compliance score (0..100) with the factors that moved it.</summary>
public sealed class ComplianceScore
{
    public int Score { get; set; }
    public ComplianceRiskLevel RiskLevel { get; set; }
    public ComplianceTrend Trend { get; set; }
    /// <summary>
    /// Starts as an empty list, never null, so callers can add factors without a check.
    /// </summary>
    public List<ComplianceFactor> Factors { get; set; } = new();
    public DateTime LastCalculated { get; set; }
}

public sealed class ComplianceFactor
{
    public string Description { get; set; } = string.Empty;
    public ComplianceFactorSeverity Severity { get; set; }
    public decimal WeightImpact { get; set; }
}

/// <summary>One company's row on the cross-company compliance overview.</summary>
public sealed class MultiCompanyComplianceSummary
{
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public int ComplianceScore { get; set; }
    public ComplianceRiskLevel RiskLevel { get; set; }
    public ComplianceTrend Trend { get; set; }
    public int UpcomingDeadlinesCount { get; set; }
    public int OverdueItemsCount { get; set; }
    public int ActiveAlertsCount { get; set; }
    public DateTime? NextDueDate { get; set; }
    public DateTime LastUpdated { get; set; }
    /// <summary>
    /// Derived from the count on each read, so it never drifts from it.
    /// </summary>
    public bool HasOverdueItems => OverdueItemsCount > 0;
    public bool HasActiveAlerts => ActiveAlertsCount > 0;
    public string TrendArrow => ComplianceUiSymbols.TrendArrow(Trend);
}

/// <summary>A filter choice: Id is the English logic key, Label the translated text.</summary>
public sealed record ComplianceFilterListItem(string Id, string Label);

public static class ComplianceUiSymbols
{
    /// <summary>
    /// Any trend other than Improving or Declining shows the flat arrow, including values with no
    /// named member.
    /// </summary>
    public static string TrendArrow(ComplianceTrend trend) => trend switch
    {
        ComplianceTrend.Improving => "↑",
        ComplianceTrend.Declining => "↓",
        _ => "→"
    };
}

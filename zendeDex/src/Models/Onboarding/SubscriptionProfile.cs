namespace zendeDex.Models.Onboarding;

/// <summary>
/// Cached subscription of the signed-in account. Status holds the server's status text
/// (active, trialing, grace, pastdue, expired ...); an unset TrialEndsAtUtc is default.
/// </summary>
public class SubscriptionProfile
{
    public string SubscriptionId { get; set; } = string.Empty;
    /// <summary>
    /// Starter and Monthly are the defaults before any sync.
    /// </summary>
    public SubscriptionTier Tier { get; set; } = SubscriptionTier.Starter;
    public BillingCycle BillingCycle { get; set; } = BillingCycle.Monthly;
    public string Status { get; set; } = string.Empty;
    public SubscriptionFeatureFlags Features { get; set; } = new();

    /// <summary>
    /// ActivatedAtUtc is non-nullable too, so unset it holds DateTime.MinValue.
    /// </summary>
    public DateTime ActivatedAtUtc { get; set; }
    public DateTime TrialEndsAtUtc { get; set; }
    /// <summary>
    /// A stored flag, not computed from TrialEndsAtUtc, so this class does not keep the two in
    /// step.
    /// </summary>
    public bool IsTrialActive { get; set; }
    public DateTime? CurrentPeriodEndUtc { get; set; }
    public DateTime? GraceEndsAtUtc { get; set; }
    public bool CancelAtPeriodEnd { get; set; }
    public DateTime? CancellationEffectiveUtc { get; set; }
    public bool IsPaused { get; set; }
    public DateTime? PauseResumesAtUtc { get; set; }

    public bool IsVerified { get; set; }
    public bool IsPackageAcknowledged { get; set; }
    public DateTime? LastAcknowledgedUtc { get; set; }
    public DateTime? LastSyncUtc { get; set; }
    public string BillingPortalUrl { get; set; } = string.Empty;

    public decimal BaseMonthlyPrice { get; set; }
    public decimal EffectiveMonthlyPrice { get; set; }
    public decimal AdditionalEmployeePackPrice { get; set; }
    public int CompanyLimit { get; set; }
    public int IncludedEmployees { get; set; }
    public bool UnlimitedCompanies { get; set; }
    public bool UnlimitedEmployees { get; set; }
}

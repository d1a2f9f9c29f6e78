namespace zendeDex.Models.Onboarding;

/// <summary>
/// Cached subscription of the account: plan, limits, trial and billing dates. A fresh profile has no
/// status and no trial date, so nothing is granted until a plan is chosen or the server answers.
/// </summary>
public class SubscriptionProfile
{
    public string SubscriptionId { get; set; } = string.Empty;
    public SubscriptionTier Tier { get; set; } = SubscriptionTier.Starter;
    public BillingCycle BillingCycle { get; set; } = BillingCycle.Monthly;
    public string Status { get; set; } = string.Empty;
    public DateTime ActivatedAtUtc { get; set; }
    public DateTime TrialEndsAtUtc { get; set; }
    public bool IsTrialActive { get; set; }
    public bool IsVerified { get; set; }
    public bool IsPackageAcknowledged { get; set; }
    public DateTime? LastAcknowledgedUtc { get; set; }
    public DateTime? LastSyncUtc { get; set; }
    public DateTime? CurrentPeriodEndUtc { get; set; }
    public DateTime? GraceEndsAtUtc { get; set; }
    public bool CancelAtPeriodEnd { get; set; }
    public DateTime? CancellationEffectiveUtc { get; set; }
    public bool IsPaused { get; set; }
    public DateTime? PauseResumesAtUtc { get; set; }
    public string BillingPortalUrl { get; set; } = string.Empty;
    public decimal BaseMonthlyPrice { get; set; }
    public decimal EffectiveMonthlyPrice { get; set; }
    public decimal AdditionalEmployeePackPrice { get; set; }
    public int CompanyLimit { get; set; }
    public int IncludedEmployees { get; set; }
    public bool UnlimitedCompanies { get; set; }
    public bool UnlimitedEmployees { get; set; }
    public SubscriptionFeatureFlags Features { get; set; } = new();
}

public class SubscriptionFeatureFlags
{
    public bool Payroll { get; set; }
    public bool Accounting { get; set; }
    public bool AI { get; set; }
    public bool GL { get; set; }
    public bool FraudDetection { get; set; }
    public bool Forecasting { get; set; }
    public bool JournalEntries { get; set; }
    public bool TrialBalance { get; set; }
    public bool BalanceSheet { get; set; }
    public bool BankReconciliation { get; set; }
    public bool AuditTrail { get; set; }
}

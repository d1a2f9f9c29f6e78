namespace zendeDex.Models.Onboarding;

/// <summary>Features a subscription tier unlocks; all off until the tier sets them.</summary>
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

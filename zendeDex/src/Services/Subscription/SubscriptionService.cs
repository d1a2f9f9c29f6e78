/*
 * Defines three fixed subscription plans and turns a chosen plan into a SubscriptionProfile.
 * ActivateSubscriptionAsync copies the plan's limits and flags, starts a 30-day trial and computes
 * the effective price. It then loads the onboarding state through OnboardingStateService, replaces
 * its Subscription and saves it. VerifySubscriptionAsync reloads that stored profile, recomputes
 * the trial flag and saves again. UpgradeOrDowngrade builds a new profile from another plan but
 * does not persist it. The pricing and limit checks read only the profile passed in.
 */
using zendeDex.Models.Onboarding;
using zendeDex.Services.Onboarding;

namespace zendeDex.Services.Subscription;

public sealed class SubscriptionService : ISubscriptionService
{
    /// <summary>
    /// Added to the activation time to set TrialEndsAtUtc.
    /// </summary>
    private const int TrialDays = 30;
    /// <summary>
    /// Used on activation, and on a plan change whenever the current profile's portal URL is blank.
    /// </summary>
    private const string BillingPortalUrl = "https://billing.example";

    /// <summary>
    /// One definition per tier; a tier missing from this list makes Plans.First throw
    /// InvalidOperationException.
    /// </summary>
    private static readonly IReadOnlyList<SubscriptionPlanDefinition> Plans =
    [
        new SubscriptionPlanDefinition
        {
            // Starter and Growth differ only in price, company limit and the Accounting flag; Pro
            // sets the unlimited flags and int.MaxValue limits.
            Tier = SubscriptionTier.Starter,
            Name = "Starter",
            MonthlyPrice = 21.95m,
            CompanyLimit = 3,
            IncludedEmployees = 25,
            AdditionalEmployeePackPrice = 10m,
            Features = new SubscriptionFeatureFlags
            {
                Payroll = true,
                Accounting = false,
                AI = false,
                GL = false,
                FraudDetection = false,
                Forecasting = false,
                JournalEntries = false,
                TrialBalance = false,
                BalanceSheet = false,
                BankReconciliation = false,
                AuditTrail = false
            }
        },
        new SubscriptionPlanDefinition
        {
            Tier = SubscriptionTier.Growth,
            Name = "Growth",
            MonthlyPrice = 41.95m,
            CompanyLimit = 10,
            IncludedEmployees = 25,
            AdditionalEmployeePackPrice = 10m,
            Features = new SubscriptionFeatureFlags
            {
                Payroll = true,
                Accounting = true,
                AI = false,
                GL = false,
                FraudDetection = false,
                Forecasting = false,
                JournalEntries = false,
                TrialBalance = false,
                BalanceSheet = false,
                BankReconciliation = false,
                AuditTrail = false
            }
        },
        new SubscriptionPlanDefinition
        {
            Tier = SubscriptionTier.Pro,
            Name = "Pro",
            MonthlyPrice = 71.95m,
            UnlimitedCompanies = true,
            UnlimitedEmployees = true,
            CompanyLimit = int.MaxValue,
            IncludedEmployees = int.MaxValue,
            AdditionalEmployeePackPrice = 0m,
            Features = new SubscriptionFeatureFlags
            {
                Payroll = true,
                Accounting = true,
                AI = true,
                GL = true,
                FraudDetection = true,
                Forecasting = true,
                JournalEntries = true,
                TrialBalance = true,
                BalanceSheet = true,
                BankReconciliation = true,
                AuditTrail = true
            }
        }
    ];

    /// <summary>
    /// Holds the persisted state; each activation and verification loads it, changes Subscription
    /// and saves it back.
    /// </summary>
    private readonly OnboardingStateService _onboardingStateService;

    public SubscriptionService(OnboardingStateService onboardingStateService)
    {
        _onboardingStateService = onboardingStateService;
    }

    public IReadOnlyList<SubscriptionPlanDefinition> GetPlans()
    {
        return Plans;
    }

    public async Task<SubscriptionProfile> ActivateSubscriptionAsync(
        SubscriptionTier tier,
        BillingCycle billingCycle,
        CancellationToken cancellationToken = default)
    {
        var plan = Plans.First(x => x.Tier == tier);
        var now = DateTime.UtcNow;
        // Starts verified and in trial, with the package not yet acknowledged.
        var profile = new SubscriptionProfile
        {
            Tier = tier,
            BillingCycle = billingCycle,
            ActivatedAtUtc = now,
            TrialEndsAtUtc = now.AddDays(TrialDays),
            IsTrialActive = true,
            IsVerified = true,
            IsPackageAcknowledged = false,
            LastAcknowledgedUtc = null,
            LastSyncUtc = now,
            BillingPortalUrl = BillingPortalUrl,
            BaseMonthlyPrice = plan.MonthlyPrice,
            CompanyLimit = plan.CompanyLimit,
            IncludedEmployees = plan.IncludedEmployees,
            AdditionalEmployeePackPrice = plan.AdditionalEmployeePackPrice,
            UnlimitedCompanies = plan.UnlimitedCompanies,
            UnlimitedEmployees = plan.UnlimitedEmployees,
            Features = CloneFeatures(plan.Features),
            SubscriptionId = $"sub-{Guid.NewGuid():N}"[..18]
        };

        // Priced with zero employees at activation time, so the three-month discount always
        // applies. For Growth monthly: 41.95 × 0.6 = 25.17.
        profile.EffectiveMonthlyPrice = CalculateCurrentMonthlyPrice(profile, 0, now);

        // Load, modify and save replaces any previously stored subscription.
        var state = await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(true);
        state.Subscription = profile;
        await _onboardingStateService.SaveAsync(state, cancellationToken).ConfigureAwait(true);
        return profile;
    }

    public async Task<bool> VerifySubscriptionAsync(CancellationToken cancellationToken = default)
    {
        var state = await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(true);
        // Fails only when both the id is blank and the activation time is unset; either one
        // present is enough.
        if (string.IsNullOrWhiteSpace(state.Subscription.SubscriptionId) && state.Subscription.ActivatedAtUtc == default)
        {
            return false;
        }

        state.Subscription.IsVerified = true;
        // The comparison is inclusive, so the trial still counts as active at the exact end
        // instant.
        state.Subscription.IsTrialActive = DateTime.UtcNow <= state.Subscription.TrialEndsAtUtc;
        state.Subscription.LastSyncUtc = DateTime.UtcNow;
        await _onboardingStateService.SaveAsync(state, cancellationToken).ConfigureAwait(true);
        return true;
    }

    /// <summary>
    /// Order matters: one pack price is added however many employees are over the limit, then a 40%
    /// discount applies during the first three months, then annual billing multiplies by 10/12.
    /// Example: Starter, 30 employees, month one, annual gives 21.95 + 10 = 31.95, then × 0.6 =
    /// 19.17, then 191.7 / 12 = 15.975, rounded away from zero to 15.98.
    /// </summary>
    public decimal CalculateCurrentMonthlyPrice(SubscriptionProfile profile, int employeeCount, DateTime asOfUtc)
    {
        var monthly = profile.BaseMonthlyPrice;
        if (!profile.UnlimitedEmployees && employeeCount > profile.IncludedEmployees)
        {
            monthly += profile.AdditionalEmployeePackPrice;
        }

        // The comparison is strict: at exactly three months after activation the discount no
        // longer applies.
        if (asOfUtc < profile.ActivatedAtUtc.AddMonths(3))
        {
            monthly = Math.Round(monthly * 0.6m, 2, MidpointRounding.AwayFromZero);
        }

        if (profile.BillingCycle == BillingCycle.Annual)
        {
            monthly = Math.Round(monthly * 10m / 12m, 2, MidpointRounding.AwayFromZero);
        }

        return monthly;
    }

    public bool CanAddCompany(SubscriptionProfile profile, int currentCompanyCount)
    {
        // Strict less-than: with a limit of 3 and 3 companies, a fourth is refused.
        return profile.UnlimitedCompanies || currentCompanyCount < profile.CompanyLimit;
    }

    public bool CanProcessEmployees(SubscriptionProfile profile, int employeeCount)
    {
        // Inclusive: exactly 25 employees fits a 25-employee allowance.
        return profile.UnlimitedEmployees || employeeCount <= profile.IncludedEmployees;
    }

    /// <summary>
    /// ActivatedAtUtc is reset to asOfUtc, so the three-month discount starts over. The trial end,
    /// verification, acknowledgement and id carry over from current.
    /// </summary>
    public SubscriptionProfile UpgradeOrDowngrade(
        SubscriptionProfile current,
        SubscriptionTier newTier,
        BillingCycle billingCycle,
        DateTime asOfUtc)
    {
        var plan = Plans.First(x => x.Tier == newTier);
        var profile = new SubscriptionProfile
        {
            Tier = newTier,
            BillingCycle = billingCycle,
            ActivatedAtUtc = asOfUtc,
            TrialEndsAtUtc = current.TrialEndsAtUtc,
            IsTrialActive = current.IsTrialActive && asOfUtc < current.TrialEndsAtUtc,
            IsVerified = current.IsVerified,
            IsPackageAcknowledged = current.IsPackageAcknowledged,
            LastAcknowledgedUtc = current.LastAcknowledgedUtc,
            LastSyncUtc = current.LastSyncUtc,
            BillingPortalUrl = string.IsNullOrWhiteSpace(current.BillingPortalUrl) ? BillingPortalUrl : current.BillingPortalUrl,
            BaseMonthlyPrice = plan.MonthlyPrice,
            CompanyLimit = plan.CompanyLimit,
            IncludedEmployees = plan.IncludedEmployees,
            AdditionalEmployeePackPrice = plan.AdditionalEmployeePackPrice,
            UnlimitedCompanies = plan.UnlimitedCompanies,
            UnlimitedEmployees = plan.UnlimitedEmployees,
            Features = CloneFeatures(plan.Features),
            SubscriptionId = current.SubscriptionId
        };

        profile.EffectiveMonthlyPrice = CalculateCurrentMonthlyPrice(profile, 0, asOfUtc);
        return profile;
    }

    /// <summary>
    /// Copies each flag so that changes to a profile's Features never alter the shared static plan
    /// definitions.
    /// </summary>
    private static SubscriptionFeatureFlags CloneFeatures(SubscriptionFeatureFlags source)
    {
        return new SubscriptionFeatureFlags
        {
            Payroll = source.Payroll,
            Accounting = source.Accounting,
            AI = source.AI,
            GL = source.GL,
            FraudDetection = source.FraudDetection,
            Forecasting = source.Forecasting,
            JournalEntries = source.JournalEntries,
            TrialBalance = source.TrialBalance,
            BalanceSheet = source.BalanceSheet,
            BankReconciliation = source.BankReconciliation,
            AuditTrail = source.AuditTrail
        };
    }
}

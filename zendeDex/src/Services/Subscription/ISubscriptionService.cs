/*
 * Declares subscriptions: list plans, activate a tier and billing cycle, verify, price for an
 * employee count at a given time, check company and employee limits, and change tier.
 */
using zendeDex.Models.Onboarding;

namespace zendeDex.Services.Subscription;

public interface ISubscriptionService
{
    IReadOnlyList<SubscriptionPlanDefinition> GetPlans();
    Task<SubscriptionProfile> ActivateSubscriptionAsync(SubscriptionTier tier, BillingCycle billingCycle, CancellationToken cancellationToken = default);
    Task<bool> VerifySubscriptionAsync(CancellationToken cancellationToken = default);
    decimal CalculateCurrentMonthlyPrice(SubscriptionProfile profile, int employeeCount, DateTime asOfUtc);
    bool CanAddCompany(SubscriptionProfile profile, int currentCompanyCount);
    bool CanProcessEmployees(SubscriptionProfile profile, int employeeCount);
    /// <summary>
    /// Synchronous, unlike activation: it returns a SubscriptionProfile directly for the given
    /// time.
    /// </summary>
    SubscriptionProfile UpgradeOrDowngrade(SubscriptionProfile current, SubscriptionTier newTier, BillingCycle billingCycle, DateTime asOfUtc);
}

/*
 * Maps a subscription tier to default company and employee limits with unlimited flags: Growth
 * gives 10 companies, Pro is unlimited at the 999 sentinel, and any other tier gets 3 companies.
 */
using zendeDex.Models.Onboarding;

namespace zendeDex.Services.Subscription;

public static class PayrollPlanLimits
{
    public const int UnlimitedThreshold = 999;

    public static (int maxCompanies, int maxEmployees, bool unlimitedCompanies, bool unlimitedEmployees) FallbackForTier(SubscriptionTier tier)
        => tier switch
        {
            SubscriptionTier.Growth => (10, 25, false, false),
            SubscriptionTier.Pro => (UnlimitedThreshold, UnlimitedThreshold, true, true),
            _ => (3, 25, false, false)
        };
}

/*
 * Billing cycles, station types and subscription tiers in the onboarding models.
 */
namespace zendeDex.Models.Onboarding;

public enum BillingCycle
{
    Monthly = 0,
    Annual = 1,
}

public enum StationType
{
    Payroll = 0,
    BackOffice = 1,
    Admin = 2,
}

public enum SubscriptionTier
{
    Starter = 0,
    Growth = 1,
    Pro = 2,
}

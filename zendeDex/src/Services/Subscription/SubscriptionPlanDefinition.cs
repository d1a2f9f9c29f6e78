/*
 * Describes one subscription plan: its monthly price, company limit, included employees,
 * extra-employee pack price, unlimited flags and feature flags, all init-only so they are fixed
 * once the object is built.
 */
using zendeDex.Models.Onboarding;

namespace zendeDex.Services.Subscription;

public sealed class SubscriptionPlanDefinition
{
    public SubscriptionTier Tier { get; init; }
    public string Name { get; init; } = string.Empty;
    public decimal MonthlyPrice { get; init; }
    public int CompanyLimit { get; init; }
    public int IncludedEmployees { get; init; } = 25;
    public decimal AdditionalEmployeePackPrice { get; init; } = 10m;
    public bool UnlimitedCompanies { get; init; }
    public bool UnlimitedEmployees { get; init; }
    public SubscriptionFeatureFlags Features { get; init; } = new();
}

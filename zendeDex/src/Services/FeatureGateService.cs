/*
 * Answers subscription-based feature checks for the application and builds the text shown when
 * access is refused. Each check loads the onboarding state afresh through OnboardingStateService
 * and passes its Subscription to SubscriptionAccessEvaluator or SubscriptionAccessRules, so
 * nothing is cached on the instance. RefreshWorkspaceAccessAsync separately refreshes
 * App.WorkspaceSubscription. ConfigureAwait(true) keeps continuations on the captured context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Models.Onboarding;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;

namespace zendeDex.Services;

public sealed class FeatureGateService
{
    private const string BillingPortalUrl = "https://portal.example";
    private readonly OnboardingStateService _onboardingStateService;

    public FeatureGateService(OnboardingStateService onboardingStateService)
    {
        _onboardingStateService = onboardingStateService;
    }

    /// <summary>
    /// Does nothing when no workspace subscription exists.
    /// </summary>
    public async Task RefreshWorkspaceAccessAsync(CancellationToken cancellationToken = default)
    {
        if (App.WorkspaceSubscription is not null)
        {
            await App.WorkspaceSubscription.RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// The evaluator's allowed flag and message are returned unchanged.
    /// </summary>
    public async Task<(bool Allowed, string? Message)> CanAddCompanyAsync(int activeCompanyCount, CancellationToken cancellationToken = default)
    {
        var state = await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(true);
        return SubscriptionAccessEvaluator.CanAddCompany(state.Subscription, activeCompanyCount);
    }

    public async Task<bool> CanAccessPayrollAsync(CancellationToken cancellationToken = default)
    {
        var state = await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(true);
        return SubscriptionAccessEvaluator.CanAccessPayroll(state.Subscription);
    }

    /// <summary>True when payroll can be viewed in any access mode.</summary>
    public async Task<bool> CanViewPayrollAsync(CancellationToken cancellationToken = default)
    {
        var state = await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(true);
        return SubscriptionAccessEvaluator.GetPayrollAccessMode(state.Subscription) != Models.Subscription.FeatureAccessMode.Denied;
    }

    public async Task<bool> CanAccessAccountingAsync(CancellationToken cancellationToken = default)
    {
        var state = await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(true);
        return SubscriptionAccessEvaluator.CanAccessAccounting(state.Subscription);
    }

    public async Task<bool> CanAccessAiAsync(CancellationToken cancellationToken = default)
    {
        var state = await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(true);
        return SubscriptionAccessEvaluator.CanAccessAi(state.Subscription);
    }

    /// <summary>
    /// Checks run in order and the first match wins, so trial and grace texts take priority over
    /// the stale-sync, package and tier texts.
    /// </summary>
    public async Task<string?> BuildUpgradeMessageAsync(CancellationToken cancellationToken = default)
    {
        var sub = (await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(true)).Subscription;
        var status = SubscriptionAccessRules.NormalizeStatus(sub.Status);
        // Status is normalized first, so these comparisons use the normalized spellings.
        if (status == "trialing" && SubscriptionAccessRules.IsWithinTrialPeriod(sub))
        {
            return $"Trial is active until {sub.TrialEndsAtUtc:yyyy-MM-dd}.";
        }

        // Applies only after the trial ends, while payment grace is active and with no paid period
        // covering now.
        if ((status == "grace" || status == "pastdue") &&
            SubscriptionAccessRules.IsTrialPeriodEnded(sub) &&
            SubscriptionAccessRules.IsPaymentGraceActive(sub) &&
            !SubscriptionAccessRules.HasCurrentPaidPeriod(sub))
        {
            // Uses the local short date, or placeholder text when GraceEndsAtUtc is null.
            var deadline = sub.GraceEndsAtUtc?.ToLocalTime().ToString("d") ?? "the grace deadline";
            return $"Your trial ended. Renew at {BillingPortalUrl} before {deadline} to keep using payroll.";
        }

        // Any ended trial not in "active" status reaches this point once the grace case above did
        // not apply.
        if (SubscriptionAccessRules.IsTrialPeriodEnded(sub) && status != "active")
        {
            return $"Trial ended on {sub.TrialEndsAtUtc:yyyy-MM-dd}. Complete package selection and payment at {BillingPortalUrl}, then refresh package status.";
        }

        // An acknowledged package whose last sync is stale, judged against UTC now, asks for a
        // refresh.
        if (sub.IsPackageAcknowledged && SubscriptionSyncPolicy.IsSyncStale(sub.LastSyncUtc, DateTime.UtcNow))
        {
            return $"Package verification is stale. Reconnect internet and refresh package status at least every {7} days.";
        }

        if (!sub.IsPackageAcknowledged)
        {
            return "Trial ended. Complete package selection and payment at https://portal.example, then reopen the app.";
        }

        // Only Starter and Growth get named upgrade targets; every other tier gets the generic
        // text.
        var label = sub.Tier switch
        {
            SubscriptionTier.Starter => "Upgrade to Growth or Pro to access this feature.",
            SubscriptionTier.Growth => "Upgrade to Pro to access this feature.",
            _ => "Upgrade required to access this feature."
        };

        return label;
    }

    /// <summary>
    /// Checks run in order: general payroll access, the payroll feature flag, unlimited companies,
    /// then the tier limit.
    /// </summary>
    public async Task<(bool Allowed, string? Message)> CanUsePayrollLiabilityModuleAsync(
        int activeCompanyCount,
        CancellationToken cancellationToken = default)
    {
        var state = await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(true);
        if (!SubscriptionAccessEvaluator.CanAccessPayroll(state.Subscription))
        {
            // Loads the state a second time to build the denial text.
            var upgrade = await BuildUpgradeMessageAsync(cancellationToken).ConfigureAwait(true);
            return (false, upgrade);
        }

        if (!state.Subscription.Features.Payroll)
        {
            return (false, "Payroll is not enabled for this subscription.");
        }

        if (state.Subscription.UnlimitedCompanies)
        {
            return (true, null);
        }

        // Starter allows 3 and Growth 10 companies; other tiers get int.MaxValue, so the count
        // test cannot fail for them.
        var limit = state.Subscription.Tier switch
        {
            SubscriptionTier.Starter => 3,
            SubscriptionTier.Growth => 10,
            _ => int.MaxValue
        };

        // The limit is inclusive: a Starter plan with 3 active companies passes, with 4 it is
        // refused.
        if (activeCompanyCount > limit)
        {
            return (false, $"Payroll liability tools are limited to {limit} company/companies on your current plan ({state.Subscription.Tier}).");
        }

        return (true, null);
    }

    /// <summary>
    /// Accounting liability extensions follow exactly the general accounting access check.
    /// </summary>
    public Task<bool> CanUseAccountingLiabilityExtensionsAsync(CancellationToken cancellationToken = default)
        => CanAccessAccountingAsync(cancellationToken);
}

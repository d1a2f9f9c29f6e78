/*
 * Decides how much of payroll, accounting and AI a cached subscription profile unlocks, and
 * whether another company may be added. Each feature check runs the same chain: a pause denies
 * first, then ended or unpaid lifecycle statuses deny, then the normalized status chooses between
 * trial dates, acknowledged paid access with a fresh sync, or the payment-grace window, and the
 * tier feature flag gives the final answer. The mode methods add a read-only fallback on top, and
 * CanAddCompany builds on the payroll mode and the company limit.
 */
using zendeDex.Models.Onboarding;
using zendeDex.Models.Subscription;

namespace zendeDex.Services.Subscription;

public static class SubscriptionAccessEvaluator
{
    /// <summary>
    /// A profile with no trial end date and no recorded sync may view only when it carries a
    /// nonblank status; any profile with a trial date or a sync time gets read-only viewing
    /// whatever its status.
    /// </summary>
    public static bool CanViewPayrollDataReadOnly(SubscriptionProfile subscription)
    {
        if (subscription.TrialEndsAtUtc == default
            && subscription.LastSyncUtc == null)
        {
            return !string.IsNullOrWhiteSpace(subscription.Status);
        }

        return true;
    }

    /// <summary>
    /// Denied therefore only results for a never-synced profile with no trial date and a blank
    /// status.
    /// </summary>
    public static FeatureAccessMode GetPayrollAccessMode(SubscriptionProfile subscription)
    {
        if (CanAccessPayroll(subscription))
            return FeatureAccessMode.Full;

        if (CanViewPayrollDataReadOnly(subscription))
            return FeatureAccessMode.ReadOnly;

        return FeatureAccessMode.Denied;
    }

    public static FeatureAccessMode GetAccountingAccessMode(SubscriptionProfile subscription)
    {
        if (CanAccessAccounting(subscription))
            return FeatureAccessMode.Full;

        // Read-only accounting also needs the Accounting flag; a null Features object fails the
        // property pattern and gives Denied.
        if (CanViewPayrollDataReadOnly(subscription)
            && subscription.Features is { Accounting: true })
        {
            return FeatureAccessMode.ReadOnly;
        }

        return FeatureAccessMode.Denied;
    }

    public static FeatureAccessMode GetAiAccessMode(SubscriptionProfile subscription)
        => CanAccessAi(subscription)
            ? FeatureAccessMode.Full
            : FeatureAccessMode.Denied;

    /// <summary>
    /// Example: UnlimitedCompanies gives int.MaxValue, CompanyLimit 3 gives 3, and CompanyLimit 0
    /// falls back to the tier default from PayrollPlanLimits.
    /// </summary>
    public static int GetCompanyLimit(SubscriptionProfile subscription)
    {
        if (subscription.UnlimitedCompanies)
            return int.MaxValue;

        if (subscription.CompanyLimit > 0)
            return subscription.CompanyLimit;

        return PayrollPlanLimits.FallbackForTier(subscription.Tier).maxCompanies;
    }

    public static (bool Allowed, string Message) CanAddCompany(SubscriptionProfile subscription, int activeCompanyCount)
    {
        var mode = GetPayrollAccessMode(subscription);
        // Read-only means full payroll access failed while viewing is still allowed, so the
        // message points to renewal rather than setup.
        if (mode == FeatureAccessMode.ReadOnly)
        {
            return (false, "Subscription is inactive. Renew to add companies. You can still open existing companies in view-only mode.");
        }

        if (mode != FeatureAccessMode.Full)
            return (false, "Complete subscription setup to add companies.");

        var limit = GetCompanyLimit(subscription);
        // Example: a limit of 3 with 3 active companies is refused; an unlimited plan's
        // int.MaxValue is never reached.
        if (activeCompanyCount >= limit)
        {
            return (false, $"Your {subscription.Tier} plan allows up to {limit} companies. Upgrade to add more.");
        }

        return (true, null);
    }

    public static bool CanAccessPayroll(SubscriptionProfile subscription)
    {
        if (subscription.IsPaused)
            return false;

        if (IsBlockedBySubscriptionLifecycle(subscription))
            return false;

        // Trialing grants access from the trial dates alone, ignoring the Payroll flag; any other
        // status, including pastdue inside a grace window, falls to false.
        return SubscriptionAccessRules.NormalizeStatus(subscription.Status) switch
        {
            "trialing" => SubscriptionAccessRules.IsWithinTrialPeriod(subscription),
            "active" when HasAcknowledgedPaidAccess(subscription)
                => subscription.Features.Payroll,
            "grace" when CanAccessDuringPaymentGrace(subscription)
                => subscription.Features.Payroll,
            _ => false
        };
    }

    public static bool CanAccessAccounting(SubscriptionProfile subscription)
    {
        if (subscription.IsPaused)
            return false;

        if (IsBlockedBySubscriptionLifecycle(subscription))
            return false;

        return SubscriptionAccessRules.NormalizeStatus(subscription.Status) switch
        {
            "trialing" => SubscriptionAccessRules.IsWithinTrialPeriod(subscription),
            "active" when HasAcknowledgedPaidAccess(subscription)
                => subscription.Features.Accounting,
            "grace" when CanAccessDuringPaymentGrace(subscription)
                => subscription.Features.Accounting,
            _ => false
        };
    }

    public static bool CanAccessAi(SubscriptionProfile subscription)
    {
        if (subscription.IsPaused)
            return false;

        var status = SubscriptionAccessRules.NormalizeStatus(subscription.Status);
        // Here a trialing status returns before the lifecycle check, and the trial grants AI
        // regardless of the AI feature flag.
        if (status == "trialing")
            return SubscriptionAccessRules.IsWithinTrialPeriod(subscription);

        if (IsBlockedBySubscriptionLifecycle(subscription))
            return false;

        return status switch
        {
            "active" when HasAcknowledgedPaidAccess(subscription)
                => subscription.Features.AI,
            "grace" when CanAccessDuringPaymentGrace(subscription)
                => subscription.Features.AI,
            _ => false
        };
    }

    /// <summary>
    /// Full feature access during the renewal window (paid period end → grace end),
    /// after the free trial ended, when sync is still fresh.
    /// </summary>
    public static bool CanAccessDuringPaymentGrace(SubscriptionProfile subscription)
    {
        // All four must hold, so a profile with no trial end date never gets grace access, even
        // with an open grace window.
        if (!SubscriptionAccessRules.IsPaymentGraceActive(subscription))
            return false;

        if (!SubscriptionAccessRules.IsTrialPeriodEnded(subscription))
            return false;

        if (!SubscriptionAccessRules.HasCurrentPaidPeriod(subscription))
            return false;

        if (SubscriptionSyncPolicy.IsSyncStale(subscription.LastSyncUtc, DateTime.UtcNow))
            return false;

        return true;
    }

    /// <summary>
    /// The acknowledgement is the one the payload mapper sets for a distinct paid period; staleness
    /// is judged against the current UTC time.
    /// </summary>
    private static bool HasAcknowledgedPaidAccess(SubscriptionProfile subscription)
    {
        if (!subscription.IsPackageAcknowledged)
            return false;

        if (SubscriptionSyncPolicy.IsSyncStale(subscription.LastSyncUtc, DateTime.UtcNow))
            return false;

        return true;
    }

    public static bool IsBlockedBySubscriptionLifecycle(SubscriptionProfile subscription)
    {
        var status = SubscriptionAccessRules.NormalizeStatus(subscription.Status);
        // These statuses block outright, even while a grace window is still open.
        if (status is "expired" or "canceled" or "cancelled" or "blocked")
            return true;

        // "past_due" normalizes to "pastdue".
        // Payment grace uses ends-at-utc (GraceEndsAtUtc) as the hard stop date.
        if (status == "grace" || SubscriptionAccessRules.IsPaymentGraceActive(subscription))
            return false;

        // Only pastdue without an open grace window blocks; active, trialing, an empty status and
        // any other value pass through to the caller's status switch.
        return status == "pastdue" && !SubscriptionAccessRules.IsPaymentGraceActive(subscription);
    }
}

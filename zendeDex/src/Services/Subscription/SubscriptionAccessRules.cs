/*
 * Holds the shared date and status tests that the evaluator and payload mapper build on, each
 * comparing profile dates with the current UTC clock. Status normalization trims and lowercases,
 * so " Past_Due " becomes "pastdue" and null becomes an empty string.
 */
using zendeDex.Models.Onboarding;

namespace zendeDex.Services.Subscription;

/// <summary>
/// Pure time/status rules for subscription access.
/// </summary>
public static class SubscriptionAccessRules
{
    public static bool IsTrialPeriodEnded(SubscriptionProfile subscription)
    {
        // A default TrialEndsAtUtc means no trial date, so this and IsWithinTrialPeriod both
        // return false; at the exact end instant the trial still counts as within, not ended.
        return subscription.TrialEndsAtUtc != default
               && DateTime.UtcNow > subscription.TrialEndsAtUtc;
    }

    public static bool IsWithinTrialPeriod(SubscriptionProfile subscription)
    {
        return subscription.TrialEndsAtUtc != default
               && DateTime.UtcNow <= subscription.TrialEndsAtUtc;
    }

    public static bool HasCurrentPaidPeriod(SubscriptionProfile subscription)
    {
        // A null period end means no paid period; the end must lie strictly after now.
        return subscription.CurrentPeriodEndUtc is { } end && end > DateTime.UtcNow;
    }

    public static bool HasActivePaidSubscription(SubscriptionProfile subscription)
    {
        // Compares the normalized status, so "ACTIVE " also qualifies.
        return NormalizeStatus(subscription.Status) == "active" && HasCurrentPaidPeriod(subscription);
    }

    public static bool IsPaymentGraceActive(SubscriptionProfile subscription)
    {
        return subscription.GraceEndsAtUtc is { } end && end > DateTime.UtcNow;
    }

    /// <summary>Normalizes gateway-specific status strings for consistent routing.</summary>
    public static string NormalizeStatus(string? raw) =>
        (raw ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "past_due" => "pastdue",
            "past-due" => "pastdue",
            var normalized => normalized
        };
}

using System.Text.Json;
using zendeDex.Models.Onboarding;
using zendeDex.Services.Onboarding;

namespace zendeDex.Services.Subscription;

/// <summary>
/// Keeps the offline passcode cache in step with the server. The subscription payload may carry an
/// offline credential marker that changes when the account passcode changes elsewhere; a changed
/// marker drops the cached passcode hash, so the old passcode no longer signs in offline, and asks for
/// a fresh sign-in.
/// </summary>
public static class SubscriptionSyncOfflinePasscodeGuard
{
    public static void Apply(OnboardingState state, JsonElement subscriptionRoot, out bool logoutRequired)
    {
        logoutRequired = false;
        if (subscriptionRoot.ValueKind != JsonValueKind.Object
            || !subscriptionRoot.TryGetProperty("offlineCredentialMarker", out var value)
            || value.ValueKind != JsonValueKind.String
            || string.IsNullOrWhiteSpace(value.GetString()))
            return;

        var marker = value.GetString()!.Trim();
        if (!string.IsNullOrWhiteSpace(state.SubscriptionOfflineCredentialMarker)
            && !string.Equals(state.SubscriptionOfflineCredentialMarker, marker, StringComparison.Ordinal))
        {
            OfflinePasscodeLoginCache.Clear(state);
            logoutRequired = true;
        }

        state.SubscriptionOfflineCredentialMarker = marker;
    }
}

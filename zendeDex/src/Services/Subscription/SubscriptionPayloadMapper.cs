/*
 * Turns a backend subscription JSON payload into the cached SubscriptionProfile inside
 * OnboardingState, and formats that profile for display. Apply unwraps common envelopes, reads
 * fields with tolerant case-insensitive readers, and rewrites canceling, paused, and expired with
 * a live paid period into active plus flags. It then derives tier limits, feature flags, trial
 * state and the package acknowledgement the evaluator needs for paid access. The display helpers
 * share IsTrialPhase, and Apply returns the offline passcode guard's logout decision.
 */
using System.Globalization;
using System.Text.Json;
using zendeDex.Models.Onboarding;
using zendeDex.Services.Onboarding;

namespace zendeDex.Services.Subscription;

public static class SubscriptionPayloadMapper
{
    /// <summary>
    /// A blank or null payload changes nothing and requests no logout; malformed JSON makes
    /// JsonDocument.Parse throw.
    /// </summary>
    public static bool Apply(OnboardingState state, string? payload)
    {
        if (string.IsNullOrWhiteSpace(payload))
            return false;

        using var document = JsonDocument.Parse(payload);
        // The root is unwrapped here and again in the element overload, so
        // {data:{subscription:{...}}} reaches the inner object.
        return Apply(state, ResolvePayloadRoot(document.RootElement));
    }

    /// <summary>
    /// Hydrates the subscription block within a state-like container.
    /// Returns true when the offline passcode guard requires a logout.
    /// </summary>
    public static bool Apply(OnboardingState state, JsonElement root)
    {
        var subscriptionRoot = ResolvePayloadRoot(root);

        // A runtime-fallback expired response only refreshes LastSyncUtc, leaving the cached
        // status, dates and flags as they were.
        if (ReadBool(subscriptionRoot, "runtimeFallback")
            && string.Equals(
                ReadString(subscriptionRoot, "status"),
                "expired",
                StringComparison.OrdinalIgnoreCase))
        {
            state.Subscription.LastSyncUtc = DateTime.UtcNow;
            return false;
        }

        var planValue = ReadString(subscriptionRoot, "plan");
        if (string.IsNullOrWhiteSpace(planValue))
            planValue = ReadString(subscriptionRoot, "tier");

        var normalizedStatus = NormalizeStatus(ReadString(subscriptionRoot, "status"));

        state.Subscription.CurrentPeriodEndUtc =
            ReadDateTime(subscriptionRoot, "currentPeriodEndUtc");
        state.Subscription.CancelAtPeriodEnd =
            ReadBool(subscriptionRoot, "cancelAtPeriodEnd");
        // The first present of the three cancellation date names wins; none present stores null.
        state.Subscription.CancellationEffectiveUtc =
            ReadDateTime(subscriptionRoot, "cancellationEffectiveUtc")
            ?? ReadDateTime(subscriptionRoot, "cancellationScheduledAtUtc")
            ?? ReadDateTime(subscriptionRoot, "cancelAtUtc");

        // Billing “canceling” is presentation; access stays on paid period.
        if (normalizedStatus == "canceling")
        {
            normalizedStatus = "active";
            state.Subscription.CancelAtPeriodEnd = true;
        }

        state.Subscription.IsPaused = ReadBool(subscriptionRoot, "isPaused");
        state.Subscription.PauseResumesAtUtc =
            ReadDateTime(subscriptionRoot, "pauseResumesAtUtc");

        // A paused status is carried by IsPaused, which every feature check tests first, while the
        // status itself becomes active.
        if (normalizedStatus == "paused")
        {
            normalizedStatus = "active";
            state.Subscription.IsPaused = true;
        }

        // A resume date survives only while paused, even if the payload sent one.
        if (!state.Subscription.IsPaused)
            state.Subscription.PauseResumesAtUtc = null;

        var trialEndUtc = ReadDateTime(subscriptionRoot, "trialEndUtc")
            ?? ReadDateTime(subscriptionRoot, "trialEndsUtc");
        // An absent trial end keeps the cached value, whereas a missing grace end below overwrites
        // it with null.
        if (trialEndUtc is not null)
            state.Subscription.TrialEndsAtUtc = trialEndUtc.Value;

        state.Subscription.GraceEndsAtUtc =
            ReadDateTime(subscriptionRoot, "graceEndUtc");

        // Backend Expired must not wipe a valid billing window (current-period end is future).
        if (normalizedStatus == "expired"
            && SubscriptionAccessRules.HasCurrentPaidPeriod(state.Subscription))
            normalizedStatus = "active";

        // Server omitted or cleared trial end while paid access window extends past the old trial.
        if (trialEndUtc is null
            && normalizedStatus == "active"
            && SubscriptionAccessRules.HasCurrentPaidPeriod(state.Subscription))
            state.Subscription.TrialEndsAtUtc = default;

        // Without a plan or tier value the cached tier stays; any unrecognized name, such as a
        // numeric plan read as "3", maps to Starter.
        if (!string.IsNullOrWhiteSpace(planValue))
        {
            var normalizedTier = planValue.Trim().ToLowerInvariant();
            state.Subscription.Tier = normalizedTier switch
            {
                "pro" => SubscriptionTier.Pro,
                "growth" => SubscriptionTier.Growth,
                "trial" or "trialing" => SubscriptionTier.Starter,
                _ => SubscriptionTier.Starter
            };
        }

        // Features come from the tier alone, not payload flags, so the tier must be settled first.
        ApplyPlanLimits(state, subscriptionRoot);
        state.Subscription.Features = ResolveFeatures(state.Subscription.Tier);
        // Status must be stored before the steps below, because HasActivePaidSubscription and
        // HasDistinctPaidBillingPeriod read it from the profile, not from normalizedStatus.
        state.Subscription.Status = normalizedStatus;
        state.Subscription.LastSyncUtc = DateTime.UtcNow;

        // An active paid period wins over any trial hint; otherwise the isTrial flag or a trialing
        // status still needs a future trial end.
        var trialFlag = ReadBool(subscriptionRoot, "isTrial");
        if (SubscriptionAccessRules.HasActivePaidSubscription(state.Subscription))
            state.Subscription.IsTrialActive = false;
        else if (trialFlag && SubscriptionAccessRules.IsWithinTrialPeriod(state.Subscription))
            state.Subscription.IsTrialActive = true;
        else
            state.Subscription.IsTrialActive = normalizedStatus == "trialing"
                                               && SubscriptionAccessRules.IsWithinTrialPeriod(state.Subscription);

        // Paid subscription: stale local handshake flags must not override a backend verdict of expired/unpaid.
        var distinctPaidPeriod = normalizedStatus == "active" && HasDistinctPaidBillingPeriod(state.Subscription);
        // Recomputed on every sync, so an earlier acknowledgement is cleared once no distinct paid
        // period is reported, which closes the evaluator's active branch.
        state.Subscription.IsPackageAcknowledged = distinctPaidPeriod;
        state.Subscription.IsVerified = distinctPaidPeriod
                                        || state.Subscription.IsTrialActive
                                        || normalizedStatus == "grace";

        if (distinctPaidPeriod)
            state.Subscription.LastAcknowledgedUtc = DateTime.UtcNow;

        SubscriptionSyncOfflinePasscodeGuard.Apply(
            state,
            subscriptionRoot,
            out bool logoutRequired);

        return logoutRequired;
    }

    /// <summary>
    /// True while the cached subscription still represents the free trial (dates and/or status).
    /// A paid period that extends past the trial end ends the trial phase, so never rely on
    /// status alone.
    /// </summary>
    public static bool IsTrialPhase(SubscriptionProfile subscription)
    {
        // Example: active, trial ending at T, paid period ending a month after T and still in the
        // future, gives false even if IsTrialActive is set; a period ending before T does not end
        // the trial phase.
        if (SubscriptionAccessRules.HasActivePaidSubscription(subscription)
            && subscription.TrialEndsAtUtc != default
            && subscription.CurrentPeriodEndUtc is { } periodEnd
            && periodEnd > subscription.TrialEndsAtUtc)
            return false;

        if (NormalizeStatus(subscription.Status) == "trialing" || subscription.IsTrialActive)
            return true;

        return SubscriptionAccessRules.IsWithinTrialPeriod(subscription);
    }

    public static string GetDisplayStatusLabel(SubscriptionProfile subscription)
    {
        if (IsTrialPhase(subscription))
            return "trialing";

        var normalized = NormalizeStatus(subscription.Status);
        return string.IsNullOrWhiteSpace(normalized) ? "unknown" : normalized;
    }

    public static string BuildRefreshSummary(SubscriptionProfile subscription)
    {
        // A blank status prints unknown directly, skipping the trial-phase check
        // GetDisplayStatusLabel would apply.
        var status = string.IsNullOrWhiteSpace(subscription.Status)
            ? "unknown"
            : GetDisplayStatusLabel(subscription);
        // Dates print in local time with the current culture's short date-time pattern; missing
        // ones print a dash.
        var trialEnds = subscription.TrialEndsAtUtc == default
            ? "—"
            : subscription.TrialEndsAtUtc.ToLocalTime()
                .ToString("g", CultureInfo.CurrentCulture);
        var periodEnds = FormatPaidPeriodEndLabel(subscription);
        var graceEnds = subscription.GraceEndsAtUtc?.ToLocalTime()
                         .ToString("g", CultureInfo.CurrentCulture)
                     ?? "—";
        var synced = subscription.LastSyncUtc?.ToLocalTime()
                         .ToString("g", CultureInfo.CurrentCulture)
                     ?? "—";
        var accessHint = SubscriptionAccessEvaluator.CanAccessPayroll(subscription)
            ? "Payroll allowed"
            : "Payroll blocked until renewal";

        return string.Format(
            CultureInfo.CurrentCulture,
            "Plan: {0} | Status: {1} | Trial ends: {2} | Period ends: {3} | Grace ends: {4} | Synced: {5} | {6}",
            GetDisplayPlanLabel(subscription),
            status,
            trialEnds,
            periodEnds,
            graceEnds,
            synced,
            accessHint);
    }

    public static string GetDisplayPlanLabel(SubscriptionProfile subscription)
    {
        if (IsTrialPhase(subscription))
            return "Trial";

        return subscription.Tier.ToString();
    }

    private static bool HasDistinctPaidBillingPeriod(SubscriptionProfile subscription)
    {
        // With no recorded trial date any active paid period counts; otherwise the period must end
        // strictly after the trial, so one ending at the trial's end does not.
        if (!SubscriptionAccessRules.HasActivePaidSubscription(subscription))
            return false;

        if (subscription.TrialEndsAtUtc == default
            || subscription.CurrentPeriodEndUtc is not { } periodEnd)
            return true;

        return periodEnd > subscription.TrialEndsAtUtc;
    }

    private static string FormatPaidPeriodEndLabel(SubscriptionProfile subscription)
    {
        var normalized = NormalizeStatus(subscription.Status);

        // Trial profiles show no period end; grace shows it only while the paid period lies in the
        // future.
        if (normalized == "trialing" || subscription.IsTrialActive)
            return "—";

        if (SubscriptionAccessRules.HasActivePaidSubscription(subscription)
            || (normalized == "grace" && SubscriptionAccessRules.HasCurrentPaidPeriod(subscription)))
            return subscription.CurrentPeriodEndUtc?.ToLocalTime()
                       .ToString("g", CultureInfo.CurrentCulture)
                   ?? "—";

        return "—";
    }

    private static JsonElement ResolvePayloadRoot(JsonElement root)
    {
        // Non-object roots such as arrays pass through and then yield no fields.
        if (root.ValueKind != JsonValueKind.Object)
            return root;

        // Common API envelope shapes: { data: { ... } }, { result: { ... } }, { subscription: { ... } }, { payload: { ... } }
        foreach (var candidate in new[] { "data", "result", "subscription", "payload" })
        {
            // Names are tried in this order; the first object-valued match is unwrapped, one level
            // per call.
            if (TryGetPropertyIgnoreCase(root, candidate, out var nested)
                && nested.ValueKind == JsonValueKind.Object)
                return nested;
        }

        return root;
    }

    private static bool ReadBool(JsonElement element, string propertyName)
    {
        if (!TryGetPropertyIgnoreCase(element, propertyName, out var value))
            return false;

        // Only JSON true and strings bool.TryParse accepts, such as "True", give true; 1, "yes" or
        // a missing property give false.
        return value.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.String => bool.TryParse(value.GetString(), out var parsed) && parsed,
            _ => false
        };
    }

    private static string NormalizeStatus(string? raw)
        => SubscriptionAccessRules.NormalizeStatus(raw);

    private static string ReadString(JsonElement element, string propertyName)
    {
        if (!TryGetPropertyIgnoreCase(element, propertyName, out var value))
            return string.Empty;

        // Numbers return their raw JSON text, e.g. 3 becomes "3"; null, objects and arrays give an
        // empty string.
        return value.ValueKind switch
        {
            JsonValueKind.String => value.GetString() ?? string.Empty,
            JsonValueKind.Number => value.GetRawText(),
            JsonValueKind.True => "true",
            JsonValueKind.False => "false",
            _ => string.Empty
        };
    }

    private static DateTime? ReadDateTime(JsonElement element, string propertyName)
    {
        if (!TryGetPropertyIgnoreCase(element, propertyName, out var value))
            return null;

        // RoundtripKind keeps a Z or offset, so those strings convert exactly; text with neither
        // is Unspecified and ToUniversalTime treats it as local time.
        if (value.ValueKind == JsonValueKind.String)
        {
            return DateTime.TryParse(
                value.GetString(),
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind,
                out var parsed)
                ? parsed.ToUniversalTime()
                : null;
        }

        // Numbers are Unix epoch milliseconds; fractional values fail TryGetInt64 and give null.
        if (value.ValueKind == JsonValueKind.Number
            && value.TryGetInt64(out var unixMs))
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(unixMs).UtcDateTime;
        }

        return null;
    }

    private static void ApplyPlanLimits(OnboardingState state, JsonElement root)
    {
        var unlimitedCompanies = ReadBool(root, "unlimitedCompanies");
        var unlimitedEmployees = ReadBool(root, "unlimitedEmployees");

        var companiesAllowed = ReadInt(root, "companiesAllowed");
        // A missing or zero value falls back to the second name, as for employees below.
        if (companiesAllowed <= 0)
            companiesAllowed = ReadInt(root, "maxCompanies");

        var includedEmployees = ReadInt(root, "includedEmployees");
        if (includedEmployees <= 0)
            includedEmployees = ReadInt(root, "maxStaff");

        // With neither a positive count nor the unlimited flag the cached limit is untouched; 999
        // or more counts as unlimited, so 999 stores int.MaxValue and 5 stores 5.
        if (companiesAllowed > 0 || unlimitedCompanies)
        {
            state.Subscription.UnlimitedCompanies = unlimitedCompanies || companiesAllowed >= 999;
            state.Subscription.CompanyLimit = state.Subscription.UnlimitedCompanies
                ? int.MaxValue
                : companiesAllowed;
        }

        if (includedEmployees > 0 || unlimitedEmployees)
        {
            state.Subscription.UnlimitedEmployees = unlimitedEmployees || includedEmployees >= 999;
            state.Subscription.IncludedEmployees = state.Subscription.UnlimitedEmployees
                ? int.MaxValue
                : includedEmployees;
        }
    }

    private static int ReadInt(JsonElement element, string propertyName)
    {
        if (!TryGetPropertyIgnoreCase(element, propertyName, out var value))
            return 0;

        // Strings such as "12" parse; fractional, oversized or non-numeric values give 0, which
        // callers treat as absent.
        return value.ValueKind switch
        {
            JsonValueKind.Number when value.TryGetInt32(out var parsed) => parsed,
            JsonValueKind.String when int.TryParse(value.GetString(), out var parsed) => parsed,
            _ => 0
        };
    }

    private static SubscriptionFeatureFlags ResolveFeatures(SubscriptionTier tier)
    {
        // Growth adds Accounting to Payroll, Pro sets every listed flag, and Starter or any other
        // tier gets Payroll alone.
        return tier switch
        {
            SubscriptionTier.Growth => new SubscriptionFeatureFlags
            {
                Payroll = true,
                Accounting = true
            },
            SubscriptionTier.Pro => new SubscriptionFeatureFlags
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
            },
            _ => new SubscriptionFeatureFlags { Payroll = true }
        };
    }

    private static bool TryGetPropertyIgnoreCase(JsonElement element, string propertyName, out JsonElement value)
    {
        // An exact-case match is tried first; otherwise the first property matching ignoring case
        // is returned.
        if (element.ValueKind == JsonValueKind.Object
            && element.TryGetProperty(propertyName, out value))
            return true;

        if (element.ValueKind != JsonValueKind.Object)
        {
            value = default;
            return false;
        }

        foreach (var property in element.EnumerateObject())
        {
            if (!string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                continue;

            value = property.Value;
            return true;
        }

        value = default;
        return false;
    }
}

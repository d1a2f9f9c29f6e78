/*
 * Holds the payroll, accounting and AI access modes for the current workspace, along with the
 * banner text the UI shows for read-only states. A new instance allows full payroll and accounting
 * access until Apply supplies a subscription. RefreshAsync loads the stored onboarding state and
 * passes its Subscription to Apply. Apply takes each mode from SubscriptionAccessEvaluator and
 * then derives the banner from those modes.
 */
using zendeDex.Models.Onboarding;
using zendeDex.Models.Subscription;
using zendeDex.Services.Onboarding;

namespace zendeDex.Services.Subscription;

/// <summary>Cached payroll/accounting access mode for the current workspace.</summary>
public sealed class WorkspaceSubscriptionAccess
{
    /// <summary>
    /// Null for the parameterless constructor, as with Bootstrap; RefreshAsync then does nothing.
    /// </summary>
    private readonly OnboardingStateService? _onboardingStateService;

    public static readonly WorkspaceSubscriptionAccess Bootstrap = new();

    public WorkspaceSubscriptionAccess()
    {
    }

    public WorkspaceSubscriptionAccess(OnboardingStateService? onboardingStateService)
    {
        _onboardingStateService = onboardingStateService;
    }

    public FeatureAccessMode Payroll { get; private set; } = FeatureAccessMode.Full;

    public FeatureAccessMode Accounting { get; private set; } = FeatureAccessMode.Full;

    /// <summary>
    /// Unlike the other two modes, this one starts at the enum's default value.
    /// </summary>
    public FeatureAccessMode Ai { get; private set; }

    public string ReadOnlyBannerText { get; private set; } = string.Empty;

    public bool AllowsPayrollMutation => Payroll == FeatureAccessMode.Full;

    public bool AllowsPayrollView => Payroll != FeatureAccessMode.Denied;

    public bool AllowsAccountingMutation => Accounting == FeatureAccessMode.Full;

    public bool AllowsAccountingView => Accounting != FeatureAccessMode.Denied;

    public bool AllowsAi => Ai == FeatureAccessMode.Full;

    public bool IsPayrollReadOnly => Payroll == FeatureAccessMode.ReadOnly;

    public bool IsAccountingReadOnly => Accounting == FeatureAccessMode.ReadOnly;

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        if (_onboardingStateService is null)
        {
            return;
        }

        var state = await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(true);
        Apply(state.Subscription);
    }

    /// <summary>
    /// A null subscription leaves the earlier modes and banner untouched.
    /// </summary>
    public void Apply(SubscriptionProfile? subscription)
    {
        if (subscription is null)
        {
            return;
        }

        Payroll = SubscriptionAccessEvaluator.GetPayrollAccessMode(subscription);
        Accounting = SubscriptionAccessEvaluator.GetAccountingAccessMode(subscription);
        Ai = SubscriptionAccessEvaluator.GetAiAccessMode(subscription);
        // Must run after the mode assignments, because ResolveBanner reads the new Payroll and
        // Accounting values.
        ReadOnlyBannerText = ResolveBanner(subscription);
    }

    /// <summary>
    /// Precedence: paused with read-only payroll, then read-only payroll, then read-only
    /// accounting; otherwise the banner is empty.
    /// </summary>
    private string ResolveBanner(SubscriptionProfile subscription)
    {
        if (subscription.IsPaused && Payroll == FeatureAccessMode.ReadOnly)
        {
            return zendeDex.Resources.Strings.AppResources.Subscription_PausedReadOnlyBanner;
        }

        if (Payroll == FeatureAccessMode.ReadOnly)
        {
            return zendeDex.Resources.Strings.AppResources.Subscription_ReadOnlyBanner;
        }

        if (Accounting == FeatureAccessMode.ReadOnly)
        {
            return zendeDex.Resources.Strings.AppResources.Subscription_ReadOnlyAccountingBanner;
        }

        return string.Empty;
    }
}

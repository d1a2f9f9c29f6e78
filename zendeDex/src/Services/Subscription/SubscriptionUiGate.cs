/*
 * Central static checks that UI code calls before showing or changing payroll, accounting, AI or
 * company data. Each check reads the current workspace access, falling back to Bootstrap when
 * App.WorkspaceSubscription is null. Ensure methods return true when allowed. Otherwise they raise
 * an alert through UiServiceLocator.Dialog without waiting for it and return false. The Async
 * variants only wrap the synchronous result, except the AI and add-company checks, which defer to
 * App.FeatureGate when it is set.
 */
using zendeDex.Services.Ui;

namespace zendeDex.Services.Subscription;

/// <summary>
/// Shared subscription checks for payroll mutations and AI features.
/// </summary>
public static class SubscriptionUiGate
{
    /// <summary>
    /// Bootstrap is default-constructed, so payroll and accounting stay Full until real access is
    /// applied.
    /// </summary>
    private static WorkspaceSubscriptionAccess Access =>
        App.WorkspaceSubscription ?? WorkspaceSubscriptionAccess.Bootstrap;

    public static bool AllowsPayrollMutation => Access.AllowsPayrollMutation;

    public static bool AllowsPayrollView => Access.AllowsPayrollView;

    public static bool AllowsAccountingMutation => Access.AllowsAccountingMutation;

    public static bool AllowsAccountingView => Access.AllowsAccountingView;

    public static bool AllowsAi => Access.AllowsAi;

    public static bool EnsurePayrollView(string dialogTitle)
    {
        if (Access.AllowsPayrollView)
        {
            return true;
        }

        ShowDenied(dialogTitle, zendeDex.Resources.Strings.AppResources.Subscription_PayrollViewDenied);
        return false;
    }

    public static Task<bool> EnsurePayrollMutationAsync(string dialogTitle)
    {
        return Task.FromResult(EnsurePayrollMutation(dialogTitle));
    }

    public static bool EnsurePayrollMutation(string dialogTitle)
    {
        if (Access.AllowsPayrollMutation)
        {
            return true;
        }

        ShowDenied(
            dialogTitle,
            zendeDex.Resources.Strings.AppResources.Subscription_PayrollReadOnlyMutationDenied);
        return false;
    }

    public static Task<bool> EnsureAccountingMutationAsync(string dialogTitle)
    {
        return Task.FromResult(EnsureAccountingMutation(dialogTitle));
    }

    public static bool EnsureAccountingMutation(string dialogTitle)
    {
        if (Access.AllowsAccountingMutation)
        {
            return true;
        }

        // A read-only accounting mode gets the read-only message; any other denied mode gets the
        // view-denied message.
        ShowDenied(
            dialogTitle,
            Access.IsAccountingReadOnly
                ? zendeDex.Resources.Strings.AppResources.Subscription_AccountingReadOnlyMutationDenied
                : zendeDex.Resources.Strings.AppResources.Subscription_AccountingViewDenied);
        return false;
    }

    public static Task<bool> EnsureAccountingViewAsync(string dialogTitle)
    {
        return Task.FromResult(EnsureAccountingView(dialogTitle));
    }

    public static bool EnsureAccountingView(string dialogTitle)
    {
        if (Access.AllowsAccountingView)
        {
            return true;
        }

        ShowDenied(dialogTitle, zendeDex.Resources.Strings.AppResources.Subscription_AccountingViewDenied);
        return false;
    }

    public static async Task<bool> EnsureAiAsync(string dialogTitle)
    {
        if (Access.AllowsAi)
        {
            return true;
        }

        // When a feature gate exists, its upgrade text replaces the fixed resource message.
        if (App.FeatureGate is not null)
        {
            var upgradeMessage = await App.FeatureGate.BuildUpgradeMessageAsync().ConfigureAwait(false);
            ShowDenied(dialogTitle, upgradeMessage);
            return false;
        }

        // Without a feature gate, the accounting view-denied text is reused for AI.
        ShowDenied(
            dialogTitle,
            zendeDex.Resources.Strings.AppResources.Subscription_AccountingViewDenied);
        return false;
    }

    /// <summary>
    /// With a feature gate, its verdict decides and its reason is shown, or the payroll read-only
    /// text when the reason is null. Without one, the check falls back to payroll mutation access.
    /// </summary>
    public static async Task<bool> EnsureCanAddCompanyAsync(int activeCompanyCount, string dialogTitle)
    {
        if (App.FeatureGate is not null)
        {
            var (allowed, reason) = await App.FeatureGate
                .CanAddCompanyAsync(activeCompanyCount)
                .ConfigureAwait(false);
            if (allowed)
            {
                return true;
            }

            ShowDenied(
                dialogTitle,
                reason ?? zendeDex.Resources.Strings.AppResources.Subscription_PayrollReadOnlyMutationDenied);
            return false;
        }

        return EnsurePayrollMutation(dialogTitle);
    }

    private static void ShowDenied(string title, string message)
    {
        // The discard means the alert is not awaited; the caller gets its false result
        // immediately, and failures of the alert task are not observed here.
        _ = UiServiceLocator.Dialog.ShowAlertAsync(
            title,
            message,
            "OK");
    }
}

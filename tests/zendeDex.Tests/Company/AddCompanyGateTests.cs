using zendeDex.Models.Onboarding;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;

namespace zendeDex.Tests.Company;

[Collection("Home")]
public class AddCompanyGateTests : TempHome
{
    /// <summary>
    /// Records alert messages and declines every confirmation.
    /// </summary>
    private sealed class RecordingDialog : IDialogService
    {
        public List<string> Alerts { get; } = new();
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") { Alerts.Add(message); return Task.CompletedTask; }
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(false);
    }

    [Fact]
    public async Task A_starter_trial_stops_at_three_companies_and_says_why()
    {
        var states = new OnboardingStateService(new SettingsService());
        // This activation is stored only on this device. The server has not confirmed it.
        await new SubscriptionService(states).ActivateSubscriptionAsync(SubscriptionTier.Starter, BillingCycle.Monthly);
        var dialog = new RecordingDialog();
        var previousDialog = UiServiceLocator.Dialog;
        App.FeatureGate = new FeatureGateService(states);
        UiServiceLocator.Dialog = dialog;
        try
        {
            // A trial chosen on this device but never confirmed by the account server adds nothing.
            Assert.False(await SubscriptionUiGate.EnsureCanAddCompanyAsync(0, "Add company"));

            var state = await states.LoadAsync();
            // A server-shaped trial payload with a far-off end date, so the trial stays active
            // whenever the test runs.
            SubscriptionPayloadMapper.Apply(state, """{"status":"trialing","plan":"starter","trialEndUtc":"2999-01-01T00:00:00Z"}""");
            await states.SaveAsync(state);
            // The argument is the number of companies that already exist: 2 still allows a third,
            // 3 is refused.
            Assert.True(await SubscriptionUiGate.EnsureCanAddCompanyAsync(2, "Add company"));
            Assert.False(await SubscriptionUiGate.EnsureCanAddCompanyAsync(3, "Add company"));
            // One alert comes from the unconfirmed trial and one from the limit. The second names
            // the cap.
            Assert.Equal(2, dialog.Alerts.Count);
            Assert.Contains("up to 3 companies", dialog.Alerts[1]);
        }
        finally
        {
            App.FeatureGate = null!;
            UiServiceLocator.Dialog = previousDialog;
        }
    }
}

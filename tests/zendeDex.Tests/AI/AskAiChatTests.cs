using System.Net;
using System.Net.Sockets;
using zendeDex.Models.Onboarding;
using zendeDex.Services;
using zendeDex.Services.AI;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.AI;

namespace zendeDex.Tests.AI;

[Collection("Home")]
public class AskAiChatTests : TempHome
{
    /// <summary>
    /// Records only alert messages. Confirm always answers false, so any confirm path is declined.
    /// </summary>
    private sealed class RecordingDialog : IDialogService
    {
        public List<string> Alerts { get; } = new();
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") { Alerts.Add(message); return Task.CompletedTask; }
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(false);
    }

    /// <summary>Every thread counts as the main thread, as on a screen where commands run on it.</summary>
    static AskAiChatTests() => InlineMainThread.Use();

    /// <summary>
    /// While a send runs, the command reports CanExecute false. This polls until it turns true
    /// again, for up to 1500 × 20 ms ≈ 30 s. A timeout does not fail here, so the asserts after it
    /// do.
    /// </summary>
    private static async Task SendAsync(AskAiChatViewModel vm, string prompt)
    {
        vm.CurrentPrompt = prompt;
        vm.SendMessageCommand.Execute(null);
        for (var i = 0; i < 1500 && !vm.SendMessageCommand.CanExecute(null); i++)
            await Task.Delay(20);
    }

    [Fact]
    public async Task Chat_is_refused_behind_the_plan_gate_and_answered_by_the_relay_once_the_plan_includes_AI()
    {
        var port = Loopback.FreePort();
        await using var relay = zendeDex.AskAiRelay.AskAiRelay.Create(port);
        await relay.StartAsync();
        var settingsService = new SettingsService();
        var settings = await settingsService.LoadAsync();
        // Saved before the assistant service is built, so it talks to the relay on the free
        // loopback port.
        settings.AskAiPosApiBaseUrl = $"http://127.0.0.1:{port}";
        await settingsService.SaveAsync(settings);
        var states = new OnboardingStateService(settingsService);

        var dialog = new RecordingDialog();
        // App and UiServiceLocator are static and shared with the other tests of the "Home"
        // collection. Their previous values go back in finally.
        var previousDialog = UiServiceLocator.Dialog;
        var previousAccess = App.WorkspaceSubscription;
        UiServiceLocator.Dialog = dialog;
        App.WorkspaceSubscription = new WorkspaceSubscriptionAccess(states);
        try
        {
            // Refresh first, so the gate reads the stored state, which has no plan with AI.
            await App.WorkspaceSubscription.RefreshAsync();
            var vm = new AskAiChatViewModel("Acme Salon", new OpenAiChatAssistantService(settingsService), () => { }, () => { });

            await SendAsync(vm, "How do I file form 941?");
            // A refused prompt leaves no message in the history and raises exactly one alert.
            Assert.Empty(vm.Messages);
            Assert.Single(dialog.Alerts);
            Assert.Equal("AskAI is not included in the current plan.", vm.StatusMessage);

            var state = await states.LoadAsync();
            // A pro trial that ends far in the future. It is saved and then refreshed so the gate
            // sees it.
            SubscriptionPayloadMapper.Apply(state, """{"status":"trialing","plan":"pro","trialEndUtc":"2999-01-01T00:00:00Z"}""");
            await states.SaveAsync(state);
            await App.WorkspaceSubscription.RefreshAsync();

            await SendAsync(vm, "How do I file form 941?");
            await SendAsync(vm, "And where do I pay the payroll tax?");

            // Two prompts give user and answer pairs: 2 × 2 = 4 messages. The second answer quotes
            // the first prompt, so the earlier prompt was passed to the relay too.
            Assert.Equal(4, vm.Messages.Count);
            Assert.Equal("For Acme Salon, \"How do I file form 941?\" is handled in: Reports › Form 941.", vm.Messages[1].Content);
            Assert.Contains("Payroll Liabilities › Pay Now", vm.Messages[3].Content);
            Assert.Contains("last: \"How do I file form 941?\"", vm.Messages[3].Content);
            Assert.False(vm.Messages[3].IsUser);

            // Off-topic prompts never leave the app.
            await SendAsync(vm, "What's the weather?");
            // Only the user message is added: 4 + 1 = 5, with no answer.
            Assert.Equal(5, vm.Messages.Count);
            Assert.StartsWith("No answer", vm.StatusMessage);
        }
        finally
        {
            UiServiceLocator.Dialog = previousDialog;
            App.WorkspaceSubscription = previousAccess;
        }
    }

}

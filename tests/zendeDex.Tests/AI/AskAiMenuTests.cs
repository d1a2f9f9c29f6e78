using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using zendeDex.Models.Onboarding;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using zendeDex.Tests.Backup;
using zendeDex.Tests.Company;
using zendeDex.ViewModels;
using zendeDex.ViewModels.AI;
using zendeDex.ViewModels.Compliance;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.AI;

[Collection("Home")]
public class AskAiMenuTests : TempHome, IDisposable
{
    /// <summary>
    /// Stops the program that ProgramWindow.Start launched, then runs the base cleanup of the
    /// temporary home.
    /// </summary>
    void IDisposable.Dispose()
    {
        ProgramWindow.Stop();
        Dispose();
    }

    /// <summary>
    /// Records alert titles only. Confirm always answers false.
    /// </summary>
    private sealed class Alerts : IDialogService
    {
        public List<string> Shown { get; } = new();
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") { Shown.Add(title); return Task.CompletedTask; }
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") => Task.FromResult(false);
    }

    [Fact]
    public async Task The_company_menu_refuses_AskAI_unpaid_and_opens_the_chat_once_the_account_server_says_paid_which_also_answers_it()
    {
        // The program pointed at the account server as the README says; it also answers the chat.
        await using var account = await AccountServerTests.StartAccountServerAsync();
        var services = ProgramWindow.Start();
        var settingsService = services.GetRequiredService<ISettingsService>();
        var api = new OnboardingApiService(settingsService);
        // Registers, then logs in. The token from the login reply authorizes the subscription
        // status calls in SyncAsync.
        await api.RegisterAccountAsync(new AccountRegistrationRequest { Username = "mai", StoreId = "HQ-7", Phone = "(919) 555-0101", Passcode = "2468" });
        var token = System.Text.Json.JsonDocument.Parse(await api.LoginAccountAsync(new AccountLoginRequest { Username = "mai", StoreId = "HQ-7", Passcode = "2468" }))
            .RootElement.GetProperty("token").GetString()!;
        var states = services.GetRequiredService<OnboardingStateService>();
        // Copies the account server's current subscription status into the stored state and
        // refreshes the gate. Each check below then sees the server's latest answer.
        async Task SyncAsync()
        {
            var state = await states.LoadAsync();
            SubscriptionPayloadMapper.Apply(state, await api.GetSubscriptionStatusAsync("HQ-7", token));
            await states.SaveAsync(state);
            await App.WorkspaceSubscription.RefreshAsync();
        }
        var company = await services.GetRequiredService<ICompanyService>().AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Salon", EIN = "12-3456789" });
        // The gates as InitializeAppServicesAsync sets them at start.
        var (previousGate, previousAccess, previousDialog) = (App.FeatureGate, App.WorkspaceSubscription, UiServiceLocator.Dialog);
        // These statics are shared with the other tests of the "Home" collection, so the values
        // saved above are restored in finally.
        App.FeatureGate = services.GetRequiredService<FeatureGateService>();
        App.WorkspaceSubscription = new WorkspaceSubscriptionAccess(states);
        var alerts = new Alerts();
        UiServiceLocator.Dialog = alerts;
        try
        {
            var workspace = new CompanyDetailViewModel(services, new RecordingNavigation(), services.GetRequiredService<ICompanyService>(), states,
                new CompanyComplianceNavigationTarget { CompanyId = company.Id });
            // Waits until the workspace has opened on Home, so that staying on Home after the
            // refusal means something.
            await Until(() => workspace.SelectedModuleKey == "Home", () => workspace.SelectedModuleKey ?? "");

            // The account is not paid yet, so the command must show one alert and leave the module
            // on Home.
            await SyncAsync();
            workspace.OpenAskAiAssistantCommand.Execute(null);
            await Until(() => alerts.Shown.Count == 1, () => "no alert");
            Assert.Equal("Home", workspace.SelectedModuleKey);

            // Changes the running server's record, then syncs again, so the gate changes without a
            // restart.
            account.Store.MarkPaid("HQ-7", "pro", DateTime.UtcNow.AddMonths(1));
            await SyncAsync();
            workspace.OpenAskAiAssistantCommand.Execute(null);
            await Until(() => workspace.CurrentCompanyModuleViewModel is AskAiChatViewModel, () => workspace.SelectedModuleKey ?? "");
            var chat = (AskAiChatViewModel)workspace.CurrentCompanyModuleViewModel!;
            chat.CurrentPrompt = "How do I file form 941?";
            chat.SendMessageCommand.Execute(null);
            // The user prompt plus the relay's answer make 2 messages.
            await Until(() => chat.Messages.Count == 2, () => chat.StatusMessage);
            Assert.Equal("For Acme Salon, \"How do I file form 941?\" is handled in: Reports › Form 941.", chat.Messages[1].Content);
        }
        finally
        {
            (App.FeatureGate, App.WorkspaceSubscription, UiServiceLocator.Dialog) = (previousGate, previousAccess, previousDialog);
        }
    }
}

using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using zendeDex.Models.Onboarding;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Scheduler;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Settings;
using zendeDex.Views.Maui;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Tax;

/// <summary>Liability reminders through the account server's stand-in: the settings' test send and credits, and the daily run at start.</summary>
[Collection("Home")]
public class ReminderTests : TempHome
{
    [Fact]
    public async Task Settings_test_reminder_is_mailed_and_says_texts_have_no_credit_then_the_daily_run_mails_the_coming_deposits_once()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        var api = new OnboardingApiService(new SettingsService());
        await api.RegisterAccountAsync(new AccountRegistrationRequest { Username = "mai", StoreId = "HQ-7", Phone = "9195550101", Passcode = "2468" });
        var login = await api.LoginAccountAsync(new AccountLoginRequest { Username = "mai", StoreId = "HQ-7", Passcode = "2468" });
        using var program = new ProgramWindow();
        // Built as the shell's Settings command has the navigation service build it, before the sign-in is kept.
        var settings = ActivatorUtilities.CreateInstance<SettingsViewModel>(program.Services);
        var view = new SettingsPageView { BindingContext = settings };
        // The radio button is found by its label, and Single fails if no label or more than one
        // matches. Checking it through the view shows that the binding, not a direct property set,
        // moves the scope.
        view.GetVisualTreeDescendants().OfType<RadioButton>().Single(r => Equals(r.Content, AppResources.Settings_AutoBackup_Scope_FullEnvironment)).IsChecked = true;
        Assert.True(settings.AutoBackupIsFullEnvironmentScope);
        var states = program.Services.GetRequiredService<OnboardingStateService>();
        var state = await states.LoadAsync();
        (state.StoreId, state.AuthToken) = ("HQ-7", JsonDocument.Parse(login).RootElement.GetProperty("token").GetString());
        await states.SaveAsync(state);

        ViewButtons.For(view, settings.RefreshSmsCreditCommand).Command.Execute(null);
        // The summary stays empty until the refresh returns, so a non-empty summary means the
        // server answered.
        await Until(() => settings.SmsCreditUsageSummary.Length > 0, () => "no credit summary");
        // A newly registered account has no purchased credits, so every count is zero.
        Assert.Equal("0 credits left (0 purchased, 0 sent)", settings.SmsCreditUsageSummary);
        settings.RemindersEnabled = true;
        settings.RemindersSmsEnabled = true;
        settings.RemindersEmailEnabled = true;
        settings.RemindersPhone = "919-555-0101";
        settings.RemindersEmail = "owner@acme.test";
        // The field takes 45, but the save stores 30 (checked below), so the lead days are held to
        // 30 at most.
        settings.RemindersLeadDays = "45";
        ViewButtons.For(view, settings.SaveRemindersCommand).Command.Execute(null);
        await Until(() => settings.RemindersStatus == AppResources.LiabilityReminders_StatusSaved, () => settings.RemindersStatus);
        Assert.Equal(30, (await states.LoadAsync()).LiabilityReminders.LeadDays);
        ViewButtons.For(view, settings.SendTestReminderCommand).Command.Execute(null);
        await Until(() => settings.RemindersStatus.StartsWith("Test sent"), () => settings.RemindersStatus);
        // The SMS send fails with out_of_credit because the account has zero credits, while the
        // email still goes out. The expected text contains two spaces before "You are", which must
        // match exactly.
        Assert.Equal("Test sent. SMS: failed (out_of_credit). Email: sent.  You are out of SMS credits, so text reminders cannot be sent. Buy more credits?", settings.RemindersStatus);
        Assert.Contains(server.Store.Messages, m => m.Channel == "email" && m.To == "owner@acme.test");
        // The page's tools open the tax table update and the data maintenance windows.
        ViewButtons.For(view, settings.OpenTaxUpdateCommand).Command.Execute(null);
        await program.ModalAsync<TaxUpdateViewModel>();
        ViewButtons.For(view, settings.OpenDataMaintenanceCommand).Command.Execute(null);
        await program.ModalAsync<DataMaintenanceViewModel>();

        // The daily run the start makes: today's $100,000+ payday makes a next-day deposit due within the lead days.
        var world = new TaxWorld();
        await program.AddCompanyAsync(world.Company);
        // Two paychecks of 200,000 on today's date put the payday well past the 100,000 that the
        // comment above relies on.
        await world.PostPaychecksAsync(DateTime.Today, 200_000m, 200_000m);
        await ActivatorUtilities.CreateInstance<DailyReminderScheduler>(program.Services).RunIfDueAsync(DateTime.Today);
        Assert.True(await world.Reminders.GetActiveAlertCountAsync(world.CompanyId) > 0);
        // The dispatcher is one of the statics wired by ProgramWindow's start, so it is set here.
        Assert.True(await App.LiabilityReminderDispatcher!.DispatchAsync() > 0);
        Assert.Contains(server.Store.Messages, m => m.Channel == "email" && m.Text.StartsWith("Payroll tax reminder: Acme Salon"));
        // A second dispatch sends nothing, so alerts already mailed are not mailed again.
        Assert.Equal(0, await App.LiabilityReminderDispatcher.DispatchAsync());
    }
}

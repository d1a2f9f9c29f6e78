using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using zendeDex.Bootstrap;
using zendeDex.Models.Onboarding;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Security;
using zendeDex.Services.Subscription;
using zendeDex.Services.Sync;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Accountant;
using zendeDex.ViewModels.Billing;
using zendeDex.ViewModels.Landing;
using zendeDex.ViewModels.Onboarding;
using zendeDex.ViewModels.Settings;
using zendeDex.ViewModels.Subscription;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Start;

/// <summary>
/// The shell's own jobs, with the main window view model and the navigation service taken from the
/// program's service registration and attached the way StartApplicationShell attaches them.
/// </summary>
[Collection("Home")]
public class ShellJobTests : TempHome, IDisposable
{
    private sealed class Answers : IDialogService, IAppLifecycleService
    {
        public List<string> Alerts { get; } = new();
        public List<string> Questions { get; } = new();
        public bool ShutDown { get; private set; }
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") { Alerts.Add(message); return Task.CompletedTask; }
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") { Questions.Add(message); return Task.FromResult(true); }
        public void ShutdownApplication() => ShutDown = true;
        public void RestartApplication() { }
    }

    static ShellJobTests() => InlineMainThread.Use();

    private readonly IDialogService _previousDialog = UiServiceLocator.Dialog;
    private readonly Answers _answers = new();
    private readonly ServiceProvider _services;
    private readonly NavigationService _navigation;
    private readonly MainWindowViewModel _main;

    public ShellJobTests()
    {
        _services = new ServiceCollection().AddPayrollCoreServices().AddPayrollNavigationServices().BuildServiceProvider();
        AppServiceStaticsBootstrap.Wire(_services);
        App.FeatureGate = _services.GetRequiredService<FeatureGateService>();
        UiServiceLocator.Dialog = _answers;
        UiServiceLocator.Lifecycle = _answers;
        _navigation = _services.GetRequiredService<NavigationService>();
        _main = _services.GetRequiredService<MainWindowViewModel>();
        _navigation.AttachMain(_main);
        App.Navigation = _navigation;
    }

    void IDisposable.Dispose()
    {
        UiServiceLocator.Dialog = _previousDialog;
        UiServiceLocator.Lifecycle = null!;
        App.Navigation = null!;
        App.FeatureGate = null!;
        _services.Dispose();
        Dispose();
    }

    private async Task<OnboardingState> SignInAsync(string storeId)
    {
        var api = _services.GetRequiredService<IOnboardingApiService>();
        await api.RegisterAccountAsync(new AccountRegistrationRequest { Username = "mai", StoreId = storeId, Phone = "7045550177", Passcode = "2468" });
        var reply = await api.LoginAccountAsync(new AccountLoginRequest { Username = "mai", StoreId = storeId, Passcode = "2468" });
        var states = _services.GetRequiredService<OnboardingStateService>();
        var state = await states.LoadAsync();
        state.StoreId = storeId;
        state.AccountFullName = "mai";
        state.AuthToken = System.Text.Json.JsonDocument.Parse(reply).RootElement.GetProperty("token").GetString()!;
        await states.SaveAsync(state);
        return state;
    }

    [Fact]
    public async Task The_company_list_page_offers_first_company_setup_whose_scan_attaches_a_database_found_here_then_sets_the_passcode()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        await SignInAsync("PC-1");
        App.Services = _services;
        var app = new App(_services);
        Microsoft.Maui.Controls.Application.Current = app;
        var window = (Microsoft.Maui.Controls.Window)((Microsoft.Maui.IApplication)app).CreateWindow(null);
        var orphanId = Guid.NewGuid();
        await using (new zendeDex.Database.CompanyDbContextFactory().CreateDbContext(orphanId)) { }
        _navigation.NavigateTo<CompanyListViewModel>();
        var list = Assert.IsType<CompanyListViewModel>(_main.CurrentViewModel);
        var view = new zendeDex.Views.Maui.CompanyListPageView { BindingContext = list };

        // No company yet: the first-company prompt; its scan attaches the database found on this machine.
        var prompt = await zendeDex.Tests.Backup.ProgramWindow.ModalAsync<zendeDex.ViewModels.AccountSetup.FirstCompanySetupViewModel>();
        prompt.DontShowAgain = true;
        prompt.ScanDeviceCommand.Execute(null);
        var scan = await zendeDex.Tests.Backup.ProgramWindow.ModalAsync<zendeDex.ViewModels.AccountSetup.DiscoverLocalCompaniesViewModel>();
        await Until(() => scan.Candidates.Count == 1, () => scan.StatusMessage);
        scan.AttachCommand.Execute(scan.Candidates[0]);
        await Until(() => scan.Candidates.Count == 0, () => scan.StatusMessage);
        scan.CloseCommand.Execute(null);
        await Until(() => list.Companies.Any(row => row.Company.Id == orphanId), () => scan.StatusMessage);
        Assert.True((await _services.GetRequiredService<ISettingsService>().LoadAsync()).FirstCompanySetupDismissedByStore["PC-1"]);

        list.SetPasscodeFromBannerCommand.Execute(null);
        var setup = await zendeDex.Tests.Backup.ProgramWindow.ModalAsync<zendeDex.ViewModels.Auth.PasscodeSetupViewModel>();
        setup.NewPasscode = setup.ConfirmPasscode = "8642";
        setup.SaveCommand.Execute(null);
        var states = _services.GetRequiredService<OnboardingStateService>();
        await Until(() => window.Navigation.ModalStack.Count == 0 && states.LoadAsync().Result.LastLoginMethod == "passcode", () => setup.StatusMessage);
        Assert.Contains("\"token\"", await _services.GetRequiredService<IOnboardingApiService>().LoginAccountAsync(new AccountLoginRequest { Username = "mai", StoreId = "PC-1", Passcode = "8642" }));

        // Don't ask again drops the suggestion to set a passcode for good.
        var suggested = await states.LoadAsync();
        suggested.SuggestPasscodeReset = true;
        await states.SaveAsync(suggested);
        ViewButtons.For(view, list.DontAskPasscodeAgainCommand).Command.Execute(null);
        await Until(() => !states.LoadAsync().Result.SuggestPasscodeReset, () => "still suggested");
    }

    /// <summary>The app's window showing the shell as the start shows it: each screen navigated to gets its page there.</summary>
    private Microsoft.Maui.Controls.Window ShowShell()
    {
        App.Services = _services;
        var app = new App(_services);
        Microsoft.Maui.Controls.Application.Current = app;
        var window = (Microsoft.Maui.Controls.Window)((Microsoft.Maui.IApplication)app).CreateWindow(null);
        window.Page = _services.GetRequiredService<ShellHostPage>();
        return window;
    }

    [Fact]
    public async Task The_company_list_shown_again_lists_the_companies_added_and_deleted_meanwhile()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        await SignInAsync("CL-1");
        var window = ShowShell();
        _navigation.NavigateTo<CompanyListViewModel>();
        var list = (CompanyListViewModel)_main.CurrentViewModel!;
        // No company yet: the first-company prompt opens (and is left open).
        await zendeDex.Tests.Backup.ProgramWindow.ModalAsync<zendeDex.ViewModels.AccountSetup.FirstCompanySetupViewModel>();
        _main.SetupGuideCommand.Execute(null);
        foreach (var (name, ein) in new[] { ("Birch Lane Nails LLC", "12-3457701"), ("Cedar Nails LLC", "12-3457702"), ("Maple Spa LLC", "12-3457703") })
            await _services.GetRequiredService<ICompanyService>().AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = name, EIN = ein, IsActive = true });

        _main.MainCommand.Execute(null);
        await Until(() => _main.CurrentViewModel == list && list.Companies.Count == 3, () => $"{list.Companies.Count} rows");
        list.OpenCompanyCardCommand.Execute(list.Companies[0]);
        await Until(() => _main.CurrentViewModel is zendeDex.ViewModels.CompanyProfiles.CompanyCardViewModel, () => list.Companies[0].InlineStatusMessage);
        ((zendeDex.ViewModels.CompanyProfiles.CompanyCardViewModel)_main.CurrentViewModel!).DeleteCompanyCommand.Execute(null);
        await Until(() => _main.CurrentViewModel == list && list.Companies.Count == 2, () => $"{list.Companies.Count} rows");
        // Shown with its companies, the list offered no second first-company prompt.
        Assert.Single(window.Navigation.ModalStack);
    }

    [Fact]
    public async Task One_press_of_scan_on_a_company_list_visited_before_opens_one_scan_window()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        await SignInAsync("SC-1");
        var settings = _services.GetRequiredService<ISettingsService>();
        var saved = await settings.LoadAsync();
        saved.FirstCompanySetupDismissedByStore["SC-1"] = true;
        await settings.SaveAsync(saved);
        var window = ShowShell();
        for (var visit = 0; visit < 3; visit++)
        {
            _navigation.NavigateTo<CompanyListViewModel>();
            _main.SetupGuideCommand.Execute(null);
        }

        _navigation.NavigateTo<CompanyListViewModel>();
        var page = ((ShellHostPage)window.Page!).CurrentView!;
        ViewButtons.For(page, ((CompanyListViewModel)_main.CurrentViewModel!).ScanLocalCompaniesCommand).Command.Execute(null);
        await zendeDex.Tests.Backup.ProgramWindow.ModalAsync<zendeDex.ViewModels.AccountSetup.DiscoverLocalCompaniesViewModel>();
        Assert.Single(window.Navigation.ModalStack);
    }

    [Fact]
    public async Task The_update_gate_shows_the_manifest_message_then_routes_a_new_user_to_landing()
    {
        var port = Loopback.FreePort();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        _ = Task.Run(async () =>
        {
            var context = await http.GetContextAsync();
            var body = """{"version":"999.0.0","downloadUrl":"http://127.0.0.1/dl","message":"Version 999 is ready."}"""u8.ToArray();
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        });
        var settings = _services.GetRequiredService<ISettingsService>();
        var saved = await settings.LoadAsync();
        saved.SideloadUpdateManifestUrl = $"http://127.0.0.1:{port}/manifest.json";
        await settings.SaveAsync(saved);

        _navigation.NavigateTo<StartupUpdateGateViewModel>();
        var gate = Assert.IsType<StartupUpdateGateViewModel>(_main.CurrentViewModel);

        await Until(() => _main.CurrentViewModel is LandingPageViewModel, () => gate.StatusLine);
        Assert.Equal("Version 999 is ready.", gate.StatusLine);
        Assert.False(gate.CanSkip);
    }

    [Fact]
    public async Task Vietnamese_chosen_on_the_landing_page_shows_landing_company_list_and_payroll_texts_in_Vietnamese_until_English_is_chosen()
    {
        _navigation.NavigateTo<LandingPageViewModel>();
        var landing = Assert.IsType<LandingPageViewModel>(_main.CurrentViewModel);
        try
        {
            landing.LanguagePickerIndex = 1;
            await Until(() => landing.IntroLine == "Chạy bảng lương, nộp thuế và quản lý sổ sách tại một nơi.", () => landing.IntroLine);
            Assert.Equal("vi-VN", (await _services.GetRequiredService<ISettingsService>().LoadAsync()).PreferredLanguage);

            await using var server = await AccountServerTests.StartAccountServerAsync();
            await SignInAsync("PC-9");
            _navigation.NavigateTo<CompanyListViewModel>();
            Assert.Equal("Công ty", Assert.IsType<CompanyListViewModel>(_main.CurrentViewModel).PageTitle);
            Assert.Equal("Nâng cao", new zendeDex.Views.Maui.Modules.RunPayrollModuleView().FindByName<Microsoft.Maui.Controls.Button>("AdvancedModeButton").Text);
        }
        finally
        {
            landing.LanguagePickerIndex = 0;
        }
        await Until(() => landing.IntroLine == "Run payroll, file taxes and keep your books in one place.", () => landing.IntroLine);
    }

    [Fact]
    public async Task Switch_account_and_exit_end_the_session_and_release_the_record_locks()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        await SignInAsync("SW-1");
        var companyId = Guid.NewGuid();
        Assert.True((await App.LockService.AcquireLockAsync(companyId, "Employee", "e-1")).Granted);

        _main.SwitchAccountCommand.Execute(null);
        await Until(() => _main.CurrentViewModel is LoginViewModel, () => _main.CurrentViewModel?.GetType().Name ?? "nothing");
        var state = await _services.GetRequiredService<OnboardingStateService>().LoadAsync();
        Assert.True(string.IsNullOrEmpty(state.AuthToken));
        Assert.False(App.LockService.CanEdit(companyId, "Employee", "e-1"));
        Assert.Equal(string.Empty, _main.CurrentAccountSummary);

        Assert.True((await App.LockService.AcquireLockAsync(companyId, "Employee", "e-2")).Granted);
        _main.ExitAppCommand.Execute(null);
        await Until(() => _answers.ShutDown, () => "still running");
        Assert.False(App.LockService.CanEdit(companyId, "Employee", "e-2"));
    }

    [Fact]
    public async Task Refreshing_package_status_shows_the_unpaid_banner_and_the_billing_portal_opens_bridged()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        var state = await SignInAsync("PK-1");

        _main.RefreshSubscriptionStatusCommand.Execute(null);
        await Until(() => _answers.Alerts.Count > 0, () => _main.SubscriptionStatusNotice);
        var refreshed = await _services.GetRequiredService<OnboardingStateService>().LoadAsync();
        Assert.Equal("expired", refreshed.Subscription.Status);
        Assert.Equal(SubscriptionPayloadMapper.BuildRefreshSummary(refreshed.Subscription), _main.SubscriptionStatusNotice);
        Assert.False(_main.CanAccessPayroll);

        _main.OpenBillingPortalCommand.Execute(null);
        await Until(() => _main.CurrentViewModel is BillingPortalViewModel, () => _main.SubscriptionStatusNotice);
        var portal = (BillingPortalViewModel)_main.CurrentViewModel!;
        Assert.Contains("/auth/bridge?token=" + Uri.EscapeDataString(state.AuthToken), portal.PortalUrl);
        portal.BackToDashboardCommand.Execute(null);
        Assert.IsType<CompanyListViewModel>(_main.CurrentViewModel);
    }

    [Fact]
    public async Task A_chosen_plan_starts_its_trial_and_store_setup_adds_the_store_and_station()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        await SignInAsync("ST-1");
        _navigation.NavigateTo<StoreSetupViewModel>();
        ((StoreSetupViewModel)_main.CurrentViewModel!).BackCommand.Execute(null);
        var plans = Assert.IsType<SubscriptionSelectionViewModel>(_main.CurrentViewModel);
        plans.SelectedPlan = plans.Plans.Single(p => p.Tier == SubscriptionTier.Growth);

        plans.ContinueCommand.Execute(null);
        await Until(() => _main.CurrentViewModel is StoreSetupViewModel, () => plans.StatusMessage);
        var states = _services.GetRequiredService<OnboardingStateService>();
        Assert.Equal(SubscriptionTier.Growth, (await states.LoadAsync()).Subscription.Tier);

        var store = (StoreSetupViewModel)_main.CurrentViewModel!;
        await Until(() => store.StoreCode == "ST-1", () => store.StoreCode);
        store.StoreName = "Lotus Nails";
        store.ContinueCommand.Execute(null);
        await Until(() => _main.CurrentViewModel is CompanyListViewModel, () => store.StatusMessage);
        Assert.True((await states.LoadAsync()).Completed);
        // Behind the gate: the chosen trial is not confirmed by the account server.
        Assert.False(await App.FeatureGate.CanAccessPayrollAsync());
    }

    [Fact]
    public async Task Settings_save_theme_font_size_and_integration_keys_and_turning_the_relay_on_wipes_e_file_credentials()
    {
        Microsoft.Maui.Controls.Application.Current ??= new App(_services);
        // Wire makes the vault once per process; other screen tests set it back to null.
        App.CredentialVaultService ??= new CredentialVaultService(new zendeDex.Services.EFile.Compliance.EFileComplianceLogger());
        var vault = Directory.CreateDirectory(Path.Combine(CredentialVaultService.VaultDirectory, "workspace")).FullName;
        File.WriteAllText(Path.Combine(vault, "irs.vault"), "sealed");
        _main.SettingsCommand.Execute(null);
        var settings = Assert.IsType<SettingsViewModel>(_main.CurrentViewModel);
        var fontScales = _services.GetRequiredService<IUiFontScaleService>();
        // The load ends with the role preview (an accountant may run bulk actions); edits before that would be overwritten.
        await Until(() => settings.PermissionPreviewRows[1].IsAllowed, () => settings.Theme);

        settings.ThemePickerIndex = 1;
        settings.FontScalePickerIndex = fontScales.Presets.Count - 1;
        // The integration URLs and keys are typed into the page's fields.
        var page = new zendeDex.Views.Maui.SettingsPageView { BindingContext = settings };
        T Field<T>(string label) where T : Microsoft.Maui.Controls.View => page.GetVisualTreeDescendants().OfType<Microsoft.Maui.Controls.Layout>()
            .First(l => l.Children.OfType<Microsoft.Maui.Controls.Label>().Any(x => x.Text == label)).GetVisualTreeDescendants().OfType<T>().Single();
        Field<Microsoft.Maui.Controls.CheckBox>(zendeDex.Resources.Strings.AppResources.Settings_ManagedFiling_UseRelay).IsChecked = true;
        Field<Microsoft.Maui.Controls.Entry>(zendeDex.Resources.Strings.AppResources.Settings_ManagedFiling_BaseUrlLabel).Text = " http://127.0.0.1:5071 ";
        Field<Microsoft.Maui.Controls.Entry>(zendeDex.Resources.Strings.AppResources.Settings_ManagedFiling_ApiKeyLabel).Text = "relay-key";
        Field<Microsoft.Maui.Controls.Entry>(zendeDex.Resources.Strings.AppResources.Settings_AskAi_PosApiUrlLabel).Text = "http://127.0.0.1:5089";
        ViewButtons.For(page, settings.SaveCommand).Command.Execute(null);

        await Until(() => settings.StatusMessage.Length > 0, () => "not saved");
        Assert.Contains("1 local credential file", settings.StatusMessage);
        Assert.False(File.Exists(Path.Combine(vault, "irs.vault")));
        var saved = await new SettingsService().LoadAsync();
        Assert.Equal(("Dark", fontScales.Presets[^1], "http://127.0.0.1:5071", "relay-key", "http://127.0.0.1:5089"),
            (saved.Theme, saved.UiFontScale, saved.ManagedEFileApiBaseUrl, saved.ManagedEFileApiKey, saved.AskAiPosApiBaseUrl));
        Assert.Equal(Microsoft.Maui.ApplicationModel.AppTheme.Dark, Microsoft.Maui.Controls.Application.Current!.UserAppTheme);
        Assert.Equal(fontScales.Presets[^1], fontScales.CurrentPreset);

        ViewButtons.For(page, settings.OpenEFilePayrollGuideCommand).Command.Execute(null);
        Assert.IsType<EFilePayrollGuideViewModel>(_main.CurrentViewModel);
    }

    [Fact]
    public async Task Settings_save_whose_snapshot_cannot_read_a_damaged_settings_file_says_the_save_failed()
    {
        Microsoft.Maui.Controls.Application.Current ??= new App(_services);
        var factory = TestDatabases.CreateAppFactory();
        App.SnapshotService = new zendeDex.Services.Versioning.SnapshotService(factory, new zendeDex.Database.CompanyDbContextFactory(),
            new SettingsService(), new zendeDex.Services.Recovery.RecoveryLogService(factory), new CompanyService(factory));
        try
        {
            _main.SettingsCommand.Execute(null);
            var settings = Assert.IsType<SettingsViewModel>(_main.CurrentViewModel);
            await Until(() => settings.PermissionPreviewRows[1].IsAllowed, () => settings.Theme);

            // A settings file cut short mid-write: the snapshot before the save cannot read it.
            File.WriteAllText(SettingsService.GetSettingsFilePath(), "{ \"Theme\": ");
            settings.SaveCommand.Execute(null);

            await Until(() => settings.StatusMessage.Length > 0, () => "no status");
            Assert.StartsWith("Save failed: ", settings.StatusMessage);
        }
        finally
        {
            App.SnapshotService = null;
        }
    }

    [Fact]
    public async Task Manage_devices_from_settings_lists_the_store_devices_and_deactivates_another_one_which_it_can_reactivate()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        var state = await SignInAsync("DV-1");
        var api = _services.GetRequiredService<IOnboardingApiService>();
        foreach (var device in new[] { "office", "till" })
            await api.RegisterDeviceAsync(new DeviceRegistrationRequest { DeviceId = device, StoreId = "DV-1" }, state.AuthToken);
        var states = _services.GetRequiredService<OnboardingStateService>();
        state = await states.LoadAsync();
        state.DeviceId = "office";
        await states.SaveAsync(state);

        _main.SettingsCommand.Execute(null);
        ((SettingsViewModel)_main.CurrentViewModel!).OpenManageDevicesCommand.Execute(null);
        var devices = Assert.IsType<ManageDevicesViewModel>(_main.CurrentViewModel);
        await Until(() => devices.Devices.Count == 2 && devices.IsNotBusy, () => devices.StatusMessage);
        Assert.True(devices.Devices.Single(d => d.DeviceId == "office").IsThisDevice);

        var till = devices.Devices.Single(d => d.DeviceId == "till");
        till.RemoveCommand.Execute(null);
        await Until(() => till.Status != "active", () => devices.StatusMessage);
        Assert.Equal("revoked", (await api.SendDeviceHeartbeatAsync(state.AuthToken, "till")).Status);
        Assert.True((await api.SendDeviceHeartbeatAsync(state.AuthToken, "office")).Success);

        // The deactivated row offers Reactivate and Delete.
        Assert.True(till.DeleteCommand.CanExecute(null));
        till.ReactivateCommand.Execute(null);
        await Until(() => till.Status == "active", () => devices.StatusMessage);
    }

    [Fact]
    public async Task Renaming_a_device_while_a_dialog_is_open_asks_the_new_name_on_the_dialog_and_renames_it()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        var state = await SignInAsync("RN-1");
        var api = _services.GetRequiredService<IOnboardingApiService>();
        await api.RegisterDeviceAsync(new DeviceRegistrationRequest { DeviceId = "till", MachineName = "Front till", StoreId = "RN-1" }, state.AuthToken);
        App.Services = _services;
        var app = new App(_services);
        Microsoft.Maui.Controls.Application.Current = app;
        var window = (Microsoft.Maui.Controls.Window)((Microsoft.Maui.IApplication)app).CreateWindow(null);
        // No company yet: the company list opens the first-company prompt (a NavigationPage on the window's modal stack).
        _navigation.NavigateTo<CompanyListViewModel>();
        _ = new zendeDex.Views.Maui.CompanyListPageView { BindingContext = _main.CurrentViewModel };
        await zendeDex.Tests.Backup.ProgramWindow.ModalAsync<zendeDex.ViewModels.AccountSetup.FirstCompanySetupViewModel>();
        var dialog = ((Microsoft.Maui.Controls.NavigationPage)window.Navigation.ModalStack[^1]).CurrentPage;
        var askedOn = new List<Microsoft.Maui.Controls.Page>();
        new PromptAnswers((page, _) => { askedOn.Add(page); return "Back office"; }).Attach(window, dialog);

        _main.SettingsCommand.Execute(null);
        ((SettingsViewModel)_main.CurrentViewModel!).OpenManageDevicesCommand.Execute(null);
        var devices = Assert.IsType<ManageDevicesViewModel>(_main.CurrentViewModel);
        await Until(() => devices.Devices.Count == 1 && devices.IsNotBusy, () => devices.StatusMessage);
        var till = devices.Devices[0];
        // Pressed off the test's thread: a rename that never returns must fail the wait below, not hang the run.
        _ = Task.Run(() => till.RenameCommand.Execute(null));
        await Until(() => till.MachineName == "Back office", () => "still named " + till.MachineName);
        Assert.Same(dialog, Assert.Single(askedOn));
        Assert.Equal("Back office", (await api.GetDevicesAsync(state.AuthToken, "office")).Devices.Single().MachineName);
    }

    [Fact]
    public async Task The_heartbeat_offers_the_device_list_for_a_new_device_and_a_deactivated_device_leaves_the_workspace_for_it()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        var state = await SignInAsync("HB-1");
        var api = _services.GetRequiredService<IOnboardingApiService>();
        await api.RegisterDeviceAsync(new DeviceRegistrationRequest { DeviceId = "office", StoreId = "HB-1" }, state.AuthToken);
        var states = _services.GetRequiredService<OnboardingStateService>();
        state = await states.LoadAsync();
        (state.DeviceId, state.Completed, state.LastLoginMethod) = ("office", true, "passcode");
        await states.SaveAsync(state);
        await api.RegisterDeviceAsync(new DeviceRegistrationRequest { DeviceId = "till", MachineName = "Front till", StoreId = "HB-1" }, state.AuthToken);
        // The start's own wiring (InitializeAppServicesAsync), without its tax-table and reminder runs.
        App.Services = _services;
        typeof(ServiceRegistrationExtensions).GetMethod("RegisterDeviceHeartbeatHandlers", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(null, [_services]);
        var heartbeat = _services.GetRequiredService<DeviceHeartbeatService>();

        heartbeat.Start();
        await Until(() => _main.CurrentViewModel is ManageDevicesViewModel, () => string.Join("|", _answers.Questions));
        Assert.Contains("Front till", Assert.Single(_answers.Questions));

        _navigation.NavigateTo<CompanyListViewModel>();
        var companyId = Guid.NewGuid();
        Assert.True((await App.LockService.AcquireLockAsync(companyId, "Employee", "e-1")).Granted);
        await api.DeactivateDeviceAsync(state.AuthToken, "office");
        // The next beat now rather than in two minutes: a second Start while running sends none.
        heartbeat.Stop();
        heartbeat.Start();
        await Until(() => _main.CurrentViewModel is ManageDevicesViewModel && _main.RequiresWorkstationActivation, () => string.Join("|", _answers.Alerts));
        Assert.Equal(zendeDex.Resources.Strings.AppResources.ManageDevices_RemoteDeactivatedBody, Assert.Single(_answers.Alerts));
        Assert.False(App.LockService.CanEdit(companyId, "Employee", "e-1"));
        // The device's registration ends here; its sign-in stays, so its owner can reactivate it.
        Assert.Equal((state.AuthToken, false), ((await states.LoadAsync()).AuthToken, (await states.LoadAsync()).Completed));
    }

    [Fact]
    public async Task Forgot_passcode_looks_up_the_phone_s_accounts_and_signs_in_to_the_chosen_one_with_the_texted_code()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        var api = _services.GetRequiredService<IOnboardingApiService>();
        foreach (var store in new[] { "FP-1", "FP-2" })
            await api.RegisterAccountAsync(new AccountRegistrationRequest { Username = "an", StoreId = store, Phone = "919-555-0103", Passcode = "1357" });
        _navigation.NavigateTo<LoginViewModel>();
        ((LoginViewModel)_main.CurrentViewModel!).ForgotPasscodeCommand.Execute(null);
        var forgot = Assert.IsType<ForgotPasscodeViewModel>(_main.CurrentViewModel);

        forgot.Phone = "919 555 0103";
        await Until(() => forgot.ShowAccountPicker && forgot.StoreOptions.Count == 2, () => forgot.StatusMessage);
        forgot.SelectedStoreOption = forgot.StoreOptions.Single(o => o.StoreId == "FP-2");
        forgot.SendOtpCommand.Execute(null);
        await Until(() => forgot.IsOtpSent, () => forgot.StatusMessage);
        forgot.OtpCode = AccountServerTests.LastCodeSentTo(server.Store, "919-555-0103");
        forgot.VerifyOtpCommand.Execute(null);

        await Until(() => _main.CurrentViewModel is CompanyListViewModel { ShowPasscodeSetupBanner: true }, () => forgot.StatusMessage);
        var state = await _services.GetRequiredService<OnboardingStateService>().LoadAsync();
        Assert.Equal(("FP-2", "an", "otp"), (state.StoreId, state.AccountFullName, state.LastLoginMethod));
        var devices = await api.GetDevicesAsync(state.AuthToken, state.DeviceId);
        Assert.True(Assert.Single(devices.Devices).IsThisDevice);
    }

    [Fact]
    public async Task Signing_in_with_the_texted_code_on_the_login_page_shows_the_set_passcode_banner_on_the_company_list()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        await _services.GetRequiredService<IOnboardingApiService>().RegisterAccountAsync(
            new AccountRegistrationRequest { Username = "an", StoreId = "OT-1", Phone = "919-555-0104", Passcode = "1357" });
        _navigation.NavigateTo<LoginViewModel>();
        var login = Assert.IsType<LoginViewModel>(_main.CurrentViewModel);
        login.SelectOtpModeCommand.Execute(null);
        (login.Username, login.StoreId, login.Phone) = ("an", "OT-1", "919 555 0104");
        login.SendOtpCommand.Execute(null);
        await Until(() => login.IsOtpSent, () => login.StatusMessage);
        login.OtpCode = AccountServerTests.LastCodeSentTo(server.Store, "919-555-0104");
        login.LoginCommand.Execute(null);

        await Until(() => _main.CurrentViewModel is CompanyListViewModel { ShowPasscodeSetupBanner: true }, () => login.StatusMessage);
    }

    [Fact]
    public void The_setup_guide_shows_the_payroll_guide_copies_it_and_goes_back_to_the_company_list()
    {
        _main.SetupGuideCommand.Execute(null);
        var guide = Assert.IsType<EFilePayrollGuideViewModel>(_main.CurrentViewModel);
        Assert.Equal(zendeDex.Services.Documentation.EFilePayrollGuideContentLoader.LoadHtml(), guide.HtmlContent);
        Assert.Contains("<h1>E-file payroll guide</h1>", guide.HtmlContent);
        Assert.Equal(zendeDex.Resources.Strings.AppResources.EFilePayrollGuide_BackToCompanyList, guide.BackButtonCaption);

        guide.CopyHtmlCommand.Execute(null);
        Assert.Equal(zendeDex.Resources.Strings.AppResources.EFilePayrollGuide_CopyHtmlDone, guide.StatusMessage);
        guide.BackCommand.Execute(null);
        Assert.IsType<CompanyListViewModel>(_main.CurrentViewModel);
    }

    [Fact]
    public async Task The_client_console_is_refused_on_the_unpaid_plan_and_queues_a_bulk_941_once_the_account_server_says_paid()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        await SignInAsync("CC-1");
        var company = await _services.GetRequiredService<ICompanyService>().AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme", EIN = "12-3456789", IsActive = true });
        _main.RefreshSubscriptionStatusCommand.Execute(null);
        await Until(() => _answers.Alerts.Count == 1, () => _main.SubscriptionStatusNotice);

        _main.AccountantConsoleCommand.Execute(null);
        await Until(() => _main.CurrentViewModel is BillingPortalViewModel, () => _main.CurrentViewModel?.GetType().Name ?? "nothing");
        Assert.False(string.IsNullOrEmpty(_main.UpgradeNotice));

        server.Store.MarkPaid("CC-1", "growth", DateTime.UtcNow.AddMonths(1));
        _main.RefreshSubscriptionStatusCommand.Execute(null);
        await Until(() => _answers.Alerts.Count == 2 && _main.CanAccessAccounting, () => _main.SubscriptionStatusNotice);
        _main.AccountantConsoleCommand.Execute(null);
        await Until(() => _main.CurrentViewModel is ClientConsoleViewModel, () => _main.CurrentViewModel?.GetType().Name ?? "nothing");
        var console = (ClientConsoleViewModel)_main.CurrentViewModel!;
        await Until(() => console.Companies.Count == 1 && !console.IsBusy, () => console.StatusMessage);

        console.Companies[0].IsSelected = true;
        console.File941ForSelectedCommand.Execute(null);
        await Until(() => console.BulkActionHistory.Count == 1, () => console.StatusMessage);
        Assert.Equal((company.Id, "Queued (Stub)"), (console.BulkActionHistory[0].CompanyId, console.BulkActionHistory[0].Status));
    }
}

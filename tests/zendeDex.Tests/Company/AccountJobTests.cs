using zendeDex.Models.Onboarding;
using zendeDex.Services;
using zendeDex.Services.Localization;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;
using zendeDex.Services.Ui;
using zendeDex.ViewModels;
using zendeDex.ViewModels.Onboarding;

namespace zendeDex.Tests.Company;

/// <summary>
/// Register with a texted code and sign in with store ID + passcode, each through its view model
/// the way the window runs it, against the account stand-in.
/// </summary>
[Collection("Home")]
public class AccountJobTests : TempHome
{
    /// <summary>Every thread counts as the main thread, as on a screen where commands run on it.</summary>
    static AccountJobTests() => InlineMainThread.Use();

    /// <summary>
    /// Records each navigation target and parameter instead of showing a view. The lock guards the
    /// list because commands may navigate from another thread.
    /// </summary>
    internal sealed class RecordingNavigation : INavigationService
    {
        public List<(Type Target, object? Parameter)> Visits { get; } = new();
        public object? CurrentViewModel => null;
        public void NavigateTo<TViewModel>(object? parameter = null) where TViewModel : class
        {
            lock (Visits) Visits.Add((typeof(TViewModel), parameter));
        }
        /// <summary>
        /// Read under the same lock as the writes.
        /// </summary>
        public bool Visited<T>() { lock (Visits) return Visits.Any(v => v.Target == typeof(T)); }
        public void GoToCompany(Guid companyId) => NavigateTo<CompanyDetailViewModel>(companyId);
        public void ClearShellViewModelCache() { }
        public void OpenStandaloneRestoreDialog() { }
        public Task NavigateAddCompanyAsync() => Task.CompletedTask;
        public Task RequestSwitchAccountAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// Polls every 25 ms up to 600 times, about 15 seconds, then asserts once more so that a
    /// timeout fails with state() as its message.
    /// </summary>
    internal static async Task Until(Func<bool> done, Func<string> state)
    {
        for (var i = 0; i < 600 && !done(); i++)
            await Task.Delay(25);
        Assert.True(done(), state());
    }

    [Fact]
    public async Task A_new_account_registers_with_the_texted_code_then_its_device_and_lands_on_companies_unpaid()
    {
        await using var server = await AccountServerTests.StartAccountServerAsync();
        var states = new OnboardingStateService(new SettingsService());
        var api = new OnboardingApiService(new SettingsService());
        var localizer = new Localizer();
        var navigation = new RecordingNavigation();
        // FeatureGate is a static shared by the whole app, so it is reset in finally for the tests
        // that follow.
        App.FeatureGate = new FeatureGateService(states);
        try
        {
            var registration = new AccountRegistrationViewModel(navigation, api, states, new DeviceIdentityService(),
                new LocalizationService(new SettingsService(), localizer), localizer)
            {
                // ConfirmPasscode differs on purpose, so the first send must end in a status
                // message with no code sent.
                Username = "linh", StoreId = "NAILS-1", Phone = "704-555-0133", Passcode = "8642", ConfirmPasscode = "8640"
            };
            registration.SendOtpCommand.Execute(null);
            // Commands run asynchronously, so the test waits for any status message rather than
            // reading it at once.
            await Until(() => registration.StatusMessage.Length > 0, () => registration.StatusMessage);
            Assert.False(registration.IsOtpSent);

            registration.ConfirmPasscode = "8642";
            registration.SendOtpCommand.Execute(null);
            await Until(() => registration.IsOtpSent, () => registration.StatusMessage);
            // The code is taken from the messages the server recorded for this phone.
            registration.OtpCode = AccountServerTests.LastCodeSentTo(server.Store, "704-555-0133");
            registration.VerifyOtpCommand.Execute(null);
            await Until(navigation.Visited<DeviceRegistrationViewModel>, () => registration.StatusMessage);

            var device = new DeviceRegistrationViewModel(navigation, api, states, new DeviceIdentityService());
            // Continue becomes executable only once the device screen has finished its own
            // asynchronous work.
            await Until(() => device.ContinueCommand.CanExecute(null), () => device.StatusMessage);
            device.ContinueCommand.Execute(null);
            await Until(navigation.Visited<CompanyListViewModel>, () => device.StatusMessage);

            var state = await states.LoadAsync();
            Assert.True(state.Completed);
            Assert.True(state.AccountRegisteredOnServer);
            Assert.False(string.IsNullOrWhiteSpace(state.DeviceToken));
            // A new account that has not paid reads as expired, and payroll stays locked.
            Assert.Equal("expired", state.Subscription.Status);
            Assert.False(await App.FeatureGate.CanAccessPayrollAsync());
        }
        finally
        {
            App.FeatureGate = null!;
        }
    }

    [Fact]
    public async Task Signing_in_with_store_id_and_passcode_opens_companies_and_the_same_passcode_works_offline()
    {
        var states = new OnboardingStateService(new SettingsService());
        var localizer = new Localizer();
        var navigation = new RecordingNavigation();
        App.FeatureGate = new FeatureGateService(states);
        try
        {
            await using (var server = await AccountServerTests.StartAccountServerAsync())
            {
                var api = new OnboardingApiService(new SettingsService());
                // The account is registered directly through the API, so only the sign-in goes
                // through the view model.
                await api.RegisterAccountAsync(new AccountRegistrationRequest { Username = "tuan", StoreId = "HQ-2", Phone = "7045550144", Passcode = "1234" });

                var login = NewLogin(navigation, api, states, localizer);
                login.Username = "tuan";
                login.StoreId = "HQ-2";
                // A wrong passcode must produce a message and no navigation.
                login.Passcode = "9999";
                login.PasscodeLoginCommand.Execute(null);
                await Until(() => login.StatusMessage.Length > 0, () => "no answer");
                Assert.False(navigation.Visited<CompanyListViewModel>());

                login.Passcode = "1234";
                login.PasscodeLoginCommand.Execute(null);
                await Until(navigation.Visited<CompanyListViewModel>, () => login.StatusMessage);
            }

            var state = await states.LoadAsync();
            Assert.Equal("passcode", state.LastLoginMethod);
            Assert.False(string.IsNullOrWhiteSpace(state.AuthToken));

            // The server is gone: only the passcode accepted online opens the saved session.
            navigation.Visits.Clear();
            // A fresh view model fills in the username from saved state. The wait below lets that
            // happen before the passcode is typed.
            var offline = NewLogin(navigation, new OnboardingApiService(new SettingsService()), states, localizer);
            await Until(() => offline.Username == "tuan", () => offline.Username);
            // Offline, a passcode other than the one accepted online is refused.
            offline.Passcode = "4321";
            offline.PasscodeLoginCommand.Execute(null);
            await Until(() => offline.StatusMessage.Length > 0, () => "no answer");
            Assert.False(navigation.Visited<CompanyListViewModel>());
            offline.Passcode = "1234";
            offline.PasscodeLoginCommand.Execute(null);
            await Until(navigation.Visited<CompanyListViewModel>, () => offline.StatusMessage);
        }
        finally
        {
            App.FeatureGate = null!;
        }
    }

    private static LoginViewModel NewLogin(INavigationService navigation, IOnboardingApiService api, OnboardingStateService states, Localizer localizer) =>
        new(navigation, api, states, new DeviceIdentityService(), new LocalizationService(new SettingsService(), localizer), localizer);
}

using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using zendeDex.AccountServer;
using zendeDex.Models.Onboarding;
using zendeDex.Services;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;

namespace zendeDex.Tests.Company;

/// <summary>
/// The account jobs through the program's own client against the account stand-in in stubs/,
/// reached the way the program reaches it: ZENDEDEX_POS_API_BASE_URL pointed at 127.0.0.1.
/// </summary>
[Collection("Home")]
public class AccountServerTests : TempHome
{
    /// <summary>The running stand-in; disposing it stops the server and unsets the address.</summary>
    internal sealed record AccountServerScope(Microsoft.AspNetCore.Builder.WebApplication Server, AccountStore Store) : IAsyncDisposable
    {
        /// <summary>
        /// Unsets the same variable that StartAccountServerAsync set, so later clients do not reach
        /// a stopped server.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Environment.SetEnvironmentVariable("ZENDEDEX_POS_API_BASE_URL", null);
            await Server.DisposeAsync();
        }
    }

    internal static async Task<AccountServerScope> StartAccountServerAsync()
    {
        // A free port is picked per run so the server does not collide with anything already
        // bound.
        var port = Loopback.FreePort();
        var server = zendeDex.AccountServer.AccountServer.Create(port);
        await server.StartAsync();
        // Other base-address variables are cleared so that only the address set next decides where
        // the client goes.
        foreach (var name in new[] { "NAILSUPPLY_POS_API_BASE_URL", "BackendApi__BaseUrl" })
            Environment.SetEnvironmentVariable(name, null);
        // Set only after the server has started, so the client never sees an address with nothing
        // listening on it.
        Environment.SetEnvironmentVariable("ZENDEDEX_POS_API_BASE_URL", $"http://127.0.0.1:{port}");
        return new AccountServerScope(server, server.Services.GetRequiredService<AccountStore>());
    }

    /// <summary>
    /// Takes the first run of six digits from the last message sent to exactly this phone string.
    /// The string must match the server's form, e.g. "9195550102" below.
    /// </summary>
    internal static string LastCodeSentTo(AccountStore store, string phone) =>
        Regex.Match(store.Messages.Last(m => m.To == phone).Text, @"\d{6}").Value;

    [Fact]
    public async Task An_account_registered_with_a_texted_code_signs_in_registers_devices_up_to_its_limit_and_stays_unpaid()
    {
        await using var scope = await StartAccountServerAsync();
        var store = scope.Store;
        var api = new OnboardingApiService(new SettingsService());

        var challenge = await api.RequestActivationOtpAsync(new ActivationOtpRequest { Username = "mai", StoreId = "HQ-7", Phone = "(919) 555-0101" });
        var challengeId = System.Text.Json.JsonDocument.Parse(challenge).RootElement.GetProperty("challengeId").GetString()!;
        // A code that is not digits is rejected with 400 before the real code is tried.
        var wrong = await Assert.ThrowsAsync<OnboardingApiException>(() => api.VerifyActivationOtpAsync(new ActivationOtpVerifyRequest { ChallengeId = challengeId, Code = "x" }));
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        var verified = await api.VerifyActivationOtpAsync(new ActivationOtpVerifyRequest { ChallengeId = challengeId, Code = LastCodeSentTo(store, "(919) 555-0101") });
        var sessionToken = System.Text.Json.JsonDocument.Parse(verified).RootElement.GetProperty("verificationToken").GetString()!;

        await api.RegisterAccountAsync(new AccountRegistrationRequest { Username = "mai", StoreId = "HQ-7", Phone = "(919) 555-0101", Passcode = "2468" });
        // The same username and store again is a 409 conflict, whatever phone and passcode are
        // given.
        var again = await Assert.ThrowsAsync<OnboardingApiException>(() =>
            api.RegisterAccountAsync(new AccountRegistrationRequest { Username = "mai", StoreId = "HQ-7", Phone = "1", Passcode = "1" }));
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);

        // Two devices fill this account's limit, so a third slot is reported as unavailable and
        // registering it gets 403.
        foreach (var device in new[] { "front-desk", "office" })
            await api.RegisterDeviceAsync(new DeviceRegistrationRequest { DeviceId = device, MachineName = device, StoreId = "HQ-7" }, sessionToken);
        Assert.False(await OnboardingProgress.HasAvailableDeviceSlotAsync(api, sessionToken, "back-room"));
        var refused = await Assert.ThrowsAsync<OnboardingApiException>(() =>
            api.RegisterDeviceAsync(new DeviceRegistrationRequest { DeviceId = "back-room", StoreId = "HQ-7" }, sessionToken));
        Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
        Assert.Contains("device_limit_reached", refused.ResponseBody);

        var badLogin = await Assert.ThrowsAsync<OnboardingApiException>(() =>
            api.LoginAccountAsync(new AccountLoginRequest { Username = "mai", StoreId = "HQ-7", Passcode = "1111" }));
        Assert.Equal(HttpStatusCode.Unauthorized, badLogin.StatusCode);
        // Username and store differ in case from registration yet sign in, and the token carries
        // the username in its registered form.
        var login = await api.LoginAccountAsync(new AccountLoginRequest { Username = "MAI", StoreId = "hq-7", Passcode = "2468" });
        var token = System.Text.Json.JsonDocument.Parse(login).RootElement.GetProperty("token").GetString()!;
        Assert.True(PosJwtExpiryHelper.TryReadUsername(token, out var username));
        Assert.Equal("mai", username);

        var state = new OnboardingState { Completed = true, StoreId = "HQ-7" };
        // Before payment the status maps to expired, which keeps payroll locked.
        SubscriptionPayloadMapper.Apply(state, await api.GetSubscriptionStatusAsync("HQ-7", token));
        Assert.Equal("expired", state.Subscription.Status);
        Assert.False(SubscriptionAccessEvaluator.CanAccessPayroll(state.Subscription));

        // Once the account is paid, fetching the status again maps the plan to the Growth tier,
        // which opens payroll.
        store.MarkPaid("HQ-7", "growth", DateTime.UtcNow.AddMonths(1));
        SubscriptionPayloadMapper.Apply(state, await api.GetSubscriptionStatusAsync("HQ-7", token));
        Assert.Equal(SubscriptionTier.Growth, state.Subscription.Tier);
        Assert.True(SubscriptionAccessEvaluator.CanAccessPayroll(state.Subscription));
    }

    [Fact]
    public async Task A_phone_with_two_accounts_picks_one_before_the_code_and_a_deactivated_device_is_told_by_its_heartbeat()
    {
        await using var scope = await StartAccountServerAsync();
        var store = scope.Store;
        var api = new OnboardingApiService(new SettingsService());
        await api.RegisterAccountAsync(new AccountRegistrationRequest { Username = "an", StoreId = "S1", Phone = "919-555-0102", Passcode = "1357" });
        // The same phone in two formats under two stores counts as one number in the phone lookup
        // below.
        await api.RegisterAccountAsync(new AccountRegistrationRequest { Username = "an", StoreId = "S2", Phone = "9195550102", Passcode = "1357" });

        // With phone lookup on, two matching accounts mean a store must be picked before any code
        // is sent.
        var pick = await PosLoginOtpFlow.SendOtpAsync(api, "919 555 0102", null, null, null, false, usePhoneAccountLookup: true);
        Assert.True(pick.RequiresAccountSelection);
        Assert.Equal(2, pick.StoreOptions.Count);

        var sent = await PosLoginOtpFlow.SendOtpAsync(api, "919 555 0102", null, null, pick.StoreOptions.Single(o => o.StoreId == "S2"), true, true);
        Assert.True(sent.OtpSent);
        var verified = await api.VerifyPosLoginOtpAsync(new PosLoginOtpVerifyRequest
        {
            StoreId = "S2", PhoneNumber = "919 555 0102", Username = "an", Otp = LastCodeSentTo(store, "9195550102")
        });
        var token = System.Text.Json.JsonDocument.Parse(verified).RootElement.GetProperty("token").GetString()!;

        await api.RegisterDeviceAsync(new DeviceRegistrationRequest { DeviceId = "till", StoreId = "S2" }, token);
        await api.RegisterDeviceAsync(new DeviceRegistrationRequest { DeviceId = "office", StoreId = "S2" }, token);
        var beat = await api.SendDeviceHeartbeatAsync(token, "till");
        Assert.True(beat.Success);

        // The list is asked for as "office", so only that entry is marked as this device.
        var list = await api.GetDevicesAsync(token, "office");
        Assert.Equal(2, list.DevicesUsed);
        Assert.True(list.Devices.Single(d => d.DeviceId == "office").IsThisDevice);
        await api.DeactivateDeviceAsync(token, "till");
        // After deactivation, the device's heartbeat fails with status "revoked".
        var revoked = await api.SendDeviceHeartbeatAsync(token, "till");
        Assert.False(revoked.Success);
        Assert.Equal("revoked", revoked.Status);
    }
}

using zendeDex.Models.Onboarding;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;

namespace zendeDex.Tests.Company;

/// <summary>
/// Works only on in-memory state and never touches HOME, so it needs no collection.
/// </summary>
public class OnboardingProgressTests
{
    // Routing of the first screen: new user → landing, OTP verified → device setup, known account → sign-in.
    [Theory]
    [InlineData("fresh", false, false, false, false)]
    [InlineData("otpVerified", false, false, true, true)]
    [InlineData("registered", true, true, false, true)]
    [InlineData("signedOut", false, true, false, true)]
    public void Routes_by_onboarding_progress(string stage, bool fullyOnboarded, bool knownIdentity, bool pendingDevice, bool blockRegistration)
    {
        // Stages build on each other, so each row also carries the fields of the earlier stages.
        var state = Stage(stage);
        Assert.Equal(fullyOnboarded, OnboardingProgress.IsFullyOnboarded(state));
        Assert.Equal(knownIdentity, OnboardingProgress.HasKnownAccountIdentity(state));
        Assert.Equal(pendingDevice, OnboardingProgress.HasPendingDeviceRegistration(state));
        Assert.Equal(blockRegistration, OnboardingProgress.ShouldBlockAccountRegistration(state));
    }

    [Fact]
    public void Session_token_falls_back_to_verification_token_until_signed_in()
    {
        // At "otpVerified" only the verification token exists, so it serves as the session token
        // until AuthToken is set.
        var state = Stage("otpVerified");
        Assert.Equal("verify-1", OnboardingProgress.ResolveSessionToken(state));
        state.AuthToken = "auth-1";
        Assert.Equal("auth-1", OnboardingProgress.ResolveSessionToken(state));
    }

    [Fact]
    public void Deactivated_device_keeps_sign_in_but_needs_activation()
    {
        var state = Stage("registered");
        Assert.False(OnboardingProgress.RequiresWorkstationActivation(state));
        // Only the device token is cleared, so the user stays signed in but the workstation must
        // be activated again.
        OnboardingProgress.MarkWorkstationDeactivatedLocally(state);
        Assert.True(OnboardingProgress.RequiresWorkstationActivation(state));
        Assert.Equal("auth-1", state.AuthToken);
        Assert.Empty(state.DeviceToken);
    }

    [Theory]
    [InlineData(false, false, false, "dev-1")]
    [InlineData(true, false, true, "dev-1")]
    [InlineData(false, true, false, "")]
    public void Sign_out_clears_session_and_optionally_device(bool preserveDevice, bool clearIdentity, bool stillCompleted, string deviceId)
    {
        // preserveDevice decides whether Completed survives, and clearIdentity decides whether
        // DeviceId is cleared. AuthToken is emptied in every row.
        var state = Stage("registered");
        OnboardingProgress.ClearSignedInSession(state, preserveDevice, clearIdentity);
        Assert.Empty(state.AuthToken);
        Assert.Equal(stillCompleted, state.Completed);
        Assert.Equal(deviceId, state.DeviceId);
        // A signed-out known account still goes to sign-in, not to a new registration.
        Assert.True(OnboardingProgress.HasKnownAccountIdentity(state));
    }

    [Fact]
    public void Offline_sign_in_needs_cached_passcode_store_and_name()
    {
        var state = Stage("registered");
        // The passcode is trimmed when captured, so "1234" matches " 1234 ".
        OfflinePasscodeLoginCache.Capture(state, " 1234 ");
        // Store and name are matched ignoring case: "hq" and "ann" match "HQ" and "Ann". The token
        // returned is the cached AuthToken.
        Assert.True(OfflinePasscodeLoginCache.TryLogin(state, "ann", "hq", "1234", out var token));
        Assert.Equal("auth-1", token);
        Assert.False(OfflinePasscodeLoginCache.TryLogin(state, "ann", "HQ", "9999", out _));
        Assert.False(OfflinePasscodeLoginCache.TryLogin(state, "bob", "HQ", "1234", out _));
    }

    [Fact]
    public void Changed_offline_credential_marker_drops_cached_passcode()
    {
        var state = Stage("registered");
        OfflinePasscodeLoginCache.Capture(state, "1234");
        // The first marker is only recorded: Apply returns false and the cached passcode is kept.
        Assert.False(SubscriptionPayloadMapper.Apply(state, """{"status":"expired","offlineCredentialMarker":"m1"}"""));
        Assert.NotEmpty(state.AccountPasscodeHash);
        // A different marker afterwards drops the cached passcode, and Apply returns true.
        Assert.True(SubscriptionPayloadMapper.Apply(state, """{"status":"expired","offlineCredentialMarker":"m2"}"""));
        Assert.Empty(state.AccountPasscodeHash);
        Assert.Equal("m2", state.SubscriptionOfflineCredentialMarker);
    }

    /// <summary>
    /// fresh is empty. otpVerified adds name, store and pending tokens. signedOut adds
    /// AccountRegisteredOnServer with no tokens. registered adds auth, device and Completed.
    /// </summary>
    internal static OnboardingState Stage(string stage)
    {
        var state = new OnboardingState();
        if (stage == "fresh")
            return state;

        state.AccountFullName = "Ann";
        state.StoreId = "HQ";
        if (stage == "otpVerified")
        {
            state.PendingVerificationToken = "verify-1";
            state.PendingRegistrationPasscode = "1234";
            return state;
        }

        state.AccountRegisteredOnServer = true;
        if (stage == "signedOut")
            return state;

        state.AuthToken = "auth-1";
        state.DeviceId = "dev-1";
        state.DeviceToken = "devtok-1";
        state.Completed = true;
        return state;
    }
}

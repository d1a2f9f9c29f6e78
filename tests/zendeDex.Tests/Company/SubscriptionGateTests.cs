using System.Text;
using zendeDex.Models.Onboarding;
using zendeDex.Models.Subscription;
using zendeDex.Services.Onboarding;
using zendeDex.Services.Subscription;

namespace zendeDex.Tests.Company;

public class SubscriptionGateTests
{
    // The account server's answers as the payload mapper reads them.
    [Theory]
    [InlineData("""{"status":"expired","plan":"starter"}""", FeatureAccessMode.ReadOnly)]
    [InlineData("""{"data":{"status":"trialing","trialEndUtc":"2999-01-01T00:00:00Z"}}""", FeatureAccessMode.Full)]
    [InlineData("""{"status":"active","plan":"growth","currentPeriodEndUtc":"2999-01-01T00:00:00Z"}""", FeatureAccessMode.Full)]
    [InlineData("""{"status":"paused","plan":"pro","currentPeriodEndUtc":"2999-01-01T00:00:00Z"}""", FeatureAccessMode.ReadOnly)]
    public void Server_status_decides_payroll_access(string payload, FeatureAccessMode expected)
    {
        var state = new OnboardingState();
        SubscriptionPayloadMapper.Apply(state, payload);
        Assert.Equal(expected, SubscriptionAccessEvaluator.GetPayrollAccessMode(state.Subscription));
    }

    [Fact]
    public void Unsynced_profile_grants_nothing()
    {
        // A profile never filled from the server denies payroll entirely.
        Assert.Equal(FeatureAccessMode.Denied, SubscriptionAccessEvaluator.GetPayrollAccessMode(new SubscriptionProfile()));
        var access = new WorkspaceSubscriptionAccess();
        access.Apply(new SubscriptionProfile());
        Assert.False(access.AllowsPayrollView);
    }

    [Fact]
    public void Placeholder_expired_reply_keeps_cached_access()
    {
        var state = new OnboardingState();
        SubscriptionPayloadMapper.Apply(state, """{"status":"trialing","trialEndUtc":"2999-01-01T00:00:00Z"}""");
        // A runtimeFallback reply is ignored, so the earlier trial access stays in place.
        SubscriptionPayloadMapper.Apply(state, """{"status":"expired","runtimeFallback":true}""");
        Assert.True(SubscriptionAccessEvaluator.CanAccessPayroll(state.Subscription));
    }

    [Theory]
    [InlineData(SubscriptionTier.Starter, 2, true)]
    [InlineData(SubscriptionTier.Starter, 3, false)]
    [InlineData(SubscriptionTier.Growth, 9, true)]
    [InlineData(SubscriptionTier.Growth, 10, false)]
    [InlineData(SubscriptionTier.Pro, 500, true)]
    public void Company_limit_follows_plan(SubscriptionTier tier, int activeCompanies, bool allowed)
    {
        var state = new OnboardingState();
        // Enum names like "Starter" are capitalized, unlike the lowercase plans above, so plan
        // names match ignoring case.
        SubscriptionPayloadMapper.Apply(state, $$"""{"status":"active","plan":"{{tier}}","currentPeriodEndUtc":"2999-01-01T00:00:00Z"}""");
        Assert.Equal(allowed, SubscriptionAccessEvaluator.CanAddCompany(state.Subscription, activeCompanies).Allowed);
    }

    [Fact]
    public void Billing_link_bridges_the_session_and_checks_expiry()
    {
        // The base URL's trailing slash does not double the slash in the result.
        var url = PosWebBridgeLaunchUrls.PayrollSubscribePageUrl("https://billing.example/");
        Assert.Equal("https://billing.example/payroll/subscribe", url);
        Assert.True(PosWebBridgeLaunchUrls.TryBuildBridgedUrl(url, "a.b.c", out var bridged));
        // The return address is passed as the URL-encoded path only.
        Assert.StartsWith("https://billing.example/auth/bridge?token=a.b.c&returnUrl=%2Fpayroll%2Fsubscribe", bridged);
        // With an empty token no bridged link is built.
        Assert.False(PosWebBridgeLaunchUrls.TryBuildBridgedUrl(url, "", out _));

        // A token that expires within the two-minute margin already counts as expired.
        Assert.True(PosJwtExpiryHelper.IsAccessTokenExpired(Jwt(DateTimeOffset.UtcNow.AddMinutes(1)), TimeSpan.FromMinutes(2)));
        Assert.False(PosJwtExpiryHelper.IsAccessTokenExpired(Jwt(DateTimeOffset.UtcNow.AddHours(1)), TimeSpan.FromMinutes(2)));
        Assert.True(PosJwtExpiryHelper.TryReadUsername(Jwt(DateTimeOffset.UtcNow), out var name));
        Assert.Equal("ann", name);
    }

    private static string Jwt(DateTimeOffset expires)
    {
        // JWT parts use base64url with no '=' padding.
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        // Header, payload and signature are joined by dots; exp is in Unix seconds.
        return $"{B64("""{"alg":"none"}""")}.{B64($$"""{"username":"ann","exp":{{expires.ToUnixTimeSeconds()}}}""")}.sig";
    }
}

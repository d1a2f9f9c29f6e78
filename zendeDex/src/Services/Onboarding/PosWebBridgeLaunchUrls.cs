namespace zendeDex.Services.Onboarding;

/// <summary>
/// Web pages of the billing portal opened from the app, and the bridge link that hands the signed-in
/// session to the browser so the user does not sign in again.
/// </summary>
public static class PosWebBridgeLaunchUrls
{
    private const string DefaultBillingPortalUrl = "https://billing.example";

    /// <summary>The payroll plan page on the billing portal (the profile's portal, else the default one).</summary>
    public static string PayrollSubscribePageUrl(string? billingPortalUrl)
    {
        var root = string.IsNullOrWhiteSpace(billingPortalUrl) ? DefaultBillingPortalUrl : billingPortalUrl.Trim();
        return root.TrimEnd('/') + "/payroll/subscribe";
    }

    /// <summary>
    /// Builds {origin}/auth/bridge?token=…&amp;returnUrl={path} for an absolute http(s) target; false
    /// without a token or for any other target.
    /// </summary>
    public static bool TryBuildBridgedUrl(string targetUrl, string? accessToken, out string bridgedUrl)
    {
        bridgedUrl = targetUrl;
        if (string.IsNullOrWhiteSpace(accessToken)
            || !Uri.TryCreate(targetUrl, UriKind.Absolute, out var target)
            || (target.Scheme != Uri.UriSchemeHttps && target.Scheme != Uri.UriSchemeHttp))
            return false;

        bridgedUrl = $"{target.Scheme}://{target.Authority}/auth/bridge?token={Uri.EscapeDataString(accessToken.Trim())}&returnUrl={Uri.EscapeDataString(target.PathAndQuery)}";
        return true;
    }
}

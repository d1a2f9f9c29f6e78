/*
 * Maps a two-letter state code to an unemployment insurance employer page, falling back to a
 * general directory page for unlisted codes, and gives each code a short display label. Input is
 * trimmed and upper-cased before each lookup, so case and surrounding spaces don't matter, and a
 * null code throws from Trim. This table lists TN, FL and TX, which the withholding catalog does
 * not.
 */
namespace zendeDex.Services.Compliance;

public static class StateUnemploymentPortalCatalog
{
    /// <summary>
    /// The comparer ignores case, so the upper-casing in the methods changes nothing for these
    /// keys.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> PortalUrls =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["NC"] = "https://www.ncesc.com/",
            ["SC"] = "https://www.dew.sc.gov/employers",
            ["VA"] = "https://www.vec.virginia.gov/employers",
            ["GA"] = "https://dol.georgia.gov/organization/about-us/contact-us",
            ["AL"] = "https://labor.alabama.gov/uc_newbusiness.aspx",
            ["MD"] = "https://www.dllr.state.md.us/employment/unemployment.shtml",
            ["WV"] = "https://workforcewv.org/unemployment/",
            ["KY"] = "https://kewes.ky.gov/Tracking/Employer/",
            ["MS"] = "https://www.mdes.ms.gov/unemployment-claims/employers/",
            ["LA"] = "https://www.laworks.net/UnemploymentInsurance/UI_EmployerMenu.asp",
            ["AR"] = "https://www.dws.arkansas.gov/unemployment/",
            ["MO"] = "https://uinteract.mo.gov/",
            ["OK"] = "https://oklahoma.gov/oesc/employers.html",
            ["IN"] = "https://www.in.gov/dwd/indiana-hire/",
            ["OH"] = "https://thesource.jfs.ohio.gov/",
            ["PA"] = "https://www.pa.gov/agencies/dli/programs-services/unemployment-compensation/uc-tax.html",
            ["MI"] = "https://www.michigan.gov/leo/bureaus-agencies/uia",
            ["IL"] = "https://mytax.illinois.gov/",
            ["TN"] = "https://www.tn.gov/workforce/employers/tax.html",
            ["FL"] = "https://floridarevenue.com/taxes/taxesfees/Pages/reemployment.aspx",
            ["TX"] = "https://www.twc.texas.gov/businesses-and-employers",
            ["DC"] = "https://does.dc.gov/page/unemployment-compensation-tax",
            ["WI"] = "https://dwd.wisconsin.gov/uitax/",
            ["IA"] = "https://www.iowaworkforcedevelopment.gov/unemployment-insurance-tax",
            ["KS"] = "https://www.kansascommerce.gov/workforce-services/unemployment-insurance/",
            ["NE"] = "https://www.nebraska.gov/uib/"
        };

    private const string GenericDirectoryUrl = "https://oui.doleta.gov/contacts/StateDirectory.asp";

    public static string GetRegistrationPortalUrl(string stateCode)
    {
        var code = stateCode.Trim().ToUpperInvariant();
        // An unlisted code, for example "NY", returns GenericDirectoryUrl rather than throwing.
        return PortalUrls.TryGetValue(code, out var url) ? url : GenericDirectoryUrl;
    }

    /// <summary>
    /// Six codes have named labels; every other code gets "{code} Unemployment Agency", so " ne"
    /// yields "NE Unemployment Agency" even though NE has its own URL.
    /// </summary>
    public static string GetPortalDisplayName(string stateCode)
        => stateCode.Trim().ToUpperInvariant() switch
        {
            "NC" => "NC ESC",
            "SC" => "SC DEW",
            "VA" => "VA VEC",
            "GA" => "GA DOL",
            "FL" => "FL Reemployment Tax",
            "TX" => "TX TWC",
            var code => $"{code} Unemployment Agency"
        };

    /// <summary>
    /// True only when GetRegistrationPortalUrl would return a state-specific page rather than the
    /// fallback.
    /// </summary>
    public static bool HasDedicatedPortalUrl(string stateCode) =>
        PortalUrls.ContainsKey(stateCode.Trim().ToUpperInvariant());
}

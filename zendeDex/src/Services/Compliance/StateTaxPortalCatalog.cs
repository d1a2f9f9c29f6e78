/*
 * Maps a two-letter state code to a withholding tax web page, with a general agency directory as
 * the fallback for codes not in the table, and builds a short display label for the same code.
 * Every public method trims and upper-cases its input first, so " nc" and "NC" give the same
 * answer; a null code throws from Trim.
 */
namespace zendeDex.Services.Compliance;

public static class StateTaxPortalCatalog
{
    /// <summary>
    /// Only the states listed here have a dedicated page; the dictionary's comparer already ignores
    /// case on its own.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> PaymentPortalUrls =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["NC"] = "https://eservices.dor.nc.gov/",
            ["SC"] = "https://mydorway.dor.sc.gov/",
            ["VA"] = "https://www.tax.virginia.gov/withholding-tax",
            ["GA"] = "https://dor.georgia.gov/taxes/withholding-taxes-employers",
            ["AL"] = "https://www.revenue.alabama.gov/withholding-tax/",
            ["MD"] = "https://www.marylandtaxes.gov/business/withholding/index.php",
            ["WV"] = "https://tax.wv.gov/Business/Withholding/Pages/default.aspx",
            ["KY"] = "https://revenue.ky.gov/Business/Pages/Employer-Payroll-Withholding.aspx",
            ["MS"] = "https://www.dor.ms.gov/business/withholding-tax",
            ["LA"] = "https://revenue.louisiana.gov/businesses/general-revenue-information/withholding-tax",
            ["AR"] = "https://www.dfa.arkansas.gov/income-tax/withholding-tax",
            ["MO"] = "https://dor.mo.gov/business/withhold/",
            ["OK"] = "https://oklahoma.gov/tax/businesses/withholding.html",
            ["IN"] = "https://www.in.gov/dor/business-tax/withholding/",
            ["OH"] = "https://tax.ohio.gov/wps/portal/gov/tax/business/help-center/resources/withholding-tax",
            ["PA"] = "https://www.pa.gov/agencies/revenue/resources/tax-types/employer-withholding.html",
            ["MI"] = "https://www.michigan.gov/taxes/business-taxes/withholding",
            ["IL"] = "https://tax.illinois.gov/research/taxinformation/income/withholding.html",
            ["DC"] = "https://otr.cfo.dc.gov/page/business-tax-forms-and-publications",
            ["WI"] = "https://www.revenue.wi.gov/Pages/FAQS/pcs/withholding.aspx",
            ["IA"] = "https://tax.iowa.gov/withholding-tax-information",
            ["KS"] = "https://www.ksrevenue.gov/bustaxtypwh.html",
            ["NE"] = "https://revenue.nebraska.gov/businesses/nebraska-income-tax-withholding"
        };

    private const string GenericAgenciesUrl = "https://www.taxadmin.org/state-tax-agencies";

    public static string GetPaymentPortalUrl(string stateCode)
    {
        var code = stateCode.Trim().ToUpperInvariant();
        // Any code missing from the table, such as "TN", returns GenericAgenciesUrl instead of
        // failing.
        return PaymentPortalUrls.TryGetValue(code, out var url) ? url : GenericAgenciesUrl;
    }

    /// <summary>
    /// Registration and payment share one page per state, so this returns exactly what
    /// GetPaymentPortalUrl returns.
    /// </summary>
    public static string GetWithholdingRegistrationPortalUrl(string stateCode) =>
        GetPaymentPortalUrl(stateCode);

    /// <summary>
    /// The label does not depend on the URL table: only NC, SC and VA get named labels, and any
    /// other code, listed or not, becomes for example "ZZ Revenue Portal".
    /// </summary>
    public static string GetPortalDisplayName(string stateCode)
        => stateCode.Trim().ToUpperInvariant() switch
        {
            "NC" => "NC DOR",
            "SC" => "SC DOR",
            "VA" => "VA Tax",
            var code => $"{code} Revenue Portal"
        };

    /// <summary>
    /// Lets callers tell whether a URL from GetPaymentPortalUrl is state-specific or the generic
    /// fallback.
    /// </summary>
    public static bool HasDedicatedPortalUrl(string stateCode) =>
        PaymentPortalUrls.ContainsKey(stateCode.Trim().ToUpperInvariant());
}

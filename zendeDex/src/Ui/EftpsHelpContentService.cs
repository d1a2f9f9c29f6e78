using System.Net;
using zendeDex.Database;

namespace zendeDex.Ui;

/// <summary>
/// Writes the local EFTPS help pages that the pay-tax screen's web view shows, and returns the
/// path of the start page. The pages are rewritten on every call so a refresh shows current text.
/// </summary>
public static class EftpsHelpContentService
{
    private const string EftpsHomeUrl = "https://www.eftps.gov/eftps/";

    public static async Task<string> EnsureLocalFilesAsync()
    {
        var folder = Path.Combine(Path.GetDirectoryName(DatabasePathHelper.GetDatabaseFilePath())!, "EftpsHelp");
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, "index.html");
        var steps = new[]
        {
            "Sign in to EFTPS with the company's EIN, PIN and internet password.",
            "Choose Payments, then the tax form (941 for payroll deposits, 940 for FUTA).",
            "Pick the tax period and enter the amount shown on the Payment details tab.",
            "Choose a settlement date at least one business day ahead and submit.",
            "Copy the EFT acknowledgement number and record it below as the IRS confirmation."
        };
        var html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>EFTPS</title></head><body>"
            + "<h2>Paying payroll tax through EFTPS</h2><ol>"
            + string.Concat(steps.Select(s => "<li>" + WebUtility.HtmlEncode(s) + "</li>"))
            + $"</ol><p><a href=\"{EftpsHomeUrl}\">{EftpsHomeUrl}</a></p></body></html>";
        await File.WriteAllTextAsync(path, html).ConfigureAwait(false);
        return path;
    }
}

/*
 * Builds a fixed-width text file of wage records for one company and year. BuildAsync loads the
 * company and its W2 models, then hands them to BuildFromW2Models. That method writes an RA line
 * and an RE line with company fields, then one RW line per W2, then an RF line carrying the W2
 * count. Every field passes through Pad, so each record keeps fixed column widths.
 */
using zendeDex.Models;
using zendeDex.Models.YearEnd;
using System.Globalization;
using System.Text;

namespace zendeDex.Services.YearEnd;

public sealed class Efw2BuilderService : IEfw2BuilderService
{
    private readonly ICompanyService _companyService;
    private readonly IYearEndSummaryService _yearEndSummaryService;

    public Efw2BuilderService(ICompanyService companyService, IYearEndSummaryService yearEndSummaryService)
    {
        _companyService = companyService;
        _yearEndSummaryService = yearEndSummaryService;
    }

    public async Task<string> BuildAsync(Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        // A missing company stops the build with an exception before any W2 data is generated.
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");
        var w2s = await _yearEndSummaryService.GenerateAllW2sAsync(companyId, year, cancellationToken);
        return BuildFromW2Models(company, year, w2s);
    }

    public string BuildFromW2Models(Company company, int year, IReadOnlyList<W2Model> w2s)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"RA{year}{Pad(company.Name, 57)}{Pad(TinDisplayHelper.DigitsOnly(company.EIN), 9, leftPad: true)}");
        sb.AppendLine($"RE{year}{Pad(company.Name, 57)}{Pad(company.Address ?? string.Empty, 40)}");
        foreach (var w2 in w2s)
        {
            // Only the digits of the stored SSN are kept, and zeros are added on the left until
            // there are nine.
            var ssnClean = TinDisplayHelper.DigitsOnly(w2.SSNMasked)
                .PadLeft(9, '0');
            sb.AppendLine($"RW{year.ToString(CultureInfo.InvariantCulture)}{Pad(ssnClean, 9, true)}{Pad(w2.EmployeeName, 40)}{Pad(FormatCents(w2.Wages), 11, true)}{Pad(FormatCents(w2.FederalWithholding), 11, true)}{Pad(FormatCents(w2.SocialSecurityWages), 11, true)}{Pad(FormatCents(w2.SocialSecurityTax), 11, true)}{Pad(FormatCents(w2.MedicareWages), 11, true)}{Pad(FormatCents(w2.MedicareTax), 11, true)}");
        }
        // The W2 count is right-aligned in seven columns, so 42 records give five spaces followed
        // by 42.
        sb.AppendLine($"RF{year}{Pad(w2s.Count.ToString(CultureInfo.InvariantCulture), 7, true)}");
        return sb.ToString();
    }

    /// <summary>
    /// Line breaks become spaces so a value cannot split a record across lines. The value is
    /// trimmed, cut to length, then space-padded, for example Pad("12", 5, true) gives three spaces
    /// then 12.
    /// </summary>
    private static string Pad(string? value, int length, bool leftPad = false)
    {
        var safe = (value ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Trim();
        if (safe.Length > length) safe = safe[..length];
        return leftPad ? safe.PadLeft(length) : safe.PadRight(length);
    }

    /// <summary>
    /// Whole cents with no decimal point, rounding halves away from zero, so 1234.565 becomes
    /// 123456.5 and then 123457.
    /// </summary>
    private static string FormatCents(decimal value)
        => Math.Round(value * 100m, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
}

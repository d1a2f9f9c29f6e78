/*
 * Checks an e-file transmission against stored payroll tax snapshots and returns pass or fail,
 * with errors, warnings and rounded totals. The employer EIN is matched to a company, the period
 * string becomes a date range, and that company's non-void paychecks in the range select the
 * snapshots. Declared withholding is summed beside replayed values read from each snapshot's trace
 * JSON. Form 941 or IRS filings are held to a 50 variance and NC filings to 25; any other form
 * gets no variance check.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using static zendeDex.Services.TinDisplayHelper;

namespace zendeDex.Services.Compliance;

public sealed partial class FilingReconciliationGateService
{
    private readonly ICompanyDbContextFactory _companyDbFactory;
    private readonly IDbContextFactory<AppDbContext> _appDbFactory;

    public FilingReconciliationGateService(
        ICompanyDbContextFactory companyDbFactory,
        IDbContextFactory<AppDbContext> appDbFactory)
    {
        _companyDbFactory = companyDbFactory;
        _appDbFactory = appDbFactory;
    }

    public async Task<FilingReconciliationGateResult> ValidateTransmissionAsync(
        EFileTransmissionRecord transmissionRecord,
        CancellationToken cancellationToken = default)
    {
        var errors = new List<string>();
        var warnings = new List<string>();

        // An unresolved EIN ends the check at once, so the result carries no totals.
        var companyId = await ResolveCompanyIdAsync(transmissionRecord.EmployerEIN, cancellationToken);
        if (!companyId.HasValue)
        {
            errors.Add($"Unable to resolve company by EIN {transmissionRecord.EmployerEIN}.");
            return Fail(errors, warnings);
        }

        // A blank or unreadable period falls back to the last three months up to today (UTC).
        var (start, end) = ParsePeriodRange(transmissionRecord.Period, DateTime.UtcNow.Date.AddMonths(-3), DateTime.UtcNow.Date);
        // Each company has its own database, so the context is opened for the resolved company id.
        await using var companyDb = _companyDbFactory.CreateDbContext(companyId.Value);

        // Both bounds are inclusive and compared on the date part, so a paycheck late on the end
        // day still counts.
        var paychecks = await companyDb.Paychecks
            .AsNoTracking()
            .Where(x => !x.IsVoid && x.PayDate.Date >= start && x.PayDate.Date <= end)
            .ToListAsync(cancellationToken);

        if (paychecks.Count == 0)
        {
            errors.Add($"No paychecks found in period {start:yyyy-MM-dd}..{end:yyyy-MM-dd}.");
            return Fail(errors, warnings);
        }

        var paycheckIds = paychecks.Select(x => x.Id).Distinct().ToList();
        var snapshots = await companyDb.PayrollTaxComputationSnapshots
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId.Value && paycheckIds.Contains(x.PaycheckId))
            .ToListAsync(cancellationToken);

        if (snapshots.Count == 0)
        {
            errors.Add("No payroll tax snapshots available for this filing period.");
            return Fail(errors, warnings);
        }

        // When a trace lacks the replay key, the declared figure is used, so that snapshot adds
        // nothing to the variance.
        var declaredFederal = snapshots.Sum(x => x.FederalWithholding);
        var replayFederal = snapshots.Sum(x => ReadTraceDecimal(x.TraceJson, "replayFederalFromRuleset", x.FederalWithholding));
        var declaredState = snapshots.Sum(x => x.StateWithholding);
        var replayState = snapshots.Sum(x => ReadTraceDecimal(x.TraceJson, "replayStateFromRuleset", x.StateWithholding));

        // Any status other than "Pass" in any casing counts, including a missing one. It only
        // warns and never blocks the filing.
        var warningCount = snapshots.Count(x => !string.Equals(x.ValidationStatus, "Pass", StringComparison.OrdinalIgnoreCase));
        if (warningCount > 0)
        {
            warnings.Add($"{warningCount} payroll snapshot(s) have warning validation status.");
        }

        var formType = transmissionRecord.FormType.ToUpperInvariant();
        var jurisdiction = transmissionRecord.Jurisdiction.ToUpperInvariant();

        // The 941 branch is tested first, so an IRS jurisdiction wins even on a form containing
        // "NC". Social Security and Medicare appear on both sides and cancel. For example,
        // declared 1000 against replayed 1060.25 gives 60.25, which fails.
        if (formType.Contains("941", StringComparison.OrdinalIgnoreCase) || jurisdiction == "IRS")
        {
            var aggregateDeclared = declaredFederal + snapshots.Sum(x => x.SocialSecurityTax + x.MedicareTax);
            var aggregateReplay = replayFederal + snapshots.Sum(x => x.SocialSecurityTax + x.MedicareTax);
            var federalVariance = Math.Abs(aggregateDeclared - aggregateReplay);
            if (federalVariance > 50m)
            {
                errors.Add($"Form 941 reconciliation variance too high: {federalVariance:N2}.");
            }
        }
        else if (formType.Contains("NC", StringComparison.OrdinalIgnoreCase) || jurisdiction == "NC")
        {
            var stateVariance = Math.Abs(declaredState - replayState);
            if (stateVariance > 25m)
            {
                errors.Add($"NC withholding reconciliation variance too high: {stateVariance:N2}.");
            }
        }

        // Only errors decide the outcome. Totals are rounded here, after comparison on unrounded
        // sums.
        return new FilingReconciliationGateResult
        {
            IsPass = errors.Count == 0,
            Errors = errors,
            Warnings = warnings,
            DeclaredFederal = Round2(declaredFederal),
            ReplayFederal = Round2(replayFederal),
            DeclaredState = Round2(declaredState),
            ReplayState = Round2(replayState),
            SnapshotCount = snapshots.Count
        };
    }

    private async Task<Guid?> ResolveCompanyIdAsync(string employerEin, CancellationToken cancellationToken)
    {
        // Only digits are compared, so "12-3456789" matches "123456789".
        var ein = DigitsOnly(employerEin);
        if (string.IsNullOrWhiteSpace(ein))
        {
            return null;
        }

        await using var appDb = await _appDbFactory.CreateDbContextAsync(cancellationToken);
        // Every company is loaded because the digit stripping runs in memory. The first company
        // whose EIN or FederalEIN matches is taken.
        var company = await appDb.Companies
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        var match = company.FirstOrDefault(c =>
            DigitsOnly(c.EIN) == ein ||
            DigitsOnly(c.FederalEIN) == ein);

        return match?.Id;
    }

    private static (DateTime Start, DateTime End) ParsePeriodRange(string period, DateTime fallbackStart, DateTime fallbackEnd)
    {
        if (string.IsNullOrWhiteSpace(period))
        {
            return (fallbackStart, fallbackEnd);
        }

        var normalized = period.Trim().ToUpperInvariant();
        // For "2024-Q3" the parts are "2024" and "3", so start month is 7 and the range is July 1
        // to September 30.
        if (normalized.Contains("-Q") && normalized.Length >= 6)
        {
            var parts = normalized.Split("-Q", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (parts.Length == 2 && int.TryParse(parts[0], out var year) && int.TryParse(parts[1], out var quarter) && quarter is >= 1 and <= 4)
            {
                var startMonth = ((quarter - 1) * 3) + 1;
                var start = new DateTime(year, startMonth, 1);
                var end = start.AddMonths(3).AddDays(-1);
                return (start, end);
            }
        }

        // A bare year, as an annual return's period, selects that whole calendar year.
        if (int.TryParse(normalized, out var taxYear))
        {
            return (new DateTime(taxYear, 1, 1), new DateTime(taxYear, 12, 31));
        }

        // Any other date string selects its whole month, so "2024-02-15" gives February 1 to 29.
        // Parsing follows the current culture.
        if (DateTime.TryParse(normalized, out var parsed))
        {
            var start = new DateTime(parsed.Year, parsed.Month, 1);
            var end = new DateTime(parsed.Year, parsed.Month, DateTime.DaysInMonth(parsed.Year, parsed.Month));
            return (start, end);
        }

        return (fallbackStart, fallbackEnd);
    }

    private static decimal ReadTraceDecimal(string traceJson, string key, decimal fallback)
    {
        if (string.IsNullOrWhiteSpace(traceJson))
        {
            return fallback;
        }

        try
        {
            // Malformed JSON throws and is caught. A non-number value also throws from
            // TryGetDecimal and is caught. Either way the fallback is returned.
            using var doc = JsonDocument.Parse(traceJson);
            if (doc.RootElement.TryGetProperty(key, out var value) && value.TryGetDecimal(out var parsed))
            {
                return parsed;
            }
        }
        catch
        {
            // no-op
        }

        return fallback;
    }

    /// <summary>
    /// Totals and snapshot count stay at their defaults on this early exit.
    /// </summary>
    private static FilingReconciliationGateResult Fail(List<string> errors, List<string> warnings)
    {
        return new FilingReconciliationGateResult
        {
            IsPass = false,
            Errors = errors,
            Warnings = warnings
        };
    }

    /// <summary>
    /// Midpoints round away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
}

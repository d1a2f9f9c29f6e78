/*
 * Produces two tax reports for one company, each opening its own company database context and
 * filtering by UTC calendar day with an inclusive end date. The risk trend reads finalization gate
 * certificate entries from the audit trail and groups them by day. Each day's parsed certificate
 * details become counts, an average score, and a risk band with its display colors. The
 * explainability report takes the 300 newest tax computation snapshots and renders each one's
 * ruleset versions, filing status and replay amounts as a single text trail, alongside its bracket
 * breakdown.
 */
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public async Task<IReadOnlyList<PayrollFinalizationRiskTrendRowDto>> GetPayrollFinalizationRiskTrendAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;
        // Only audit entries recorded as finalization gate certificates count, and the ascending
        // time order carries over into the daily groups.
        var rows = await db.AuditTrailEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .Where(x => x.ActionType == "PayrollFinalizationGateCertificate")
            .Where(x => x.TimestampUtc.Date >= start && x.TimestampUtc.Date <= end)
            .OrderBy(x => x.TimestampUtc)
            .ToListAsync(cancellationToken);

        if (rows.Count == 0)
            return Array.Empty<PayrollFinalizationRiskTrendRowDto>();

        var grouped = rows.GroupBy(x => x.TimestampUtc.Date).Select(g =>
        {
            var snapshots = g.Select(x => ParseCertificateDetails(x.NewValuesJson)).ToList();
            // Status is compared without regard to case. Statuses other than "Ready" and
            // "Needs Review" still add to the day's total, so the two counts can sum to less than
            // it.
            var readyCount = snapshots.Count(x => string.Equals(x.GetValueOrDefault("Status", string.Empty), "Ready", StringComparison.OrdinalIgnoreCase));
            var blockedCount = snapshots.Count(x => string.Equals(x.GetValueOrDefault("Status", string.Empty), "Needs Review", StringComparison.OrdinalIgnoreCase));
            // A missing or unparsable score counts as 0 and still weighs in the mean. For example,
            // scores 80, unreadable and 91 give (80 + 0 + 91) / 3 = 57, which then goes through
            // Round2.
            var avgScore = snapshots.Count == 0 ? 0m : Round2(snapshots.Select(x => TryParseDecimal(x.GetValueOrDefault("CertificateScore", "0"), out var score) ? score : 0m).Average());
            // The band depends only on the blocked count and the average score, and that one band
            // selects both the background and foreground colors.
            var riskBand = ResolveRiskBand(blockedCount, avgScore);
            return new PayrollFinalizationRiskTrendRowDto(
                g.Key,
                g.Count(),
                readyCount,
                blockedCount,
                avgScore,
                riskBand,
                ResolveRiskBandBackgroundHex(riskBand),
                ResolveRiskBandForegroundHex(riskBand));
        }).OrderBy(x => x.Date).ToList();

        return grouped;
    }

    public async Task<IReadOnlyList<PayrollTaxExplainabilityRowDto>> GetPayrollTaxExplainabilityAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;
        var snapshots = await db.PayrollTaxComputationSnapshots.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .Where(x => x.CapturedAtUtc.Date >= start && x.CapturedAtUtc.Date <= end)
            .OrderByDescending(x => x.CapturedAtUtc)
            .Take(300)
            .ToListAsync(cancellationToken);

        if (snapshots.Count == 0)
            return Array.Empty<PayrollTaxExplainabilityRowDto>();

        return snapshots.Select(row =>
        {
            var trace = ParseTrace(row.TraceJson);
            var bracketBreakdown = ParseBracketBreakdown(row.TraceJson);
            // Replay amounts fall back to the stored withholding when the trace lacks them and are
            // printed with two decimals in the current culture's number format.
            var trail = $"Federal={row.FederalRulesetVersion}; State={row.StateRulesetVersion}; filing={row.FilingStatus}; replayFed={trace.GetValueOrDefault("replayFederalFromRuleset", row.FederalWithholding):N2}; replayState={trace.GetValueOrDefault("replayStateFromRuleset", row.StateWithholding):N2}";
            return new PayrollTaxExplainabilityRowDto(
                row.CapturedAtUtc,
                row.PayrollBatchId.ToString(),
                row.PaycheckId.ToString(),
                row.EmployeeId.ToString(),
                row.ValidationStatus,
                trail,
                bracketBreakdown);
        }).ToList();
    }

}

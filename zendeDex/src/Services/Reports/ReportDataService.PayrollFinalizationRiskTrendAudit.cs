/*
 * Produces readiness trend rows from the same gate certificate audit entries, limited to the 500
 * most recent in the inclusive date range. It turns each entry's status, score and warning count
 * into a trend point.
 */
using zendeDex.Models.Audit;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    /// <summary>Audit-backed readiness trend rows.</summary>
    public async Task<IReadOnlyList<PayrollFinalizationRiskTrendRowDto>> GetPayrollFinalizationRiskTrendForPeriodAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var context = _companyDbFactory.CreateDbContext(companyId);
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;
        var rows = await context.AuditTrailEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.ActionType == "PayrollFinalizationGateCertificate")
            .Where(x => x.TimestampUtc.Date >= start && x.TimestampUtc.Date <= end)
            .OrderByDescending(x => x.TimestampUtc)
            .Take(500)
            .ToListAsync(cancellationToken);

        return rows
            .Select(x =>
            {
                var details = ParseCertificateDetails(x.NewValuesJson);
                // This reads the GateStatus, Score and WarningCount keys, which are not the keys
                // the certificate report reads. Score and warning count are converted with
                // ParseInt, and a missing key falls back to "0".
                return new PayrollFinalizationRiskTrendRowDto(
                    x.TimestampUtc,
                    details.GetValueOrDefault("GateStatus", "Unknown"),
                    ParseInt(details.GetValueOrDefault("Score", "0")),
                    ParseInt(details.GetValueOrDefault("WarningCount", "0")),
                    x.UserName);
            })
            .ToList();
    }
}

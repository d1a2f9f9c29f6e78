/*
 * Lists the payroll finalization gate certificate audit entries for a company and period, newest
 * first. Each entry's NewValuesJson details are flattened into a row of string fields.
 */
using zendeDex.Models.Audit;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    /// <summary>Audit trail of payroll finalization gate certificates for the report period.</summary>
    public async Task<IReadOnlyList<PayrollFinalizationGateCertificateRowDto>> GetPayrollFinalizationGateCertificateAuditForPeriodAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var context = _companyDbFactory.CreateDbContext(companyId);
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;
        // Entries are filtered by companyId as well as read through the company's own context.
        // Whole-day comparisons make both ends of the range inclusive.
        var rows = await context.AuditTrailEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.ActionType == "PayrollFinalizationGateCertificate")
            .Where(x => x.TimestampUtc.Date >= start && x.TimestampUtc.Date <= end)
            .OrderByDescending(x => x.TimestampUtc)
            .Take(500)
            .ToListAsync(cancellationToken);

        return rows.Select(x =>
        {
            var d = ParseCertificateDetails(x.NewValuesJson);
            // Keys absent from the details fall back to "Unknown" for status, "0" for the numeric
            // fields and empty for follow-up actions. All values stay strings.
            return new PayrollFinalizationGateCertificateRowDto(
                x.TimestampUtc,
                x.EntityId,
                d.GetValueOrDefault("Status", "Unknown"),
                d.GetValueOrDefault("CertificateScore", "0"),
                d.GetValueOrDefault("TaxComputationWarnings", "0"),
                d.GetValueOrDefault("PaycheckCount", "0"),
                d.GetValueOrDefault("TotalGross", "0"),
                d.GetValueOrDefault("TotalNet", "0"),
                x.UserName,
                d.GetValueOrDefault("FollowUpActions", string.Empty));
        }).ToList();
    }
}

/*
 * Declares three immutable positional records nested in ReportDataService that hold report rows
 * for authorization policy audit entries, payroll finalization gate certificates, and per-date
 * finalization risk trends.
 */
using zendeDex.EFile.Models;
using zendeDex.Models;
using System.Text.Json;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public sealed record AuthorizationPolicyAuditRowDto(
        DateTime TimestampUtc,
        string Module,
        string Capability,
        string Result,
        string Role,
        string Actor,
        string Action);

    /// <summary>
    /// Counts and totals here are strings, so any number formatting must already be applied when a
    /// row is built.
    /// </summary>
    public sealed record PayrollFinalizationGateCertificateRowDto(
        DateTime TimestampUtc,
        string BatchId,
        string GateStatus,
        string Score,
        string WarningCount,
        string PaycheckCount,
        string GrossTotal,
        string NetTotal,
        string SignedBy,
        string Recommendations);

    /// <summary>
    /// Unlike the certificate row, counts and the average score stay numeric, and the band's colors
    /// travel as hex strings beside its label.
    /// </summary>
    public sealed record PayrollFinalizationRiskTrendRowDto(
        DateTime Date,
        int Finalizations,
        int ReadyCount,
        int NeedsReviewCount,
        decimal AverageGateScore,
        string RiskBand,
        string RiskBandBackgroundHex,
        string RiskBandForegroundHex);
}

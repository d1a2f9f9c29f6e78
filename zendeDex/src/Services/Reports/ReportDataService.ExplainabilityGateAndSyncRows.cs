/*
 * Declares immutable positional records that serve as flat report rows, nested in the partial
 * ReportDataService; each pairs a UTC timestamp with mostly string fields, and rows compare by
 * value.
 */
namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public sealed partial record PayrollTaxReplayAuditRowDto;

    /// <summary>
    /// Positional parameters become init-only properties, so a row cannot change after it is built.
    /// </summary>
    public sealed record PayrollTaxExplainabilityRowDto(
        DateTime CapturedAtUtc,
        string PayrollBatchId,
        string PaycheckId,
        string EmployeeId,
        string ValidationStatus,
        string Explanation,
        string BracketBreakdown);

    public sealed record FilingGateExceptionRowDto(
        DateTime DetectedAtUtc,
        string Source,
        string Severity,
        string Reference,
        string Message,
        string RecommendedAction,
        string CorrectionTarget);

    /// <summary>
    /// ImportedTransactions is the only int field across these rows.
    /// </summary>
    public sealed record BankFeedSyncOpsRowDto(
        DateTime StartedAtUtc,
        string Provider,
        string Account,
        string Status,
        int ImportedTransactions,
        string StatementId,
        string TriggeredBy,
        string ErrorMessage);
}

/*
 * Declares nested, immutable row records that the partial ReportDataService uses to carry report
 * data for deposit batches, retro pay and correction audits, compliance scores and tax replay
 * audits. Being positional records, each gets init-only properties and value equality over all its
 * fields; none of them validates its values.
 */
using zendeDex.Models;
using zendeDex.Services.Payroll;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    #region Direct Deposit Batch Reports

    public sealed partial record DirectDepositBatchRowDto(DateTime PayDate, string Employee, string? BankName, decimal Amount, string PrenoteStatus);

    #endregion

    #region Retro Pay Audit Reports

    /// <summary>
    /// The two delta fields are plain decimals, so any sign or magnitude is accepted as given.
    /// </summary>
    public sealed record RetroPayAuditRowDto(string Employee, decimal HoursDelta, decimal NetPayDelta, DateTime CreatedAt, string CreatedBy);

    #endregion

    #region Payroll Corrections Audit Reports

    /// <summary>
    /// CorrectionType and Status are free strings rather than enums, so any text is carried
    /// through.
    /// </summary>
    public sealed record PayrollCorrectionsAuditRowDto(string Employee, string CorrectionType, decimal NetPayDelta, DateTime CreatedAt, string Status);

    #endregion

    #region Compliance Scoring Reports

    /// <summary>
    /// Score is an unconstrained int: the record enforces no range, and negatives are kept as
    /// given.
    /// </summary>
    public sealed record ComplianceScoringRowDto(DateTime Timestamp, int Score);

    #endregion

    #region Payroll Tax Replay Audit Reports

    public sealed partial record PayrollTaxReplayAuditRowDto(
        DateTime CapturedAtUtc,
        string PayrollBatchId,
        string Employee,
        string FilingStatus,
        string FederalRulesetVersion,
        string StateRulesetVersion,
        decimal DeclaredFederal,
        decimal ReplayedFederal,
        decimal FederalVariance,
        decimal DeclaredState,
        decimal ReplayedState,
        decimal StateVariance,
        decimal DeclaredNet,
        decimal RecomputedNet,
        decimal NetVariance,
        string ValidationStatus);

    #endregion
}

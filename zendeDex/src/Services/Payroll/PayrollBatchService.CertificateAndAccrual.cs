/*
 * Supports payroll batch finalization with static helpers that share no state. One walks an
 * exception chain to recognise a missing table among three payroll tax tables. Another reduces a
 * string to a short SHA-256 fingerprint. The certificate builder condenses the paychecks, the
 * batch's NACHA path, the approval flag and the captured tax snapshots into an audit trail entry
 * whose new values are serialized JSON. The accrual builder totals withholding and FICA over
 * non-void paychecks and files the liability under the batch pay date's year, quarter and month.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Audit;
using zendeDex.Models.Banking;
using zendeDex.Models.Payroll;
using zendeDex.Models.Tax;
using zendeDex.Services.Audit;
using zendeDex.Services.Banking;
using zendeDex.Services.Benefits;

namespace zendeDex.Services.Payroll;

public sealed partial class PayrollBatchService : IPayrollBatchService
{
    private static bool IsMissingOptionalPayrollTaxTableError(Exception ex)
    {
        // The message is checked at every depth of InnerException, so a wrapped database error
        // still matches. A message must contain both "no such table" and one of the three table
        // names; any other missing table returns false.
        for (Exception? e = ex; e is not null; e = e.InnerException)
        {
            if (!e.Message.Contains("no such table", StringComparison.OrdinalIgnoreCase))
                continue;
            if (e.Message.Contains("PayrollTaxComputationSnapshots", StringComparison.OrdinalIgnoreCase)
                || e.Message.Contains("PayrollTaxRulesetVersions", StringComparison.OrdinalIgnoreCase)
                || e.Message.Contains("PayrollTaxLiabilityAccruals", StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Collects the snapshot failure messages, snapshots and ruleset versions; only the snapshot
    /// and ruleset counts are read by the certificate builder.
    /// </summary>
    private sealed class TaxSnapshotCaptureResult
    {
        public List<string> Failures { get; } = [];
        public List<PayrollTaxComputationSnapshot> Snapshots { get; } = [];
        public List<PayrollTaxRulesetVersion> RulesetVersions { get; set; } = [];
    }

    private static string StableHash(string payload)
    {
        byte[] bytes = SHA256.HashData(Encoding.UTF8.GetBytes(payload));
        // Keeps the first 8 of 32 digest bytes, so the result is always 16 uppercase hex
        // characters whatever the payload length.
        return Convert.ToHexString(bytes[..8]);
    }

    private static AuditTrailEntry BuildFinalizationGateCertificateAudit(Guid companyId, PayrollBatch batch, IReadOnlyList<Paycheck> paychecks, string changedBy, bool requireApproval, TaxSnapshotCaptureResult taxCapture)
    {
        // Any ValidationStatus other than "Pass", compared case-insensitively, counts as a
        // warning, including null or empty.
        var unresolvedTaxSnapshots = taxCapture.Snapshots.Count(x => !string.Equals(x.ValidationStatus, "Pass", StringComparison.OrdinalIgnoreCase));
        var unresolved = new List<string>();
        if (unresolvedTaxSnapshots > 0)
            unresolved.Add($"Tax replay warnings detected on {unresolvedTaxSnapshots} snapshot(s); review before filing.");
        // Void direct-deposit checks also trigger this, unlike NetDirectDeposit below.
        if (paychecks.Any(x => x.IsDirectDeposit) && string.IsNullOrWhiteSpace(batch.NachaFilePath) == true)
            unresolved.Add("Direct deposit checks exist and NACHA is not attached to this batch.");
        if (!requireApproval)
            unresolved.Add("Approval requirement was overridden for this finalization.");
        // Ensures FollowUpActions is never an empty list.
        if (unresolved.Count == 0)
            unresolved.Add("No follow-up actions required.");

        // Each warning costs 2 points, capped at 20: 3 warnings give 94, ten or more give 80, and
        // an approval override takes 5 more, so 10 warnings plus an override give 75.
        var certificateScore = 100 - Math.Min(20, unresolvedTaxSnapshots * 2);
        if (!requireApproval)
            certificateScore -= 5;
        certificateScore = Math.Max(0, certificateScore);

        // Status and the risk fields below depend only on tax warnings; a missing NACHA file or an
        // approval override changes only the follow-up list and the score.
        var status = unresolvedTaxSnapshots == 0 ? "Ready" : "Needs Review";
        // TotalGross, TotalNet and TotalTax sum every paycheck passed in, void or not. TotalTax
        // adds federal, state and local withholding plus employee Social Security and Medicare.
        var newValues = new
        {
            CertificateType = "PayrollFinalizationGateCertificate",
            GeneratedUtc = DateTime.UtcNow,
            Status = status,
            FilingCertified = true,
            CertificateScore = certificateScore,
            PayrollBatchId = batch.BatchId,
            batch.PayPeriodStart,
            batch.PayPeriodEnd,
            batch.PayDate,
            batch.ApprovalStatus,
            IsLocked = batch.IsPeriodLocked,
            PaycheckCount = paychecks.Count,
            TaxComputationWarnings = unresolvedTaxSnapshots,
            TotalGross = Round2(paychecks.Sum(x => x.GrossPay)),
            TotalNet = Round2(paychecks.Sum(x => x.NetPay)),
            TotalTax = Round2(paychecks.Sum(x => x.FederalWithholding + x.StateWithholding + x.LocalWithholding + x.SocialSecurityTax + x.MedicareTax)),
            NetDirectDeposit = Round2(paychecks.Where(x => x.IsDirectDeposit && !x.IsVoid).Sum(x => x.NetPay)),
            TaxSnapshots = taxCapture.Snapshots.Count,
            TaxRulesetVersions = taxCapture.RulesetVersions.Count,
            FollowUpActions = unresolved,
            GeneratedBy = changedBy
        };

        // Warnings raise risk from Low/10 to Medium/35. Old values and field changes are empty
        // JSON because the certificate is a new record, not an edit.
        return new AuditTrailEntry
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            TimestampUtc = DateTime.UtcNow,
            UserId = changedBy,
            UserName = changedBy,
            UserRole = "Payroll",
            Module = "Payroll",
            ActionType = "PayrollFinalizationGateCertificate",
            EntityType = nameof(PayrollBatch),
            EntityId = batch.BatchId.ToString(),
            StoreLocation = "Main",
            DeviceId = Environment.MachineName,
            IpAddress = "127.0.0.1",
            SessionId = string.Empty,
            RiskLevel = unresolvedTaxSnapshots > 0 ? "Medium" : "Low",
            RiskScore = unresolvedTaxSnapshots > 0 ? 35 : 10,
            Reference = $"GateStatus:{status}",
            SourceTransactionId = batch.BatchId.ToString(),
            SourceLedgerEntryId = string.Empty,
            OldValuesJson = "{}",
            NewValuesJson = JsonSerializer.Serialize(newValues),
            FieldChangesJson = "[]"
        };
    }

    private static PayrollTaxLiabilityAccrual? TryBuildPayrollTaxLiabilityAccrual(
        Guid companyId,
        PayrollBatch batch,
        IReadOnlyList<Paycheck> paychecks)
    {
        // Void checks are left out, so an empty or all-void batch yields null and no accrual.
        var active = paychecks.Where(p => !p.IsVoid).ToList();
        if (active.Count == 0)
            return null;

        // Time of day is dropped so PayDate and the year, quarter and month all come from the
        // calendar date.
        var payDate = batch.PayDate.Date;
        var taxYear = payDate.Year;
        // Months 1–3 map to quarter 1 and so on; August gives (7 / 3) + 1 = 3.
        var taxQuarter = ((payDate.Month - 1) / 3) + 1;
        var fedWh = active.Sum(p => p.FederalWithholding);
        var stateWh = active.Sum(p => p.StateWithholding);
        var ssEe = active.Sum(p => p.SocialSecurityTax);
        var medEe = active.Sum(p => p.MedicareTax);

        // Doubling adds an equal employer share, so 62.00 of employee Social Security becomes
        // 124.00. Local withholding is not carried into the accrual.
        var form941Ss = Round2(ssEe * 2m);
        var form941Med = Round2(medEe * 2m);

        return new PayrollTaxLiabilityAccrual
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            PayrollBatchId = batch.BatchId,
            FinalizedUtc = DateTime.UtcNow,
            PayDate = payDate,
            TaxYear = taxYear,
            TaxQuarter = taxQuarter,
            LiabilityMonth = payDate.Month,
            FederalWithholding = Round2(fedWh),
            StateWithholding = Round2(stateWh),
            Form941SocialSecurityTax = form941Ss,
            Form941MedicareTax = form941Med,
            PeriodStart = batch.PayPeriodStart.Date,
            PeriodEnd = batch.PayPeriodEnd.Date
        };
    }

}

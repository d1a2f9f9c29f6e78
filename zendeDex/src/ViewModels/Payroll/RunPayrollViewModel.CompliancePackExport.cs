/*
 * Assembles a payroll compliance evidence pack from the run's current state: company details, pay
 * window, readiness and preflight results, batch approval and lock status, totals and a row per
 * employee. If the static support-ops service is present, it first exports a support bundle for
 * the same company and period and records that bundle's path in the pack. The payload is hashed,
 * wrapped with the hash, and saved as indented JSON to a file the user picks, after which the
 * saved path and a status message are recorded.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Payroll.SalonManagement;
using zendeDex.Views.Payroll;
using Microsoft.Extensions.DependencyInjection;

namespace zendeDex.ViewModels.Payroll;

public sealed partial class RunPayrollViewModel : ViewModelBase
{
    private async Task ExportCompliancePackAsync()
    {
        var company = await _companyService.GetByIdAsync(_companyId);
        var supportBundlePath = string.Empty;
        // When the service is absent the path stays empty, which selects the status message
        // without the support-bundle note.
        if (App.PayrollSupportOpsService is not null)
        {
            // This export runs before the save dialog, so it happens even if the user later
            // cancels.
            supportBundlePath = await App.PayrollSupportOpsService.ExportSupportBundleAsync(
                _companyId,
                PayPeriodStart.Date,
                PayPeriodEnd.Date);
        }

        // The fixed member order of this anonymous type sets the JSON property order that the hash
        // depends on. If the company lookup yields null, its fields serialize as null, but Id
        // still comes from _companyId. Enum values are turned into strings so the pack shows their
        // names instead of numbers. ToList snapshots each collection at this moment.
        var payload = new
        {
            ExportType = "PayrollComplianceEvidencePack",
            ExportedAt = DateTime.Now,
            Company = new
            {
                Id = _companyId,
                company?.Name,
                company?.LegalName,
                company?.State,
                CompanyDepositFrequency = company?.DepositFrequency,
                CompanyFilingFrequency = company?.FilingFrequency
            },
            PayrollWindow = new
            {
                PayPeriodStart,
                PayPeriodEnd,
                PayDate
            },
            Readiness = new
            {
                FinalizationReadinessStatus,
                FinalizationReadinessScoreDisplay,
                FinalizationReadinessSummary,
                Blockers = FinalizationReadinessBlockers.ToList(),
                Recommendations = FinalizationReadinessRecommendations.ToList(),
                PreflightSummary,
                PreflightIssues = PreflightIssues.Select(x => new { x.Severity, x.Message }).ToList()
            },
            BatchGovernance = new
            {
                CurrentBatch?.BatchId,
                BatchStatus = CurrentBatch?.Status.ToString(),
                ApprovalStatus = CurrentBatch?.ApprovalStatus.ToString(),
                CurrentBatch?.ReviewedBy,
                CurrentBatch?.ReviewedAt,
                CurrentBatch?.ApprovedBy,
                CurrentBatch?.ApprovedAt,
                CurrentBatch?.IsPeriodLocked,
                LockIndicator = LockIndicatorText,
                IsReadOnlyLockMode,
                ExportedBy = Environment.UserName
            },
            FinancialTotals = new
            {
                BatchGross,
                BatchTaxes,
                BatchNet,
                DeferredFederalOutstanding,
                DeferredStateOutstanding,
                ProjectedDeferredFederalOutstanding,
                ProjectedDeferredStateOutstanding
            },
            EmployeePayrollRows = Employees.Select(x => new
            {
                x.Employee.Id,
                Name = x.EmployeeName,
                PayType = x.Employee.PayType.ToString(),
                x.RegularHours,
                x.OvertimeHours,
                x.PtoHours,
                x.SickHours,
                x.HolidayHours,
                x.PieceWork,
                x.Bonus,
                x.Commission,
                x.TipCash,
                x.TipCheck,
                x.TipTotal,
                x.GrossPay,
                x.NetPay,
                x.TotalTaxes,
                x.FederalWithholding,
                x.StateWithholding,
                x.LocalWithholding,
                x.SocialSecurityTax,
                x.MedicareTax,
                x.GarnishmentWithholding,
                x.TaxFallbackNote
            }).ToList(),
            ExternalSupportBundlePath = supportBundlePath
        };

        // The hash covers the compact serialization of the payload alone, not the indented file
        // text written later. To check a saved pack, re-serialize its Evidence compactly with the
        // same property order and compare. Hashing the file bytes as written will not match.
        var payloadHash = ComputeSha256(JsonSerializer.Serialize(payload, new JsonSerializerOptions { WriteIndented = false }));
        // GeneratedAtLocal comes from a separate DateTime.Now call, so it can differ slightly from
        // Evidence.ExportedAt.
        var packWithHash = new
        {
            ExportType = "PayrollComplianceEvidencePack",
            GeneratedAtLocal = DateTime.Now,
            EvidenceHashSha256 = payloadHash,
            Evidence = payload
        };

        // The suggested name combines the period end date with the current time to the second. For
        // example, a period ending 31 March exported at 14:05:09 suggests
        // PayrollComplianceEvidence_yyyyMMdd_140509.json, with the period-end date in the yyyyMMdd
        // position.
        var dialog = new SaveFileDialog
        {
            Filter = "JSON files (*.json)|*.json",
            FileName = $"PayrollComplianceEvidence_{PayPeriodEnd:yyyyMMdd}_{DateTime.Now:HHmmss}.json"
        };

        // ShowDialog returns a nullable bool, and cancelling or closing the dialog writes nothing.
        if (dialog.ShowDialog() == true)
        {
            var json = JsonSerializer.Serialize(packWithHash, new JsonSerializerOptions { WriteIndented = true });
            // An existing file at the chosen path is overwritten.
            await File.WriteAllTextAsync(dialog.FileName, json);
            // This path is only set after the write completes, because an exception from the write
            // skips it.
            _lastCompliancePackPath = dialog.FileName;
            StatusMessage = string.IsNullOrWhiteSpace(supportBundlePath)
                ? $"Compliance evidence exported: {Path.GetFileName(dialog.FileName)}"
                : $"Compliance evidence exported: {Path.GetFileName(dialog.FileName)} (support bundle linked)";
        }
    }
}

/*
 * Builds the payroll tax replay audit report for one company. It takes the newest tax computation
 * snapshots in a date range and joins them in memory to their paychecks and employees. Each
 * snapshot becomes a row that compares its stored withholding with the replay values recorded in
 * its trace. Paychecks and employees are fetched in two batched queries keyed by ids gathered from
 * the snapshots, so building each row needs only dictionary lookups. The trace and the paycheck's
 * withholding-override snapshot are parsed per row by helpers that the explainability report also
 * uses.
 */
using System.Text.Json;
using zendeDex.Data.Meridian;
using zendeDex.Database;
using zendeDex.EFile;
using zendeDex.Models;
using zendeDex.Models.Meridian;
using zendeDex.Models.Payroll;
using zendeDex.Models.Shared;
using zendeDex.Services.Reports.Builders;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public async Task<IReadOnlyList<PayrollTaxReplayAuditRowDto>> GetPayrollTaxReplayAuditAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;
        // Dates are compared by UTC calendar day, so the end date includes its whole day; only the
        // 250 newest snapshots in the range are kept.
        var snapshots = await db.PayrollTaxComputationSnapshots.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .Where(x => x.CapturedAtUtc.Date >= start && x.CapturedAtUtc.Date <= end)
            .OrderByDescending(x => x.CapturedAtUtc)
            .Take(250)
            .ToListAsync(cancellationToken);

        if (snapshots.Count == 0)
            return Array.Empty<PayrollTaxReplayAuditRowDto>();

        var batchIds = snapshots.Select(x => x.PayrollBatchId).Distinct().ToList();
        var paycheckIds = snapshots.Select(x => x.PaycheckId).Distinct().ToList();

        // Global query filters are bypassed so that a snapshot still finds its paycheck and
        // employee even when the context's filters would hide those rows.
        var paychecks = await db.Paychecks
            .AsNoTracking()
            .IgnoreQueryFilters()
            .Where(x => paycheckIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        var employeeIds = paychecks.Values.Select(x => x.EmployeeId).Distinct().ToList();
        var employees = await db.Employees
            .AsNoTracking()
            .IgnoreQueryFilters()
            .Where(x => employeeIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        return snapshots.Select(row =>
        {
            var hasPaycheck = paychecks.TryGetValue(row.PaycheckId, out var paycheck);
            // The name is looked up through the paycheck's employee id, not the snapshot's; if
            // either the paycheck or the employee is not found, the snapshot's employee id is
            // shown instead.
            var employeeName = hasPaycheck && employees.TryGetValue(paycheck!.EmployeeId, out var emp)
                ? $"{emp.LastName}, {emp.FirstName}"
                : row.EmployeeId.ToString();
            var trace = ParseTrace(row.TraceJson);
            var bracketBreakdown = ParseBracketBreakdown(row.TraceJson);
            // A missing replay key falls back to the stored amount, so that component adds nothing
            // to drift.
            var replayFederal = trace.GetValueOrDefault("replayFederalFromRuleset", row.FederalWithholding);
            var replayState = trace.GetValueOrDefault("replayStateFromRuleset", row.StateWithholding);
            // Drift sums four absolute gaps, and a null stored override counts as 0. For example,
            // replay federal 105 against stored 100, equal state amounts, and a stored federal
            // override of 20 with none in the trace give 5 + 0 + 20 + 0 = 25.
            var drift = Math.Abs(replayFederal - row.FederalWithholding) +
                        Math.Abs(replayState - row.StateWithholding) +
                        Math.Abs((row.FederalOverrideAmount ?? 0m) - trace.GetValueOrDefault("federalOverrideAmount", 0m)) +
                        Math.Abs((row.StateOverrideAmount ?? 0m) - trace.GetValueOrDefault("stateOverrideAmount", 0m));
            var withholdingSnapshot = ParseWithholdingSnapshotDetails(hasPaycheck ? paycheck!.WithholdingOverridesSnapshotJsonUtf8 : null);
            // The hash falls back to the snapshot's finalization readiness hash; the trailing
            // space separates this text from the fallback value appended when the row is built.
            var withholdingGuard = $"Source={withholdingSnapshot.GetValueOrDefault("Source", "—")}; Version={withholdingSnapshot.GetValueOrDefault("Version", "—")}; SnapshotHash={withholdingSnapshot.GetValueOrDefault("Hash", row.PayrollFinalizationReadinessHash)} ";
            // Warnings are split on semicolons, trimmed and stripped of empty entries, and only
            // the first three are rejoined; a null string yields empty text. The paycheck passed
            // to the drilldown is null when its lookup failed.
            return new PayrollTaxReplayAuditRowDto(
                row.CapturedAtUtc,
                row.PayrollBatchId.ToString(),
                row.PaycheckId.ToString(),
                row.EmployeeId.ToString(),
                employeeName,
                row.FederalRulesetVersion,
                row.StateRulesetVersion,
                row.FilingStatus.ToString(),
                row.FederalWithholding,
                row.StateWithholding,
                row.FederalOverrideAmount,
                row.StateOverrideAmount,
                drift,
                row.ValidationStatus,
                withholdingGuard + withholdingSnapshot.GetValueOrDefault("Fallback", "NoFallback"),
                bracketBreakdown,
                string.Join("; ", (row.RuleEvaluationWarnings ?? string.Empty).Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Take(3)),
                BuildWithholdingDrilldownText(BuildPayrollTaxDrilldown(row, paycheck, withholdingSnapshot)));
        }).ToList();
    }
}

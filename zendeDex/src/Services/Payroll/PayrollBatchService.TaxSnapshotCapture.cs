/*
 * Replays federal, state and local withholding for each paycheck in a batch and records the
 * results as tax computation snapshots, along with the ruleset versions they relied on. Employee
 * tax setups, employees and earlier non-void paychecks are loaded in three bulk queries. The
 * paychecks are then walked in order, with federal configs cached by year and state configs cached
 * by state and year. A paycheck may add failures for a missing ruleset, a negative tax or a net
 * pay mismatch. Every paycheck adds a Pass or Warn snapshot and two ruleset-version rows, and
 * duplicate version rows are removed at the end.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Accounting;
using zendeDex.Models.Payroll;
using zendeDex.Models.Tax;
using System.Text.Json;
using System;

namespace zendeDex.Services.Payroll;

public sealed partial class PayrollBatchService : IPayrollBatchService
{
    /// <summary>
    /// Builds the snapshots, failures and ruleset versions in memory only. Nothing is written
    /// through db here, so persisting the result is left to the caller.
    /// </summary>
    private async Task<TaxSnapshotCaptureResult> BuildTaxSnapshotCaptureAsync(
        CompanyDbContext db,
        Guid companyId,
        PayrollBatch batch,
        IReadOnlyList<Paycheck> paychecks,
        CancellationToken cancellationToken = default)
    {
        var result = new TaxSnapshotCaptureResult();
        // Without a tax table reader the capture is skipped entirely. The result is empty and has
        // no failures, so the caller cannot tell this case apart from a clean run.
        if (_taxTableReader is null || paychecks.Count == 0)
            return result;

        var employeeIds = paychecks.Select(x => x.EmployeeId).Distinct().ToList();
        // ToDictionaryAsync throws on a duplicate key, so each employee must have at most one tax
        // setup row.
        var employeeTaxSetups = await db.EmployeeTaxSetups
            .AsNoTracking()
            .Where(x => employeeIds.Contains(x.EmployeeId))
            .ToDictionaryAsync(x => x.EmployeeId, cancellationToken);
        var employees = await db.Employees
            .AsNoTracking()
            .Where(x => employeeIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);
        // The caches store null results too. A year or state with no ruleset is therefore queried
        // once, not once per paycheck.
        var federalCache = new Dictionary<int, FederalTaxConfig?>();
        var stateCache = new Dictionary<(string State, int Year), StateIncomeTaxConfig?>();
        var selectedCompany = _companyService is null
            ? null
            : await _companyService.GetByIdAsync(companyId, cancellationToken);

        var taxYears = paychecks.Select(p => p.PayDate.Year).Distinct().ToList();
        var maxPayDate = paychecks.Max(p => p.PayDate);
        var priorPaychecks = await db.Paychecks
            .AsNoTracking()
            .Where(p => employeeIds.Contains(p.EmployeeId)
                        && taxYears.Contains(p.PayDate.Year)
                        && p.PayDate < maxPayDate
                        && !p.IsVoid)
            .ToListAsync(cancellationToken);

        // A single timestamp is shared by every snapshot and ruleset row from this call.
        var now = DateTime.UtcNow;
        foreach (var check in paychecks)
        {
            var year = check.PayDate.Year;
            if (!federalCache.TryGetValue(year, out var federalConfig))
            {
                federalConfig = await _taxTableReader.GetFederalConfigAsync(year, cancellationToken);
                federalCache[year] = federalConfig;
            }

            employees.TryGetValue(check.EmployeeId, out var employee);
            var state = employee is not null
                ? WorkStateResolver.ResolveWorkStateCode(employee) ?? "NC"
                : "NC";
            var stateCacheKey = (state, year);
            if (!stateCache.TryGetValue(stateCacheKey, out var stateConfig))
            {
                // An unsupported state caches null. That suppresses the missing-ruleset failure
                // below and leaves the state replay without a config.
                stateConfig = StateWithholdingEngine.IsSupported(state)
                    ? await _taxTableReader.GetStateIncomeTaxConfigAsync(state, year, cancellationToken)
                    : null;
                stateCache[stateCacheKey] = stateConfig;
            }

            var recomputedNetPay = Round2(check.GrossPay - check.FederalWithholding - check.StateWithholding - check.LocalWithholding
                                      - check.SocialSecurityTax - check.MedicareTax - check.BenefitPreTaxDeductions
                                      - check.BenefitPostTaxDeductions - check.GarnishmentWithholding
                                      - check.OtherDeductions - check.AdditionalDeductions);

            // A missing federal table is tolerated only when the paycheck accrued deferred federal
            // withholding.
            if (federalConfig is null && check.DeferredFederalWithholdingAccrued <= 0)
                result.Failures.Add($"Missing federal tax ruleset for year {year} without deferred withholding capture.");
            if (check.StateWithholding > 0
                && StateWithholdingEngine.IsSupported(state)
                && stateConfig is null
                && check.DeferredStateWithholdingAccrued <= 0)
                result.Failures.Add($"Missing {state} state tax ruleset for year {year} while state withholding exists and no deferral was captured.");
            if (check.FederalWithholding < 0 || check.StateWithholding < 0 || check.SocialSecurityTax < 0 || check.MedicareTax < 0)
                result.Failures.Add($"Negative withholding/tax detected for employee {check.EmployeeId}.");
            if (Math.Abs(check.NetPay - recomputedNetPay) > 0.05m)
                result.Failures.Add($"Net pay mismatch for employee {check.EmployeeId}: expected {recomputedNetPay:N2} got {check.NetPay:N2}.");

            // Filing status is resolved twice on purpose. The snapshot records "Unknown" when none
            // is set, while the bracket replay assumes "Single".
            var filingStatus = employeeTaxSetups.TryGetValue(check.EmployeeId, out var taxSetupForStatus)
                ? string.IsNullOrWhiteSpace(taxSetupForStatus.FilingStatus) ? "Unknown" : taxSetupForStatus.FilingStatus
                : "Unknown";
            var snapTaxableWages = Round2(Benefits.PaycheckTaxableWageHelper.FederalTaxableWages(check));
            employeeTaxSetups.TryGetValue(check.EmployeeId, out var taxSetup);
            var filingStatusForBracket = taxSetup is null || string.IsNullOrWhiteSpace(taxSetup.FilingStatus)
                ? "Single"
                : taxSetup.FilingStatus;
            var payPeriodsPerYear = employee is null ? 26 : ResolvePayPeriodsPerYear(employee.PayFrequency);
            // Negative allowances from the setup are clamped to zero.
            var stateAllowances = Math.Max(0, taxSetup?.StateWithholdingAllowances ?? 0);
            // The strict less-than excludes checks with the same pay date, including others in
            // this batch. priorPeriodsSameYear counts paychecks, not distinct pay periods.
            var priorChecksSameYear = priorPaychecks.Where(p => p.EmployeeId == check.EmployeeId && p.PayDate.Year == year && p.PayDate < check.PayDate).ToList();
            var priorWagesSameYear = Round2(priorChecksSameYear.Sum(p =>
                Benefits.PaycheckTaxableWageHelper.FederalTaxableWages(p)));
            var priorPeriodsSameYear = priorChecksSameYear.Count;
            // With no federal config the expected amount is 0, so the whole withheld amount
            // becomes the delta.
            var expectedFederal = federalConfig is null
                ? 0m
                : FederalWithholdingEngine.CalculatePerPayPeriodWithholding(
                    snapTaxableWages,
                    federalConfig,
                    taxSetup,
                    payPeriodsPerYear,
                    priorWagesSameYear,
                    priorPeriodsSameYear);

            // No deferral codes are collected here, so the trace always records an empty array.
            var deferralCodes = Array.Empty<string>();
            var expectedState = CalculateStateReplay(
                snapTaxableWages,
                stateConfig,
                filingStatusForBracket,
                payPeriodsPerYear,
                stateAllowances,
                priorWagesSameYear,
                priorPeriodsSameYear);
            var localJurisdiction = ResolveMdLocalJurisdictionCode(employee, selectedCompany);
            // Local replay runs only for a state that supports local wage tax and has a loaded
            // config; otherwise the expected amount is 0.
            var expectedLocal = StateLocalWithholdingSupport.SupportsLocalWageTax(state) && stateConfig is not null
                ? MarylandLocalWithholdingEngine.CalculatePerPayPeriodLocal(
                    stateConfig,
                    localJurisdiction,
                    snapTaxableWages,
                    filingStatusForBracket,
                    payPeriodsPerYear,
                    priorWagesSameYear,
                    priorPeriodsSameYear,
                    stateAllowances)
                : 0m;

            var deltaFed = Round2(check.FederalWithholding - expectedFederal);
            var deltaState = Round2(check.StateWithholding - expectedState);
            var deltaLocal = Round2(check.LocalWithholding - expectedLocal);
            // A federal or state gap above 1.00 gives Warn. A local gap counts only when the
            // paycheck actually withheld local tax. For example, federal 120.40 against an
            // expected 119.10 is a delta of 1.30, which gives Warn, while a delta of 0.90 gives
            // Pass.
            var status = Math.Abs(deltaFed) > 1.0m || Math.Abs(deltaState) > 1.0m || (check.LocalWithholding > 0 && Math.Abs(deltaLocal) > 1.0m)
                ? "Warn"
                : "Pass";

            var federalVersion = BuildFederalVersionKey(federalConfig, year);
            var stateVersion = BuildStateVersionKey(stateConfig, state, year);
            // The snapshot keeps rounded stored amounts. Local withholding, the expected amounts
            // and the deltas appear only inside TraceJson.
            result.Snapshots.Add(new PayrollTaxComputationSnapshot
            {
                CompanyId = companyId,
                PayrollBatchId = batch.BatchId,
                PaycheckId = check.Id,
                EmployeeId = check.EmployeeId,
                TaxYear = year,
                FederalRulesetVersion = federalVersion,
                StateRulesetVersion = stateVersion,
                FilingStatus = filingStatus,
                GrossPay = Round2(check.GrossPay),
                TaxableWages = snapTaxableWages,
                FederalWithholding = Round2(check.FederalWithholding),
                StateWithholding = Round2(check.StateWithholding),
                SocialSecurityTax = Round2(check.SocialSecurityTax),
                MedicareTax = Round2(check.MedicareTax),
                NetPay = Round2(check.NetPay),
                TraceJson = JsonSerializer.Serialize(new
                {
                    filingStatus,
                    state,
                    year,
                    standardDeduction = federalConfig?.StandardDeduction ?? 0m,
                    supplementalRate = federalConfig?.SupplementalRate ?? 0m,
                    bracketCount = federalConfig?.Brackets.Count ?? 0,
                    stateMethod = stateConfig?.CalculationMethod,
                    stateFlatRate = stateConfig?.FlatRate ?? 0m,
                    priorCalendarYtdTaxableWages = priorWagesSameYear,
                    priorCompletedPayPeriodsSameCalendarYear = priorPeriodsSameYear,
                    localWithholdingAmount = check.LocalWithholding,
                    expectedFederal,
                    expectedState,
                    deltaFederal = deltaFed,
                    deltaState,
                    deferrals = deferralCodes,
                    methodologyNetPay = recomputedNetPay,
                    checkNetPay = check.NetPay
                }),
                ValidationStatus = status,
                CapturedAtUtc = now
            });

            result.RulesetVersions.Add(new PayrollTaxRulesetVersion
            {
                CompanyId = companyId,
                JurisdictionCode = "FED",
                TaxYear = year,
                VersionKey = federalVersion,
                SourceUpdatedAtUtc = null,
                CapturedAtUtc = now
            });
            result.RulesetVersions.Add(new PayrollTaxRulesetVersion
            {
                CompanyId = companyId,
                JurisdictionCode = state,
                TaxYear = year,
                VersionKey = stateVersion,
                SourceUpdatedAtUtc = null,
                CapturedAtUtc = now
            });

        }

        // The first row for each company, jurisdiction, year and version key is kept. Different
        // version keys for the same jurisdiction and year both survive.
        result.RulesetVersions = result.RulesetVersions
            .GroupBy(x => new { x.CompanyId, x.JurisdictionCode, x.TaxYear, x.VersionKey })
            .Select(g => g.First())
            .ToList();

        // Failures do not block any snapshots, so the caller must inspect result.Failures itself.
        return result;
    }
}

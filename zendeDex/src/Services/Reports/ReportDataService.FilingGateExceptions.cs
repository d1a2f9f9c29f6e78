/*
 * Builds the filing-gate report for one company as a flat list of rows, with every date comparison
 * on the calendar-date part so both ends of the filter range are inclusive. A first database
 * context reports tax snapshots in the range that have no decodable authority EIN and WV
 * attestation errors linked to those snapshots. A second context loads non-void paychecks, their
 * output submissions, active work geographies, employee names, erroring WV attestations and the WV
 * reporting rule. From these it adds exactly one readiness row each for the SSA W-2 upload, the
 * state output file and the WV work-location attestation, marked "Needs action" or "Done". Rows
 * from the EFTPS and state-reporting helpers are appended last, so the returned order follows
 * these steps.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Benefits;

namespace zendeDex.Services.Reports;

/// <summary>
/// Read-side aggregation for the full report catalog. Reads are wrapped in
/// <c>Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.AsNoTracking</c>.
/// </summary>
public sealed partial class ReportDataService
{
    /// <summary>
    /// The list is filled in step order and never sorted, so callers see the snapshot and
    /// attestation rows first, then the three readiness rows, then the rows from the two helpers.
    /// </summary>
    public async Task<IReadOnlyList<FilingGateExceptionRowDto>> GetFilingGateExceptionsAsync(Guid companyId, ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var exceptions = new List<FilingGateExceptionRowDto>();
        // The company may come back null; it is only read later in the WV scope test, where null
        // makes the company out of scope.
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken);

        // Authority resolution — pre-filing. The resolution itself requires a fresh
        // candidate-EIN search; here we report whatever the snapshots imply as missing
        // or blank so rep/master rows still appear in the gate report.
        await using (var companyCtx = _companyDbFactory.CreateDbContext(companyId))
        {
            // Snapshots are materialised once so the missing-authority scan and the snapshot id
            // set below read the same list.
            var snapshots = await companyCtx.PayrollTaxComputationSnapshots
                .AsNoTracking()
                .Where(x => x.PayDate.Date >= filter.StartDate.Date && x.PayDate.Date <= filter.EndDate.Date)
                .ToListAsync(cancellationToken);

            // A snapshot counts as missing when DecodeEin gives null, empty or whitespace for its
            // candidate hits JSON. Each such snapshot adds its own row, so two snapshots on one
            // pay date give two rows.
            var missingAuthority = snapshots.Where(x => string.IsNullOrWhiteSpace(DecodeEin(x.AuthorityCandidateEinHitsJson)) || string.IsNullOrWhiteSpace(DecodeEin(x.AuthorityCandidateEinHitsJson)!));
            foreach (var snapshot in missingAuthority)
            {
                exceptions.Add(new FilingGateExceptionRowDto(snapshot.PayDate.Date, $"Payroll {snapshot.PayrollId:N}", "Authority resolution", "State authority number not resolved.", "No resolved EIN/SUI candidate on the active tax snapshot for this pay date."));
            }

            // Maps employee id to the NameOrder display name; attestation rows fall back to the
            // formatted id when an employee is not found here.
            var employeeLookup = await companyCtx.Employees
                .AsNoTracking()
                .ToDictionaryAsync(x => x.Id, x => x.NameOrder(), cancellationToken);

            // EF Core turns Contains on this local set into an IN filter, so only attestations
            // tied to the snapshots loaded above are read; an empty set reads none.
            var snapshotIds = snapshots.Select(s => s.Id).ToHashSet();
            var attestations = await companyCtx.Wg2EmployeePeriodAttestations
                .AsNoTracking()
                .Where(a => snapshotIds.Contains(a.PayrollTaxComputationSnapshotId))
                .ToListAsync(cancellationToken);
            foreach (var a in attestations)
            {
                // Attestations without an error text add nothing. Rows are dated by the
                // attestation's exception period date, not by the snapshot's pay date.
                if (!string.IsNullOrWhiteSpace(a.AttestationError))
                {
                    // When the employee is missing, name stays null and the row uses "Employee"
                    // plus the id in N format (32 hex digits, no hyphens).
                    employeeLookup.TryGetValue(a.EmployeeId, out var name);
                    exceptions.Add(new FilingGateExceptionRowDto(a.ExceptionPeriodDate.Date, name ?? $"Employee {a.EmployeeId:N}", "WV W-2 Attestation", "W-2s blocked — WV attestation incomplete", a.AttestationError));
                }
            }
        }

        // Filing Readiness — pre-flight checklist of what must be done before filing.
        // Every row uses whole-period visibility so the UI can show blocked rows
        // greyed/disabled instead of silently hiding them.
        var period = filter.PeriodLabel;

        // A second context, opened only after the first is disposed, serves every readiness check
        // below.
        await using (var companyCtx2 = _companyDbFactory.CreateDbContext(companyId))
        {
            var paychecks = await companyCtx2.Paychecks
                .AsNoTracking()
                .Where(p => !p.IsVoid && p.PayDate.Date >= filter.StartDate.Date && p.PayDate.Date <= filter.EndDate.Date)
                .ToListAsync(cancellationToken);
            var checkIds = paychecks.Select(p => p.Id).ToHashSet();
            // Submissions with no PaycheckId are dropped, as are those whose paycheck is voided or
            // outside the range.
            var submissions = await companyCtx2.OutputSubmissions
                .AsNoTracking()
                .Where(s => s.PaycheckId != null && checkIds.Contains(s.PaycheckId.Value))
                .ToListAsync(cancellationToken);
            // Keyed by EmployeeId, so each employee may have at most one active geography; a
            // duplicate makes ToDictionaryAsync throw.
            var geoById = await companyCtx2.EmployeeWorkGeographies
                .AsNoTracking()
                .Where(g => g.Status == EmployeeWorkGeographyStatus.Active)
                .ToDictionaryAsync(g => g.EmployeeId, cancellationToken);
            var empById = await companyCtx2.Employees
                .AsNoTracking()
                .ToDictionaryAsync(e => e.Id, e => e.NameOrder(), cancellationToken);
            // These attestations are filtered by their own period date and a non-blank error, not
            // by the snapshot link used in the first block.
            var wg2Blocked = await companyCtx2.Wg2EmployeePeriodAttestations
                .AsNoTracking()
                .Where(a => a.ExceptionPeriodDate.Date >= filter.StartDate.Date
                         && a.ExceptionPeriodDate.Date <= filter.EndDate.Date
                         && !string.IsNullOrWhiteSpace(a.AttestationError))
                .ToListAsync(cancellationToken);

            // At most one rule row is read; when none exists, EffectiveRule is called with null.
            var rule = await companyCtx2.WestVirginiaLocationReportingRules.AsNoTracking().FirstOrDefaultAsync(cancellationToken);
            var effective = Models.WestVirginiaLocationReporting.EffectiveRule(rule);

            // Anything that is not weekly or biweekly, including a null or empty frequency, counts
            // as monthly.
            bool IsMonthly(Paycheck p) =>
                !string.Equals(p.PayFrequency, PayFrequencies.Weekly, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(p.PayFrequency, PayFrequencies.Biweekly, StringComparison.OrdinalIgnoreCase);

            var hasPaychecks = paychecks.Count > 0;
            var hasMonthly = paychecks.Any(IsMonthly);

            // 1. SSA / W-2 electronic
            var w2Att = submissions.Where(s => s.OutputFormType == TaxRegulatoryOutputFormTypes.WageTaxWg2Cover).ToList();
            // The branches run in priority order and the first match is the row's message. For
            // example, if one cover output failed SSA validation and another is superseded, the
            // validation message is shown.
            if (!hasPaychecks)
            {
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "SSA / W-2 electronic upload", "Needs action", "No paychecks in the selected period.", period));
            }
            else if (w2Att.Count == 0)
            {
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "SSA / W-2 electronic upload", "Needs action", "No W-2 EFW2 (WAGE_TAX_WG2_COVER) outputs were generated for this period.", period));
            }
            else if (w2Att.Any(s => !Common.Services.SsaElectronicW2EligibilityEvaluator.AttestationSatisfiesEligibility(s)))
            {
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "SSA / W-2 electronic upload", "Needs action", "A W-2 eligibility class attestation is missing a durable electronically-furnished YES answer. Resolve in W-2 SSA Readiness.", period));
            }
            else if (w2Att.Any(s => string.Equals(s.Status, TaxRegulatoryArtifactStatuses.SsaValidationErrors, StringComparison.OrdinalIgnoreCase)))
            {
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "SSA / W-2 electronic upload", "Needs action", "A W-2 EFW2 artifact failed SSA validation. Fix the source data and regenerate.", period));
            }
            else if (w2Att.Any(s => string.Equals(s.Status, TaxRegulatoryArtifactStatuses.Superseded, StringComparison.OrdinalIgnoreCase)))
            {
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "SSA / W-2 electronic upload", "Needs action", "The W-2 EFW2 artifact has been superseded. Regenerate and attest against the active artifact.", period));
            }
            else if (!w2Att.Any(s => !string.IsNullOrWhiteSpace(s.AttestedUploadedToSsaBy)))
            {
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "SSA / W-2 electronic upload", "Needs action", "No W-2 filing has been recorded as uploaded to SSA. Complete the W-2 SSA Readiness attestation.", period));
            }
            else
            {
                // The name comes from the first submission in query order that has an uploader
                // recorded.
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "SSA / W-2 electronic upload", "Done", $"Recorded as uploaded by {w2Att.First(s => !string.IsNullOrWhiteSpace(s.AttestedUploadedToSsaBy)).AttestedUploadedToSsaBy}.", period));
            }

            // 2. State output (and attestation) — follows the company's selected BusinessDataFileTransmissionAdapterId.
            var companyRow = await companyCtx2.Companies.AsNoTracking().FirstAsync(cancellationToken);
            // FirstAsync throws when the company database has no Companies row.
            var transmissionAdapterId = companyRow.BusinessDataFileTransmissionAdapterId;
            var stateAdapters = TaxRegulatoryOutputDeliveryExpectations.GenerationAdapterIdsWithTransmissionStatusExpectations;
            // The state rows are narrowed by the selected adapter id, so outputs from another
            // adapter do not count.
            var stateRows = submissions.Where(s => string.Equals(s.AdapterId, transmissionAdapterId, StringComparison.OrdinalIgnoreCase)).ToList();
            // A blank adapter id always produces this row, whatever stateRows holds.
            if (string.IsNullOrWhiteSpace(transmissionAdapterId))
            {
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "State output file", "Needs action", "No state transmission adapter is selected on this company. Pick one adapter and click Generate per state — the same shared action works for brameTia native BDF and every catalog adapter.", period));
            }
            else if (stateRows.Count == 0)
            {
                // Falls back to the raw adapter id when no delivery expectation is registered for
                // it or its label is null.
                var label = TaxRegulatoryOutputDeliveryExpectations.GetOrDefault(transmissionAdapterId)?.OutputCatalogLabel ?? transmissionAdapterId;
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "State output file", "Needs action", $"No state outputs are tagged for the selected transmission adapter ({label}) in this period. Use the shared Generate action to pick the adapter and produce output.", period));
            }
            else if (stateRows.Any(s => string.Equals(s.Status, TaxRegulatoryArtifactStatuses.Failed, StringComparison.OrdinalIgnoreCase)))
            {
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "State output file", "Needs action", "A tagged state output is failed or regulator-rejected. Inspect the row, fix the source data, then regenerate.", period));
            }
            else if (stateRows.Any(s => string.Equals(s.Status, TaxRegulatoryArtifactStatuses.Superseded, StringComparison.OrdinalIgnoreCase)))
            {
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "State output file", "Needs action", "The tagged state output (sorter or coverLetter) has been superseded. Regenerate and attest against the active artifacts.", period));
            }
            else if (!stateRows.Any(s => s.Attested))
            {
                // Done needs only one attested tagged row, and only once no tagged row is failed
                // or superseded.
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "State output file", "Needs action", "No tagged state output has been attested as filed. Complete the State Submission attestation.", period));
            }
            else
            {
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "State output file", "Done", "Filed.", period));
            }

            // 3. WV location attestation
            var wvSelected = companyRow.OwnerStateId is { } c && company != null
                             && company.StateTaxCountryId.HasValue
                             && Common.Services.PayrollNetTakeHomeWorkFundsService.CompanyRequiresWestVirginiaLocationReportingAttestation(
                                 c, companyCtx2, companyRow.IsRegisteredInThisState, 0m);
            // In scope only when the owner state is set, the company was found with a
            // StateTaxCountryId, and the shared WV requirement check passes with a zero amount;
            // otherwise the row is Done as out of scope.
            if (!wvSelected)
            {
                exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "WV work-location attestation", "Done", "Not in W-2 location-reporting scope for this payroll.", period));
            }
            else
            {
                var pool = paychecks.ToList();
                // The monthly narrowing applies only when the effective rule is enabled, bills
                // monthly and at least one paycheck is monthly. Otherwise every paycheck in the
                // period is checked.
                var monthlyContext = effective.IsEnabled && effective.BillingFrequency == BillingFrequency.Monthly && pool.Any(IsMonthly);
                var inScope = monthlyContext ? pool.Where(IsMonthly).ToList() : pool;
                var gaps = new List<string>();
                if (inScope.Count == 0 && hasPaychecks)
                {
                    gaps.Add(monthlyContext ? "no monthly-pay-frequency paycheck found for monthly WV billing" : "no paycheck in period");
                }
                else if (inScope.Count == 0)
                {
                    // With no paychecks, this one gap carries the action text, so the row goes to
                    // Needs action rather than Done.
                    gaps.Add("Needs action: no paychecks in the selected period.");
                }

                // Paychecks are checked one by one, so an employee with several paychecks can add
                // the same gap several times. An attestation error or a missing geography ends the
                // checks for that paycheck.
                foreach (var pay in inScope)
                {
                    var hasGeo = geoById.TryGetValue(pay.EmployeeId, out var geo);
                    var name = empById.TryGetValue(pay.EmployeeId, out var n) ? n : $"Employee {pay.EmployeeId:N}";
                    if (wg2Blocked.Count > 0)
                    {
                        // The attestation is matched by employee only, so any blocked attestation
                        // for that employee in the period blocks each of their paychecks.
                        var wg2 = wg2Blocked.FirstOrDefault(a => a.EmployeeId == pay.EmployeeId);
                        if (wg2 != null)
                        {
                            gaps.Add($"{name} — W-2 in attestation error: {wg2.AttestationError}");
                            continue;
                        }
                    }
                    if (!hasGeo)
                    {
                        gaps.Add($"{name} — missing work geography");
                        continue;
                    }
                    // Zero-gross paychecks skip the home-address check; any non-zero gross,
                    // negative included, is checked.
                    if (pay.GrossPay != 0m)
                    {
                        if (string.IsNullOrWhiteSpace(geo!.HomeAddressForReporting))
                        {
                            gaps.Add($"{name} — missing home address for W-2 location reporting");
                        }
                    }
                    // This county check does not depend on the home-address check, so one paycheck
                    // can add two gaps.
                    if (effective.EmploymentLocationPlaceholderReportInWorkCounty
                        && effective.BillingFrequency == BillingFrequency.Monthly
                        && string.IsNullOrWhiteSpace(geo!.OutsideWvModalWorkCountyName))
                    {
                        gaps.Add($"{name} — missing outside-WV modal work county");
                    }
                }

                if (gaps.Count == 0)
                {
                    // Counts marked paychecks over the whole period, not just those in scope. For
                    // example, with 3 monthly paychecks in scope out of 5, of which 4 are marked,
                    // the text reads "3 in-scope … 4 individually marked".
                    var empAttested = paychecks.Count(p => !string.IsNullOrWhiteSpace(p.AttestedWv145WDotsTransmittedBy));
                    exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "WV work-location attestation", "Done", $"{inScope.Count} in-scope WV payrolls attested; {empAttested} individually marked on payroll results.", period));
                }
                else
                {
                    // Shows the full count but joins only the first 30 gaps. With 35 gaps the text
                    // starts "35 remaining gap(s): ", lists 30 and ends with " …".
                    exceptions.Add(new FilingGateExceptionRowDto(filter.StartDate, "", "Filing readiness", "WV work-location attestation", "Needs action", $"{gaps.Count} remaining gap(s): " + string.Join("; ", gaps.Take(30)) + (gaps.Count > 30 ? " …" : string.Empty), period));
                }
            }
        }

        // 4. EFTPS/EOMER — check pay-period buckets and payment evidence.
        exceptions.AddRange(await BuildEftpsFilingReadinessRowsAsync(companyId, filter, period, cancellationToken));

        // 5. SUTA / State reporting.
        exceptions.AddRange(await BuildStateReportingFilingReadinessRowsAsync(companyId, filter, period, cancellationToken));

        // The list is returned as built and may hold only readiness rows when no snapshot or
        // attestation issues were found.
        return exceptions;
    }

}

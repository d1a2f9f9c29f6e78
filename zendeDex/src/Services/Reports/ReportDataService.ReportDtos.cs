/*
 * Builds payroll report rows with one in-memory LINQ query per report, run over a PayrollContext
 * snapshot. The snapshot holds lookups for employees, stores and leave balances, plus arrays of
 * paychecks, time entries, benefit, deposit, adjustment, correction, e-file, bank-sync and audit
 * records. Each public method passes its filter and a selector to WithContextAsync, then wraps the
 * rows in a report DTO or returns them as a read-only list. LoadPayrollContextAsync fills such a
 * snapshot, limiting paychecks, time entries, vendor payments and audit entries to the filter's
 * date range. ParseTrace turns tax-trace JSON into case-insensitive key/amount pairs.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using zendeDex.Models;
using zendeDex.Models.Audit;
using zendeDex.Models.Banking;
using zendeDex.Models.Benefits;
using zendeDex.Models.Compliance;
using zendeDex.Models.DirectDeposit;
using zendeDex.Models.Garnishments;
using zendeDex.Models.Payroll;
using zendeDex.Models.TimeTracking;

namespace zendeDex.Services.Reports;

/// <summary>
/// Filter shared by every report. Dates are compared inclusively: by calendar day for paychecks and
/// time entries, and as UTC instants for audit, snapshot and sync timestamps. Here EmployeeId,
/// Store and PayrollEntity are passed on only through ApplyPaycheckFilters.
/// </summary>
public sealed record ReportFilter(
    DateTime StartDate,
    DateTime EndDate,
    string? EmployeeId = null,
    string? Store = null,
    string? PayrollEntity = null);

public sealed partial class ReportDataService : IReportDataService
{
    public async Task<PayrollRegisterReportDto> GetPayrollRegisterReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        // Grouping on PayPeriodStart.Date merges paychecks whose periods start at different times
        // on the same day into one row. The tax column adds four withholdings per paycheck before
        // summing; one paycheck with 100 federal, 30 state, 62 Social Security and 14.5 Medicare
        // contributes 206.5. Rows list the newest period first.
        var rows = await WithContextAsync(filter, context => context.Paychecks
            .GroupBy(p => p.PayPeriodStart.Date)
            .Select(g => new PayrollRegisterRowDto(
                g.Key,
                g.Count(),
                Round2(g.Sum(x => x.GrossPay)),
                Round2(g.Sum(x => x.NetPay)),
                Round2(g.Sum(x => x.FederalWithholding + x.StateWithholding + x.SocialSecurityTax + x.MedicareTax))))
            .OrderByDescending(r => r.PayrollPeriod)
            .ToArray(), cancellationToken);

        return new PayrollRegisterReportDto(rows);
    }

    /// <summary>
    /// Snapshot that every report selector reads. Its members are dictionaries and read-only lists,
    /// so the report queries run as LINQ to Objects. That is why calls like GetValueOrDefault can
    /// sit inside GroupBy and Select. Employees and stores are keyed by Id, and leave balances by
    /// EmployeeId, so there is one balance per employee.
    /// </summary>
    private sealed record PayrollContext(
        IReadOnlyDictionary<Guid, Employee> EmployeesById,
        IReadOnlyDictionary<string, Store> StoresById,
        IReadOnlyList<Paycheck> Paychecks,
        IReadOnlyList<TimeEntry> TimeEntries,
        IReadOnlyDictionary<Guid, EmployeeLeaveBalances> LeaveBalancesByEmployeeId,
        IReadOnlyList<Vendor1099Payment> VendorPayments,
        IReadOnlyList<GarnishmentOrder> GarnishmentOrders,
        IReadOnlyList<EmployeeBenefitEnrollment> EmployeeBenefitEnrollments,
        IReadOnlyList<BenefitPlan> BenefitPlans,
        IReadOnlyList<DirectDepositAccount> DirectDepositAccounts,
        IReadOnlyList<DirectDepositBatch> DirectDepositBatches,
        IReadOnlyList<PayrollAdjustment> PayrollAdjustments,
        IReadOnlyList<PayrollCorrection> PayrollCorrections,
        IReadOnlyList<EFileSubmissionRecord> EFileSubmissions,
        IReadOnlyList<BankFeedSyncRun> BankFeedSyncRuns,
        IReadOnlyList<Store> Stores,
        IReadOnlyList<Assignment> Assignments,
        IReadOnlyList<AuditTrailEntry> AuditTrail,
        IReadOnlyList<ComplianceScoreHistory> ComplianceHistory,
        IReadOnlyList<PayrollTaxComputationSnapshot> TaxComputationSnapshots,
        IReadOnlyList<BenefitContributionTransaction> BenefitContributionTransactions);

    public async Task<EmployerTaxesReportDto> GetEmployerTaxesReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        // One row per employee who has paychecks in the context. The Social Security, Medicare,
        // state and federal columns are plain sums of the matching paycheck fields.
        var rows = await WithContextAsync(filter, context => context.Paychecks
            .GroupBy(p => p.EmployeeId)
            .Select(g =>
            {
                // An EmployeeId with no employee entry still produces a row. It is labelled with
                // the Guid in its 32-digit "N" form.
                var employee = context.EmployeesById.GetValueOrDefault(g.Key);
                return new EmployerTaxesRowDto(
                    employee?.FullName ?? g.Key.ToString("N"),
                    Round2(g.Sum(x => x.SocialSecurityTax)),
                    Round2(g.Sum(x => x.MedicareTax)),
                    Round2(g.Sum(x => x.StateWithholding)),
                    Round2(g.Sum(x => x.FederalWithholding)));
            })
            .OrderByDescending(r => r.SocialSecurityEmployer + r.MedicareEmployer)
            .ToArray(), cancellationToken);

        return new EmployerTaxesReportDto(rows);
    }

    public async Task<EmployeeTaxesReportDto> GetEmployeeTaxesReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = await WithContextAsync(filter, context => context.Paychecks
            .GroupBy(p => p.EmployeeId)
            .Select(g =>
            {
                // All three wage bases are the sum of GrossPay over the employee's paychecks in
                // the context. For example, paychecks of 1000 and 1200 give 2200 in each of the
                // Social Security, Medicare and state wage columns.
                var ssWage = g.Sum(x => x.GrossPay);
                var medicareWage = g.Sum(x => x.GrossPay);
                var stateWage = g.Sum(x => x.GrossPay);
                var stateTax = g.Sum(x => x.StateWithholding);
                var federalTax = g.Sum(x => x.FederalWithholding);
                var ssTax = g.Sum(x => x.SocialSecurityTax);
                var medicareTax = g.Sum(x => x.MedicareTax);
                return new EmployeeTaxesRowDto(
                    context.EmployeesById.GetValueOrDefault(g.Key)?.FullName ?? g.Key.ToString("N"),
                    Round2(ssWage),
                    Round2(ssTax),
                    Round2(medicareWage),
                    Round2(medicareTax),
                    Round2(stateWage),
                    Round2(stateTax),
                    Round2(federalTax));
            })
            .OrderByDescending(r => r.SocialSecurityTax + r.MedicareTax + r.StateWithholding + r.FederalWithholding)
            .ToArray(), cancellationToken);

        return new EmployeeTaxesReportDto(rows);
    }

    public async Task<YtdTotalsReportDto> GetYtdTotalsReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        // The start date is reset to January 1 of the end date's year, keeping the end date's
        // DateTimeKind, so the context spans the year to date. The Where on PayDate.Year then
        // keeps only paychecks paid in that same calendar year. An end date in March therefore
        // covers January 1 through that March day.
        var rows = await WithContextAsync(filter with { StartDate = new DateTime(filter.EndDate.Year, 1, 1, 0, 0, 0, filter.EndDate.Kind) }, context => context.Paychecks
            .Where(p => p.PayDate.Year == filter.EndDate.Year)
            .GroupBy(p => p.EmployeeId)
            .Select(g =>
            {
                var employee = context.EmployeesById.GetValueOrDefault(g.Key);
                // Per-employee tax adds federal, state, Social Security and Medicare withholding
                // for each paycheck before summing.
                var ytdTax = g.Sum(x => x.FederalWithholding + x.StateWithholding + x.SocialSecurityTax + x.MedicareTax);
                return new YtdTotalsRowDto(
                    employee?.FullName ?? g.Key.ToString("N"),
                    Round2(g.Sum(x => x.GrossPay)),
                    Round2(g.Sum(x => x.NetPay)),
                    Round2(ytdTax));
            })
            .OrderByDescending(r => r.GrossPayYtd)
            .ToArray(), cancellationToken);

        return new YtdTotalsReportDto(rows);
    }

    public async Task<QuarterlyTaxLiabilityReportDto> GetQuarterlyTaxLiabilityReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = await WithContextAsync(filter, context => context.Paychecks
            .GroupBy(p => context.EmployeesById.GetValueOrDefault(p.EmployeeId)?.StateTaxCode ?? "N/A")
            .Select(g => new QuarterlyTaxLiabilityRowDto(
                g.Key,
                Round2(g.Sum(x => x.FederalWithholding)),
                Round2(g.Sum(x => x.StateWithholding)),
                Round2(g.Sum(x => x.SocialSecurityTax + x.MedicareTax))))
            .OrderByDescending(r => r.StateTaxes)
            .ToArray(), cancellationToken);

        return new QuarterlyTaxLiabilityReportDto(rows);
    }

    public async Task<QuarterlyWageSummaryReportDto> GetQuarterlyWageSummaryReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = await WithContextAsync(filter, context => context.Paychecks
            .GroupBy(p => p.EmployeeId)
            .Select(g => new QuarterlyWageSummaryRowDto(
                context.EmployeesById.GetValueOrDefault(g.Key)?.FullName ?? g.Key.ToString("N"),
                Round2(g.Sum(x => x.GrossPay)),
                Round2(g.Sum(x => x.GrossPay)),
                Round2(g.Sum(x => x.GrossPay))))
            .OrderByDescending(r => r.Medicare)
            .ToArray(), cancellationToken);

        return new QuarterlyWageSummaryReportDto(rows);
    }

    public async Task<EmployeeEarningsRecordReportDto> GetEmployeeEarningsRecordReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = await WithContextAsync(filter, context => context.Paychecks
            .GroupBy(p => p.EmployeeId)
            .Select(g => new EmployeeEarningsRecordRowDto(
                context.EmployeesById.GetValueOrDefault(g.Key)?.FullName ?? g.Key.ToString("N"),
                Round2(g.Sum(x => x.GrossPay)),
                Round2(g.Sum(x => x.SocialSecurityTax)),
                Round2(g.Sum(x => x.MedicareTax)),
                Round2(g.Sum(x => x.StateWithholding)),
                Round2(g.Sum(x => x.FederalWithholding)),
                0m,
                0m,
                0m))
            .OrderByDescending(r => r.Gross)
            .ToArray(), cancellationToken);

        return new EmployeeEarningsRecordReportDto(rows);
    }

    public async Task<BenefitsAndRetirementSummaryReportDto> GetBenefitsAndRetirementSummaryReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = await WithContextAsync(filter, context =>
        {
            // The week key is the ISO year plus the two-digit ISO week. A contribution counts only if
            // its PayPeriod string matches one of these keys exactly.
            var payPeriodKeys = context.Paychecks
                .Select(p => $"{ISOWeek.GetYear(p.PayPeriodStart):0000}{ISOWeek.GetWeekOfYear(p.PayPeriodStart):00}")
                .ToHashSet();

            // Only transactions whose PayPeriod equals one of the week keys are summed, per
            // employee. A period starting in ISO week 7 of a four-digit ISO year yields that year
            // followed by "07", a six-character key. Transactions stored in any other format
            // contribute nothing.
            var contributions = context.BenefitContributionTransactions
                .Where(x => payPeriodKeys.Contains(x.PayPeriod))
                .GroupBy(x => x.EmployeeId)
                .Select(g => new
                {
                    EmployeeId = g.Key,
                    EmployerContribution = g.Sum(x => x.EmployerContributionAmount)
                })
                .ToDictionary(x => x.EmployeeId, x => x.EmployerContribution);

            // Each employee with at least one enrollment gets a row. Employees without enrollments
            // are absent even if they have contributions.
            return context.EmployeeBenefitEnrollments
                .GroupBy(e => e.EmployeeId)
                .Select(g =>
                {
                    // The plan shown is the one on the employee's first enrollment in list order,
                    // while the count covers all of that employee's enrollments. A plan id with no
                    // matching BenefitPlan shows "Unknown Plan".
                    var firstPlanId = g.First().BenefitPlanId;
                    var benefitPlan = context.BenefitPlans.FirstOrDefault(p => p.BenefitPlanId == firstPlanId);
                    return new BenefitsAndRetirementSummaryRowDto(
                        context.EmployeesById.GetValueOrDefault(g.Key)?.FullName ?? g.Key.ToString("N"),
                        benefitPlan?.PlanName ?? "Unknown Plan",
                        g.Count(),
                        Round2(contributions.GetValueOrDefault(g.Key, 0m)),
                        Round2(context.Paychecks.Where(p => p.EmployeeId == g.Key).Sum(p => p.GrossPay)));
                })
                .OrderByDescending(r => r.EmployerContribution)
                .ToArray();
        }, cancellationToken);

        return new BenefitsAndRetirementSummaryReportDto(rows);
    }

    public async Task<GarnishmentSummaryReportDto> GetGarnishmentSummaryReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        // Every garnishment order in the context is grouped per employee. LoadPayrollContextAsync
        // reads these orders without a date filter. Sums skip Round2, and rows sort by employee
        // name ascending.
        var rows = await WithContextAsync(filter, context => context.GarnishmentOrders
            .GroupBy(g => g.EmployeeId)
            .Select(g => new GarnishmentSummaryRowDto(
                context.EmployeesById.GetValueOrDefault(g.Key)?.FullName ?? g.Key.ToString("N"),
                g.Sum(x => x.AmountRequired),
                g.Sum(x => x.AmountPaid),
                g.Sum(x => x.Balance)))
            .OrderBy(r => r.Employee)
            .ToArray(), cancellationToken);

        return new GarnishmentSummaryReportDto(rows);
    }

    public async Task<BenefitsSummaryReportDto> GetBenefitsSummaryReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = await WithContextAsync(filter, context => (
            from enrollment in context.EmployeeBenefitEnrollments
            join employee in context.EmployeesById.Values on enrollment.EmployeeId equals employee.Id into employeeJoin
            from employee in employeeJoin.DefaultIfEmpty()
            join plan in context.BenefitPlans on enrollment.BenefitPlanId equals plan.BenefitPlanId into planJoin
            from plan in planJoin.DefaultIfEmpty()
            select new BenefitsSummaryRowDto(
                employee?.FullName ?? enrollment.EmployeeId.ToString("N"),
                plan?.PlanName ?? enrollment.BenefitPlanId.ToString("N"),
                Round2(enrollment.EmployeeDeduction),
                Round2(enrollment.EmployerContribution)))
            .OrderByDescending(r => r.Employee)
            .ThenBy(r => r.Plan)
            .ToArray(), cancellationToken);

        return new BenefitsSummaryReportDto(rows);
    }

    public async Task<DirectDepositBatchReportDto> GetDirectDepositBatchReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = await WithContextAsync(filter, context =>
        {
            // For each employee, the latest PayDate and the total NetPay across their paychecks in
            // the context, keyed by EmployeeId for the account join below.
            var totals = context.Paychecks
                .GroupBy(p => p.EmployeeId)
                .Select(g => new
                {
                    EmployeeId = g.Key,
                    PayDate = g.Max(x => x.PayDate),
                    TotalNet = g.Sum(x => x.NetPay)
                })
                .ToDictionary(x => x.EmployeeId, x => x);

            return (
                from account in context.DirectDepositAccounts
                where account.IsActive
                join employee in context.EmployeesById.Values on account.EmployeeId equals employee.Id into employeeJoin
                from employee in employeeJoin.DefaultIfEmpty()
                let total = totals.GetValueOrDefault(account.EmployeeId)
                select new DirectDepositBatchRowDto(
                    total?.PayDate ?? DateTime.UtcNow,
                    employee?.FullName ?? account.EmployeeId.ToString("N"),
                    account.RoutingNumber,
                    account.MaskedAccountNumber,
                    Round2(total?.TotalNet ?? 0m),
                    "Ready"))
                .OrderByDescending(r => r.PayDate)
                .ThenBy(r => r.Employee)
                .ToArray();
        }, cancellationToken);

        return new DirectDepositBatchReportDto(rows);
    }

    public async Task<RetroPayAuditReportDto> GetRetroPayAuditReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = await WithContextAsync(filter, context => (
            from adjustment in context.PayrollAdjustments
            join employee in context.EmployeesById.Values on adjustment.EmployeeId equals employee.Id into employeeJoin
            from employee in employeeJoin.DefaultIfEmpty()
            where string.Equals(adjustment.PayType, "Retroactive", StringComparison.OrdinalIgnoreCase) || adjustment.IsPrior
            select new RetroPayAuditRowDto(
                adjustment.CreatedAt,
                employee?.FullName ?? adjustment.EmployeeId.ToString("N"),
                $"{adjustment.PayPeriodStart:d} - {adjustment.PayPeriodEnd:d}",
                adjustment.HoursOverride,
                Round2(adjustment.AmountOverride ?? 0m),
                "Applied in Pay Board"))
            .OrderByDescending(r => r.CreatedAt)
            .ToArray(), cancellationToken);

        return new RetroPayAuditReportDto(rows);
    }

    public async Task<PayrollCorrectionsAuditReportDto> GetPayrollCorrectionsAuditReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = await WithContextAsync(filter, context => (
            from correction in context.PayrollCorrections
            join employee in context.EmployeesById.Values on correction.EmployeeId equals employee.Id into employeeJoin
            from employee in employeeJoin.DefaultIfEmpty()
            select new PayrollCorrectionsAuditRowDto(
                correction.CreatedAt,
                employee?.FullName ?? correction.EmployeeId.ToString("N"),
                correction.CorrectionType,
                correction.Status,
                correction.CorrectionReason))
            .OrderByDescending(r => r.CreatedAt)
            .ToArray(), cancellationToken);

        return new PayrollCorrectionsAuditReportDto(rows);
    }

    public async Task<ComplianceScoringReportDto> GetComplianceScoringReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
    {
        var rows = await WithContextAsync(filter, context => context.ComplianceHistory
            .Where(h => h.Timestamp >= filter.StartDate && h.Timestamp <= filter.EndDate)
            .OrderByDescending(h => h.Timestamp)
            .Take(30)
            .Select(h => new ComplianceScoringRowDto(h.Timestamp, h.Score))
            .ToArray(), cancellationToken);

        return new ComplianceScoringReportDto(rows);
    }

    public Task<IReadOnlyList<MultiStoreLaborAllocationRowDto>> GetMultistoreLaborAllocationReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
        => WithContextAsync(filter, context =>
        {
            var rows = context.TimeEntries
                .GroupBy(e => e.StoreId)
                .Select(g =>
                {
                    // GroupBy never yields an empty group, so First always has an entry. A null
                    // StoreId is looked up as an empty-string key.
                    var store = g.Any() ? context.StoresById.GetValueOrDefault(g.First().StoreId ?? string.Empty) : null;
                    var totalHours = g.Sum(x => x.RegularHours + x.OvertimeHours);
                    // Hours per employee at this store, sorted descending, so the first item is
                    // the employee with the most hours here.
                    var employeeHours = g.GroupBy(x => x.EmployeeId)
                        .Select(e => new { EmployeeId = e.Key, Hours = e.Sum(x => x.RegularHours + x.OvertimeHours) })
                        .OrderByDescending(x => x.Hours)
                        .ToList();

                    var topEmployeeHours = employeeHours.FirstOrDefault();

                    // Admin hours fill OwnerHours, PayrollManager and Supervisor hours fill
                    // ManagerHours, and the combined column covers all three roles. Employees
                    // missing from the lookup count toward none of these columns but still count
                    // in TotalHours.
                    return new MultiStoreLaborAllocationRowDto(
                        Store: store?.Name ?? g.Key,
                        EmployeeCount: g.Select(x => x.EmployeeId).Distinct().Count(),
                        TotalHours: Round2(totalHours),
                        OwnerHours: Round2(employeeHours.Where(x => context.EmployeesById.GetValueOrDefault(x.EmployeeId)?.Role == EmployeeRole.Admin).Sum(x => x.Hours)),
                        ManagerHours: Round2(employeeHours.Where(x => context.EmployeesById.GetValueOrDefault(x.EmployeeId)?.Role is EmployeeRole.PayrollManager or EmployeeRole.Supervisor).Sum(x => x.Hours)),
                        OwnerAndManagersHours: Round2(employeeHours.Where(x => context.EmployeesById.GetValueOrDefault(x.EmployeeId)?.Role is EmployeeRole.Admin or EmployeeRole.PayrollManager or EmployeeRole.Supervisor).Sum(x => x.Hours)),
                        CrossStoreHours: Round2(topEmployeeHours?.Hours ?? 0m),
                        AllocationRule: "Employee Hour Contribution");
                })
                .OrderBy(x => x.Store)
                .ToArray();

            return (IReadOnlyList<MultiStoreLaborAllocationRowDto>)rows;
        }, cancellationToken);

    public Task<IReadOnlyList<PtoLiabilityRowDto>> GetPtoLiabilityReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
        => WithContextAsync(filter, context =>
        {
            // Only employees paid within the range, compared by calendar day, get a PTO row.
            var employeeIds = context.Paychecks
                .Where(p => p.PayDate.Date >= filter.StartDate.Date && p.PayDate.Date <= filter.EndDate.Date)
                .Select(p => p.EmployeeId)
                .Distinct()
                .ToHashSet();

            // Each remaining leave balance yields one row, since the lookup holds one balance per
            // employee. Rows sort by employee name.
            var rows = context.LeaveBalancesByEmployeeId.Values
                .Where(x => employeeIds.Contains(x.EmployeeId))
                .Select(x =>
                {
                    var employee = context.EmployeesById.GetValueOrDefault(x.EmployeeId);
                    // The remaining hours (accrued less used) are multiplied by the rate.
                    // For example, (40 − 10) × 1.5 gives 45.
                    var estimatedLiability = Round2((x.AccruedHours - x.UsedHours) * x.AccrualRateUsed);
                    return new PtoLiabilityRowDto(
                        EmployeeName: employee?.FullName ?? x.EmployeeId.ToString("N"),
                        Store: x.Store,
                        Accrued: Round2(x.AccruedHours),
                        Used: Round2(x.UsedHours),
                        Remaining: Round2(x.AccruedHours - x.UsedHours),
                        RecognizedHours: Round2(x.AccruedHours + x.UsedHours),
                        ReceivableLiability: estimatedLiability);
                })
                .OrderBy(x => x.EmployeeName)
                .ToArray();

            return (IReadOnlyList<PtoLiabilityRowDto>)rows;
        }, cancellationToken);

    public Task<IReadOnlyList<PayrollTaxExplainabilityRowDto>> GetPayrollTaxExplainabilityReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
        => WithContextAsync(filter, context =>
        {
            // A null snapshot list is treated as empty. The capture time must fall within the
            // filter range after both bounds are converted to UTC.
            var rows = (context.TaxComputationSnapshots ?? [])
                .Where(x => x.CapturedAtUtc >= filter.StartDate.ToUniversalTime() && x.CapturedAtUtc <= filter.EndDate.ToUniversalTime())
                .Select(row =>
                {
                    // The trace JSON is parsed twice: once into key/amount pairs for the replay
                    // figures, and once for the bracket breakdown.
                    var explain = ParseTrace(row.TraceJson);
                    var bracketBreakdown = ParseBracketBreakdown(row.TraceJson);
                    // Replay amounts are read from the trace keys replayFederalFromRuleset and
                    // replayStateFromRuleset, matched ignoring case. When a key is absent, the
                    // snapshot's stored withholding is used instead. "N2" formats with two
                    // decimals in the current culture, so a trace entry
                    // "replayFederalFromRuleset=123.4" shows replayFed=123.40.
                    var reconciliation = $"Federal={row.FederalRulesetVersion}; State={row.StateRulesetVersion}; filing={row.FilingStatus}; replayFed={explain.GetValueOrDefault("replayFederalFromRuleset", row.FederalWithholding):N2}; replayState={explain.GetValueOrDefault("replayStateFromRuleset", row.StateWithholding):N2}";
                    return new PayrollTaxExplainabilityRowDto(
                        row.CapturedAtUtc,
                        row.PayrollBatchId.ToString(),
                        row.PaycheckId.ToString(),
                        row.EmployeeId.ToString(),
                        row.ValidationStatus,
                        reconciliation,
                        bracketBreakdown);
                })
                .ToArray();

            return (IReadOnlyList<PayrollTaxExplainabilityRowDto>)rows;
        }, cancellationToken);

    public Task<IReadOnlyList<EFileRejectionQueueRowDto>> GetEFileRejectionQueueReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
        => WithContextAsync(filter, context =>
        {
            var queue = context.EFileSubmissions
                .Where(x => x.Status == "Rejected" || x.Status == "Failed" || x.Status == "NeedsCorrection")
                .Select(x => new EFileRejectionQueueRowDto(
                    ReceiptId: x.ConfirmationNumber ?? string.Empty,
                    FormType: x.FormType,
                    Period: x.Period,
                    Status: x.Status,
                    Reason: x.Error,
                    SubmittedUtc: x.SubmittedUtc,
                    NextAction: x.Status == "Rejected"
                        ? "Correct data and resubmit before filing window closes."
                        : (x.Status == "Failed" ? "Retry submission and verify transport/network." : "Await correction notice and remediate.")))
                .OrderByDescending(x => x.SubmittedUtc)
                .ToArray();

            return (IReadOnlyList<EFileRejectionQueueRowDto>)queue;
        }, cancellationToken);

    public Task<IReadOnlyList<BankFeedSyncOpsRowDto>> GetBankFeedSyncOpsReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
        => WithContextAsync(filter, context =>
        {
            var runs = context.BankFeedSyncRuns
                .Where(x => x.StartedAtUtc >= filter.StartDate.ToUniversalTime() && x.StartedAtUtc <= filter.EndDate.ToUniversalTime())
                .Select(x => new BankFeedSyncOpsRowDto(x.StartedAtUtc, x.ProviderName, x.AccountName, x.Status, x.ImportedTransactionCount, x.ImportedStatementId?.ToString() ?? string.Empty, x.TriggeredBy, x.ErrorMessage))
                .ToArray();

            return (IReadOnlyList<BankFeedSyncOpsRowDto>)runs;
        }, cancellationToken);

    public Task<IReadOnlyList<AuthorizationPolicyAuditRowDto>> GetAuthorizationPolicyAuditReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
        => WithContextAsync(filter, context =>
        {
            var rows = context.AuditTrail
                .Where(x => x.Module == "Authorization" && x.TimestampUtc >= filter.StartDate.ToUniversalTime() && x.TimestampUtc <= filter.EndDate.ToUniversalTime())
                .Select(x => new AuthorizationPolicyAuditRowDto(
                    x.TimestampUtc,
                    x.Module,
                    x.EntityId,
                    x.Reference.StartsWith("Allowed:", StringComparison.OrdinalIgnoreCase) ? "Allowed" : "Denied",
                    x.UserRole,
                    x.UserName,
                    x.Reference))
                .ToArray();

            return (IReadOnlyList<AuthorizationPolicyAuditRowDto>)rows;
        }, cancellationToken);

    public Task<IReadOnlyList<PayrollFinalizationGateCertificateRowDto>> GetPayrollFinalizationGateCertificateReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
        => WithContextAsync(filter, context =>
        {
            var rows = context.AuditTrail
                .Where(x => x.Module == "Payroll" && x.Reference == "Strict Payroll Finalization Gate Passed" && x.TimestampUtc >= filter.StartDate.ToUniversalTime() && x.TimestampUtc <= filter.EndDate.ToUniversalTime())
                .Select(x =>
                {
                    var details = ParseCertificateDetails(x.NewValuesJson);
                    // Each detail value stays a string with its own default. Missing keys show
                    // "Unknown" for status, "0" for counts and amounts, and empty text for
                    // recommendations. No numeric parsing happens here.
                    var status = details.GetValueOrDefault("GateStatus", "Unknown");
                    var score = details.GetValueOrDefault("Score", "0");
                    var warningCount = details.GetValueOrDefault("WarningCount", "0");
                    var paycheckCount = details.GetValueOrDefault("PaycheckCount", "0");
                    var gross = details.GetValueOrDefault("GrossTotal", "0");
                    var net = details.GetValueOrDefault("NetTotal", "0");
                    var recommendations = details.GetValueOrDefault("Recommendations", string.Empty);

                    return new PayrollFinalizationGateCertificateRowDto(
                        x.TimestampUtc,
                        x.EntityId,
                        status,
                        score,
                        warningCount,
                        paycheckCount,
                        gross,
                        net,
                        x.UserName,
                        recommendations);
                })
                .ToArray();

            return (IReadOnlyList<PayrollFinalizationGateCertificateRowDto>)rows;
        }, cancellationToken);

    public Task<IReadOnlyList<PayrollFinalizationRiskTrendRowDto>> GetPayrollFinalizationRiskTrendReportAsync(ReportFilter filter, CancellationToken cancellationToken = default)
        => WithContextAsync(filter, context =>
        {
            // The same certificate selection as the gate certificate report, materialized so that
            // each day's group can be parsed below.
            var certificates = context.AuditTrail
                .Where(x => x.Module == "Payroll" && x.Reference == "Strict Payroll Finalization Gate Passed" && x.TimestampUtc >= filter.StartDate.ToUniversalTime() && x.TimestampUtc <= filter.EndDate.ToUniversalTime())
                .ToArray();

            var rows = certificates
                .GroupBy(x => x.TimestampUtc.Date)
                .Select(g =>
                {
                    var parsed = g.Select(x => ParseCertificateDetails(x.NewValuesJson)).ToList();
                    // Only "Ready" and "Needs Review" statuses are counted, ignoring case.
                    // Certificates with any other status add to the day's total but to neither
                    // count.
                    var readyCount = parsed.Count(x => string.Equals(x.GetValueOrDefault("GateStatus", string.Empty), "Ready", StringComparison.OrdinalIgnoreCase));
                    var needsReview = parsed.Count(x => string.Equals(x.GetValueOrDefault("GateStatus", string.Empty), "Needs Review", StringComparison.OrdinalIgnoreCase));
                    // A score that fails to parse counts as 0 in the average. Scores "90", "abc"
                    // and "80" average 170 / 3 before Round2.
                    var avgScore = parsed.Count == 0
                        ? 0m
                        : Round2(parsed.Average(x => TryParseDecimal(x.GetValueOrDefault("Score", "0"), out var score) ? score : 0m));
                    // The band depends on the day's Needs Review count and average score. Both
                    // display colours are then derived from the band alone.
                    var riskBand = ResolveRiskBand(needsReview, avgScore);

                    return new PayrollFinalizationRiskTrendRowDto(
                        g.Key,
                        g.Count(),
                        readyCount,
                        needsReview,
                        avgScore,
                        riskBand,
                        ResolveRiskBandBackgroundHex(riskBand),
                        ResolveRiskBandForegroundHex(riskBand));
                })
                .OrderBy(x => x.Date)
                .ToArray();

            return (IReadOnlyList<PayrollFinalizationRiskTrendRowDto>)rows;
        }, cancellationToken);

    /// <summary>
    /// Sets are read one after another through the shared _db, with the three dictionaries awaited
    /// first. ToDictionaryAsync throws if two rows share a key, for example two leave balances for
    /// one employee. All other reads use synchronous ToArray, and no cancellation token is used.
    /// </summary>
    private async Task<PayrollContext> LoadPayrollContextAsync(ReportFilter filter)
    {
        // These are query roots only. No rows are read until the awaited dictionary calls and the
        // ToArray calls below run them.
        var paychecks = _db.Paychecks;
        var timeEntries = _db.TimeEntries;
        var leaveBalances = _db.EmployeeLeaveBalances;
        var employees = _db.Employees;
        var stores = _db.Stores;
        var assignments = _db.Assignments;
        var auditEntries = _db.AuditEntries;
        var complianceHistory = _db.ComplianceScoreHistory;
        var benefitContributionTransactions = _db.BenefitContributionTransactions;
        var vendorPayments = _db.Vendor1099Payments;
        var garnishments = _db.GarnishmentOrders;
        var benefitEnrollments = _db.EmployeeBenefitEnrollments;
        var benefitPlans = _db.BenefitPlans;
        var directDepositAccounts = _db.DirectDepositAccounts;
        var directDepositBatches = _db.DirectDepositBatches;
        var payrollAdjustments = _db.PayrollAdjustments;
        var payrollCorrections = _db.PayrollCorrections;
        var eFileSubmissions = _db.EFileSubmissions;
        var bankFeedSyncRuns = _db.BankFeedSyncRuns;
        var taxComputationSnapshots = _db.TaxComputationSnapshots;

        var employeeLookup = await employees.ToDictionaryAsync(x => x.Id);
        var storeLookup = await stores.ToDictionaryAsync(x => x.Id);
        var balanceLookup = await leaveBalances.ToDictionaryAsync(x => x.EmployeeId);
        // Comparing .Date on both sides includes the whole end day. ApplyPaycheckFilters gets the
        // date-limited query and the filter, and ToArray then executes the result.
        var filteredPaychecks = ApplyPaycheckFilters(paychecks.Where(p => p.PayDate.Date >= filter.StartDate.Date && p.PayDate.Date <= filter.EndDate.Date), filter).ToArray();
        var filteredTimeEntries = timeEntries
            .Where(x => x.WorkDate.Date >= filter.StartDate.Date && x.WorkDate.Date <= filter.EndDate.Date)
            .ToArray();

        // Arguments are positional and must follow PayrollContext's parameter order. Stores are
        // read twice, once for the lookup and once for the list.
        return new PayrollContext(
            employeeLookup,
            storeLookup,
            filteredPaychecks,
            filteredTimeEntries,
            balanceLookup,
            vendorPayments.Where(x => x.PaidOn.Date >= filter.StartDate.Date && x.PaidOn.Date <= filter.EndDate.Date).ToArray(),
            garnishments.ToArray(),
            benefitEnrollments.ToArray(),
            benefitPlans.ToArray(),
            directDepositAccounts.ToArray(),
            directDepositBatches.ToArray(),
            payrollAdjustments.ToArray(),
            payrollCorrections.ToArray(),
            eFileSubmissions.ToArray(),
            bankFeedSyncRuns.ToArray(),
            stores.ToArray(),
            assignments.ToArray(),
            auditEntries.Where(x => x.TimestampUtc >= filter.StartDate.ToUniversalTime() && x.TimestampUtc <= filter.EndDate.ToUniversalTime()).ToArray(),
            complianceHistory.ToArray(),
            taxComputationSnapshots.ToArray(),
            benefitContributionTransactions.ToArray());
    }

    /// <summary>
    /// Accepts either a root object whose "trace" property is an array, or a root array. Each
    /// string element of the form key=value becomes one entry. Duplicate keys, ignoring case, keep
    /// the first key's spelling and the last value. For example, ["fed=10","FED=12","note"] gives
    /// fed → 12. Any JSON parse error yields an empty dictionary.
    /// </summary>
    private static Dictionary<string, decimal> ParseTrace(string? traceJson)
    {
        // Null, empty or whitespace input returns an empty dictionary that still uses
        // case-insensitive keys, so callers' GetValueOrDefault lookups behave the same either way.
        if (string.IsNullOrWhiteSpace(traceJson))
        {
            return new(StringComparer.OrdinalIgnoreCase);
        }

        try
        {
            using var document = JsonDocument.Parse(traceJson);
            // A root object without an array-valued "trace" property falls back to the root
            // element. That fallback is then rejected below unless the root itself is an array.
            var trace = document.RootElement.TryGetProperty("trace", out var nested)
                && nested.ValueKind == JsonValueKind.Array
                    ? nested
                    : document.RootElement;

            if (trace.ValueKind != JsonValueKind.Array)
            {
                return new(StringComparer.OrdinalIgnoreCase);
            }

            return trace.EnumerateArray()
                .Where(x => x.ValueKind == JsonValueKind.String)
                .Select(x => x.GetString())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x =>
                {
                    // Splitting at the first '=' only lets a value contain further '=' signs. An
                    // entry without '=' becomes an empty key, which the filter after this Select
                    // discards.
                    var split = x!.Split('=', 2);
                    if (split.Length != 2)
                    {
                        return (Key: string.Empty, Value: 0m);
                    }

                    // A value that fails to parse becomes 0, so "fed=abc" gives fed → 0 rather
                    // than dropping the key.
                    var value = TryParseDecimal(split[1], out var decimalValue) ? decimalValue : 0m;
                    return (Key: split[0].Trim(), Value: value);
                })
                .Where(x => !string.IsNullOrWhiteSpace(x.Key))
                .GroupBy(x => x.Key, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.Last().Value, StringComparer.OrdinalIgnoreCase);
        }
        catch
        {
            return new(StringComparer.OrdinalIgnoreCase);
        }
    }

}

/*
 * Builds the payroll-operations report rows for ReportDataService. Each public method opens its
 * own company-scoped database context from _companyDbFactory, reads with AsNoTracking, and maps
 * entities into row DTOs. Most methods follow the same shape: take the ReportFilter date range cut
 * to whole days, optionally narrow by employee, department, store, batch or form type, sort, and
 * build a list before the context is disposed. GetPayrollTaxSummaryAsync reuses
 * GetPayrollRegisterAsync instead of querying. The two health reports take no filter and score
 * configuration records instead, one using warnings from the payroll master-data validation
 * service.
 */
using System.Text.Json;
using zendeDex.Database;
using zendeDex.Models.Loans;
using zendeDex.Models.PayrollSetup;
using zendeDex.Models.Audit;
using zendeDex.Models.Work;
using zendeDex.Models.Workforce;
using zendeDex.Models.PaidTimeOff;
using zendeDex.Models.Payroll;
using zendeDex.Models.Banking;
using zendeDex.Models.Garnishments;
using zendeDex.Models.Benefits;
using zendeDex.Models.DirectDeposit;
using zendeDex.Services.EFile;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    /// <summary>
    /// Returns one row per paycheck whose PayDate falls in the filter range, joined to its batch
    /// and employee. Optional filters narrow the rows by batch, employee, department and store.
    /// Rows are sorted by employee name, then by pay date. GetPayrollTaxSummaryAsync groups this
    /// output, so changing the filtering or the columns here also changes that report.
    /// </summary>
    public async Task<IReadOnlyList<PayrollRegisterRowDto>> GetPayrollRegisterAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        // The context is disposed when the method returns, so every query below must be turned
        // into a list before then.
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // Taking .Date drops the time of day, so the range is compared against midnight of each
        // boundary day.
        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;

        var paychecks = from p in db.Paychecks.AsNoTracking()
                        join b in db.PayrollBatches.AsNoTracking() on p.PayrollBatchId equals b.Id
                        join e in db.Employees.AsNoTracking() on p.EmployeeId equals e.Id
                        where p.PayDate >= startDate && p.PayDate <= endDate
                        select new { p, e };

        // The filters below are composed onto the query before it runs, so they all become part of
        // one SQL statement.
        if (filter.PayrollBatchId.HasValue)
        {
            paychecks = from x in paychecks
                        join b in db.PayrollBatches.AsNoTracking() on x.p.PayrollBatchId equals b.Id
                        where x.p.PayrollBatchId == filter.PayrollBatchId.Value
                        select x;
        }

        if (filter.EmployeeId.HasValue)
        {
            paychecks = paychecks.Where(x => x.p.EmployeeId == filter.EmployeeId.Value);
        }

        // Both sides are lowercased, which makes the department match case-insensitive. For
        // example, a filter of "Sales" matches an employee department stored as "SALES". The store
        // filter below works the same way.
        if (!string.IsNullOrWhiteSpace(filter.Department))
        {
            var department = filter.Department.ToLower();
            paychecks = paychecks.Where(x => x.e.Department.ToLower() == department);
        }

        if (!string.IsNullOrWhiteSpace(filter.Store))
        {
            var store = filter.Store.ToLower();
            paychecks = paychecks.Where(x => x.e.StoreAssignment.ToLower() == store);
        }

        // Sorting and projection happen in the database, and ToListAsync runs the whole composed
        // query once.
        var rows = await paychecks
            .OrderBy(x => x.e.FullName)
            .ThenBy(x => x.p.PayDate)
            .Select(x => new PayrollRegisterRowDto(
                x.p.Id,
                x.p.PayrollBatchId,
                x.p.EmployeeId,
                x.e.FullName,
                x.e.Department,
                x.e.StoreAssignment,
                x.p.PayDate,
                x.p.GrossPay,
                x.p.FederalWithholding,
                x.p.StateWithholding,
                x.p.LocalWithholding,
                x.p.SocialSecurityTax,
                x.p.MedicareTax,
                x.p.BenefitPreTaxDeductions,
                x.p.BenefitPostTaxDeductions,
                x.p.GarnishmentWithholding,
                x.p.OtherDeductions,
                x.p.AdditionalDeductions,
                x.p.NetPay,
                0))
            .ToListAsync(cancellationToken);

        return rows;
    }

    /// <summary>
    /// Merges two sources into one pay history. The first is time cards, with their hours and
    /// derived amounts. The second is checks from the V2 check tables, with stored amounts and zero
    /// in the hour and earnings columns. Both sources apply the same employee, department and store
    /// filters. Each source is queried separately, and the combined list is then sorted in memory.
    /// </summary>
    public async Task<IReadOnlyList<EmployeePayHistoryRowDto>> GetEmployeePayHistoryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;

        // Time cards are matched on WorkDate rather than on a pay date, so each row reflects one
        // worked day.
        var query = from tc in db.TimeCards.AsNoTracking()
                    join e in db.Employees.AsNoTracking() on tc.EmployeeId equals e.Id
                    where tc.WorkDate >= startDate && tc.WorkDate <= endDate
                    select new { tc, e };

        if (filter.EmployeeId.HasValue)
        {
            query = query.Where(x => x.tc.EmployeeId == filter.EmployeeId.Value);
        }

        if (!string.IsNullOrWhiteSpace(filter.Department))
        {
            var department = filter.Department.ToLower();
            query = query.Where(x => x.e.Department.ToLower() == department);
        }

        if (!string.IsNullOrWhiteSpace(filter.Store))
        {
            var store = filter.Store.ToLower();
            query = query.Where(x => x.e.StoreAssignment.ToLower() == store);
        }

        // Earnings are regular pay plus overtime pay. The two deductions are fixed fractions of
        // that total, and net is what remains. For example, 80.00 regular plus 20.00 overtime
        // gives 100.00 in earnings, 22.00 and 5.00 in deductions, and 73.00 net. Math.Round here
        // uses its default midpoint rule, not Round2. The status is GpsStatus when that is not
        // blank; otherwise it is "Approved" or "Submitted", depending on IsApproved.
        var payments = await query
            .Select(x => new EmployeePayHistoryRowDto(
                x.tc.WorkDate,
                x.e.Id,
                x.e.FullName,
                x.tc.RegularHours + x.tc.OvertimeHours,
                x.tc.RegularHours,
                x.tc.OvertimeHours,
                x.tc.RegularPayAmount + x.tc.OvertimePayAmount,
                string.IsNullOrWhiteSpace(x.tc.GpsStatus)
                    ? (x.tc.IsApproved ? "Approved" : "Submitted")
                    : x.tc.GpsStatus,
                ResolveCheckNumber(x.tc.GpsStatus, x.e.FullName, x.tc.WorkDate),
                Math.Round(x.tc.RegularPayAmount + x.tc.OvertimePayAmount - ((x.tc.RegularPayAmount + x.tc.OvertimePayAmount) * 0.22m) - ((x.tc.RegularPayAmount + x.tc.OvertimePayAmount) * 0.05m), 2),
                Math.Round((x.tc.RegularPayAmount + x.tc.OvertimePayAmount) * 0.22m, 2),
                Math.Round((x.tc.RegularPayAmount + x.tc.OvertimePayAmount) * 0.05m, 2),
                Math.Round(x.tc.RegularPayAmount + x.tc.OvertimePayAmount, 2)))
            .ToListAsync(cancellationToken);

        // The V2 rows are joined to their check run, and each row's own CheckDate decides whether
        // it falls inside the range.
        var checksV2 = from c in db.PayrollChecksV2.AsNoTracking()
                       join r in db.PayrollCheckRunsV2.AsNoTracking() on c.CheckRunId equals r.Id
                       join e in db.Employees.AsNoTracking() on c.EmployeeId equals e.Id
                       where c.CheckDate >= startDate && c.CheckDate <= endDate
                       select new { c, r, e };

        if (filter.EmployeeId.HasValue)
        {
            checksV2 = checksV2.Where(x => x.c.EmployeeId == filter.EmployeeId.Value);
        }

        if (!string.IsNullOrWhiteSpace(filter.Department))
        {
            var department = filter.Department.ToLower();
            checksV2 = checksV2.Where(x => x.e.Department.ToLower() == department);
        }

        if (!string.IsNullOrWhiteSpace(filter.Store))
        {
            var store = filter.Store.ToLower();
            checksV2 = checksV2.Where(x => x.e.StoreAssignment.ToLower() == store);
        }

        // The four hour and earnings columns are zero for these rows. Net, the two tax amounts and
        // gross are taken from the check as stored.
        var paychecksV2Rows = await checksV2
            .Select(x => new EmployeePayHistoryRowDto(
                x.c.CheckDate,
                x.e.Id,
                x.e.FullName,
                0,
                0,
                0,
                0,
                x.c.Status.ToString(),
                x.c.CheckId,
                x.c.NetPay,
                x.c.Fica,
                x.c.Medicare,
                x.c.GrossPay))
            .ToListAsync(cancellationToken);

        // Concatenation and sorting run in memory. Rows are ordered newest date first and then by
        // employee name, so time-card and check rows for the same day end up next to each other.
        return payments.Concat(paychecksV2Rows).OrderByDescending(x => x.WorkDate).ThenBy(x => x.EmployeeName).ToList();
    }

    /// <summary>
    /// Groups the payroll register into one row per payroll batch, with each tax summed across that
    /// batch's paychecks.
    /// </summary>
    public async Task<IReadOnlyList<PayrollTaxSummaryRowDto>> GetPayrollTaxSummaryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        var register = await GetPayrollRegisterAsync(companyId, filter, cancellationToken);

        // PayDate is taken from the first row in the group, which is the alphabetically first
        // employee because of the register's sort order. The total sums the raw per-row taxes
        // before rounding, so it can differ from the sum of the rounded columns. For example, two
        // columns that each sum to 1.005 round to 1.01 each, but the total of 2.01 stays 2.01.
        var grouped = register
            .GroupBy(r => r.PayrollBatchId)
            .Select(g => new PayrollTaxSummaryRowDto(
                g.Key,
                g.First().PayDate,
                Round2(g.Sum(x => x.FederalWithholding)),
                Round2(g.Sum(x => x.StateWithholding)),
                Round2(g.Sum(x => x.LocalWithholding)),
                Round2(g.Sum(x => x.SocialSecurityTax)),
                Round2(g.Sum(x => x.MedicareTax)),
                Round2(g.Sum(x => x.FederalWithholding + x.StateWithholding + x.LocalWithholding + x.SocialSecurityTax + x.MedicareTax))))
            .OrderByDescending(x => x.PayDate)
            .ToList();

        return grouped;
    }

    /// <summary>
    /// Lists 1099 vendor payments whose date falls in the range, sorted by vendor name and then by
    /// payment date. Of the filter, only its dates are used.
    /// </summary>
    public async Task<IReadOnlyList<Vendor1099RegisterRowDto>> GetVendor1099SummaryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;

        // The inner join drops any payment whose vendor no longer exists.
        var query = from p in db.Vendor1099Payments.AsNoTracking()
                    join v in db.Vendors.AsNoTracking() on p.VendorId equals v.Id
                    where p.PaymentDate >= startDate && p.PaymentDate <= endDate
                    select new { p, v };

        var rows = await query
            .OrderBy(x => x.v.Name)
            .ThenBy(x => x.p.PaymentDate)
            .Select(x => new Vendor1099RegisterRowDto(
                x.p.VendorId,
                x.v.Name,
                x.p.PaymentDate,
                x.p.NonEmployeeCompensation,
                x.p.Rent,
                x.p.Royalties,
                x.p.OtherIncome,
                x.p.FederalWithholding,
                x.p.StateTax,
                x.p.ReferenceNumber,
                x.p.Notes))
            .ToListAsync(cancellationToken);

        return rows;
    }

    /// <summary>
    /// Lists e-file submission records whose employer EIN matches the company's EIN after both are
    /// reduced with OnlyDigits, so formatting characters such as dashes do not stop a match. An
    /// optional form-type filter can narrow the list.
    /// </summary>
    public async Task<IReadOnlyList<EFileSummaryRowDto>> GetEFileSummaryAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);
        // The set holds the company's EIN as its only entry. If no company row is found, the
        // lookup yields null and an empty string is used instead.
        var eins = new HashSet<string>
        {
            OnlyDigits(await db.Company
                .AsNoTracking()
                .Where(c => c.Id == companyId)
                .Select(c => c.EmployerEIN)
                .FirstOrDefaultAsync(cancellationToken) ?? string.Empty)
        };

        // AsEnumerable moves the filtering into memory, which lets OnlyDigits run on each stored
        // EIN. As a result, every submission record in the context is read from the database.
        var records = db.EFileSubmissionRecords
            .AsNoTracking()
            .AsEnumerable()
            .Where(r => eins.Contains(OnlyDigits(r.EmployerEIN)));

        if (filter.FormType.HasValue)
        {
            records = records.Where(r => r.FormType == filter.FormType.Value);
        }

        // ToList runs inside the method while the context is still open. Records are ordered by
        // their last status check, or by submission date when they have never been checked.
        // CountCorrections turns CorrectionId into the corrections column.
        return records
            .OrderByDescending(r => r.LastStatusCheck ?? r.SubmissionDate)
            .Select(r => new EFileSummaryRowDto(
                r.FormType,
                r.TaxYear,
                r.Environment,
                r.RecordsSubmitted,
                CountCorrections(r.CorrectionId),
                r.Status,
                r.AcceptanceStatus,
                r.SubmissionId,
                r.TransmissionId))
            .ToList();
    }

    /// <summary>
    /// Reports bank-feed sync runs for the IPayroll provider created within the date range. It
    /// returns at most the 800 newest runs.
    /// </summary>
    public async Task<IReadOnlyList<BankFeedSyncOpsRowDto>> GetBankFeedSyncOpsAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var startDate = filter.StartDate.Date;
        var endDate = filter.EndDate.Date;

        // The range is compared on the UTC calendar day of CreatedAtUtc. Because of the descending
        // sort before Take(800), the newest runs are kept when more than 800 match.
        var runs = await db.BankFeedSyncRuns
            .AsNoTracking()
            .Where(x => x.Provider == BankFeedProvider.IPayroll && x.CreatedAtUtc.Date >= startDate && x.CreatedAtUtc.Date <= endDate)
            .OrderByDescending(x => x.CreatedAtUtc)
            .Take(800)
            .ToListAsync(cancellationToken);

        return runs
            .Select(x => new BankFeedSyncOpsRowDto(
                x.CreatedAtUtc,
                x.TriggerType,
                x.Status.ToString(),
                x.InstitutionId,
                x.AccountId,
                x.TransactionsPulled,
                x.TransactionsUpserted,
                x.DurationMs,
                x.RetriesUsed,
                x.ErrorMessage))
            .ToList();
    }

    /// <summary>
    /// Lists garnishment remittance dispatches by the UTC day they were dispatched, newest first,
    /// with no row cap.
    /// </summary>
    public async Task<IReadOnlyList<GarnishmentRemittanceAuditRowDto>> GetGarnishmentRemittanceAuditAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // ThenBy on Id gives dispatches that share a timestamp a fixed order.
        var rows = await db.GarnishmentRemittanceDispatches
            .AsNoTracking()
            .Where(x => x.DispatchedAtUtc.Date >= filter.StartDate.Date && x.DispatchedAtUtc.Date <= filter.EndDate.Date)
            .OrderByDescending(x => x.DispatchedAtUtc)
            .ThenBy(x => x.Id)
            .Select(x => new GarnishmentRemittanceAuditRowDto(
                x.DispatchedAtUtc,
                x.GarnishmentId,
                x.TransactionId,
                x.Status.ToString(),
                x.Provider.ToString(),
                x.RemittanceId,
                x.AmountWithheld,
                x.AmountRemitted,
                x.Variance,
                x.NeedsReview,
                x.ResolvedAtUtc))
            .ToListAsync(cancellationToken);

        return rows;
    }

    /// <summary>
    /// Returns up to 1000 of the newest PTO ledger entries in the range. Employee and policy IDs
    /// are replaced with names, looked up with one batched query per table.
    /// </summary>
    public async Task<IReadOnlyList<PtoLedgerActivityRowDto>> GetPtoLedgerActivityAsync(
        Guid companyId,
    ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;

        var ledgerRows = await db.PtoLedgerEntries
            .AsNoTracking()
            .Where(x => x.TransactionDateUtc.Date >= start && x.TransactionDateUtc.Date <= end)
            .OrderByDescending(x => x.TransactionDateUtc)
            .Take(1000)
            .ToListAsync(cancellationToken);

        // Distinct IDs keep the Contains lists short. EF Core translates them into an IN filter.
        var employeeIds = ledgerRows.Select(x => x.EmployeeId).Distinct().ToList();
        var policyIds = ledgerRows.Select(x => x.PolicyId).Distinct().ToList();

        var employees = await db.Employees
            .AsNoTracking()
            .Where(x => employeeIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        var policies = await db.PtoPolicies
            .AsNoTracking()
            .Where(x => policyIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        return ledgerRows
            .Select(x =>
            {
                // When an employee or policy is not found, its ID is shown in Guid "N" format
                // instead: 32 hex digits with no hyphens.
                var employeeName = employees.GetValueOrDefault(x.EmployeeId)?.FullName ?? x.EmployeeId.ToString("N");
                var policyName = policies.GetValueOrDefault(x.PolicyId)?.Name ?? x.PolicyId.ToString("N");

                return new PtoLedgerActivityRowDto(
                    x.TransactionDateUtc,
                    employeeName,
                    policyName,
                    x.EntryType.ToString(),
                    x.HoursDelta,
                    x.BalanceAfterHours,
                    x.SourceReference,
                    x.Notes);
            })
            .ToList();
    }

    /// <summary>
    /// Returns up to 600 of the newest PTO accrual executions in the range, resolving each
    /// writeback plan and executing employee the same way the ledger report does.
    /// </summary>
    public async Task<IReadOnlyList<PtoAccrualExecutionRowDto>> GetPtoAccrualExecutionReportAsync(
        Guid companyId,
        ReportFilter filter,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var start = filter.StartDate.Date;
        var end = filter.EndDate.Date;

        // The cap is applied after the descending sort, so the oldest executions in a busy range
        // are the ones dropped.
        var executionRows = await db.PtoAccrualExecutions
            .AsNoTracking()
            .Where(x => x.ExecutedAtUtc.Date >= start && x.ExecutedAtUtc.Date <= end)
            .OrderByDescending(x => x.ExecutedAtUtc)
            .Take(600)
            .ToListAsync(cancellationToken);

        var planIds = executionRows.Select(x => x.WritebackPlanId).Distinct().ToList();
        var executorIds = executionRows.Select(x => x.ExecutedByEmployeeId).Distinct().ToList();

        var plans = await db.PtoWritebackPlans
            .AsNoTracking()
            .Where(x => planIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        var employees = await db.Employees
            .AsNoTracking()
            .Where(x => executorIds.Contains(x.Id))
            .ToDictionaryAsync(x => x.Id, cancellationToken);

        return executionRows
            .Select(x =>
            {
                // A missing plan gives a plan type of "N/A", while the plan ID column still shows
                // the raw ID.
                var plan = plans.GetValueOrDefault(x.WritebackPlanId);
                var executorName = employees.GetValueOrDefault(x.ExecutedByEmployeeId)?.FullName ?? x.ExecutedByEmployeeId.ToString("N");

                return new PtoAccrualExecutionRowDto(
                    x.ExecutedAtUtc,
                    x.WritebackPlanId.ToString(),
                    plan?.PlanType.ToString() ?? "N/A",
                    x.Status.ToString(),
                    x.Outcome,
                    x.AppliedEmployees,
                    x.AppliedLedgerEntries,
                    x.AppliedHours,
                    x.IdempotencyReference,
                    executorName);
            })
            .ToList();
    }

    /// <summary>
    /// Scores setup health for each active payroll run profile and each garnishment agency
    /// configuration. A row counts the validation warnings whose text mentions that item and is
    /// healthy only when that count is zero.
    /// </summary>
    public async Task<IReadOnlyList<PayrollSetupHealthRowDto>> GetPayrollSetupHealthAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        // Only active run profiles are listed. Agencies below are listed whether or not they are
        // active, and their IsActive is reported in the row.
        var runs = await db.PayrollRunProfiles
            .AsNoTracking()
            .Where(x => x.IsActive)
            .OrderBy(x => x.RunName)
            .ToListAsync(cancellationToken);

        var agencies = await db.GarnishmentAgencyConfigurations
            .AsNoTracking()
            .OrderBy(x => x.AgencyName)
            .ToListAsync(cancellationToken);

        // Setup warnings and active worker profile warnings are joined into one list of strings.
        // Every check below is a text search over this list.
        var warnings = await _payrollMasterDataValidationService.CollectSetupWarningsAsync(companyId, db, cancellationToken);
        warnings = warnings
            .Concat(await _payrollMasterDataValidationService.CollectActiveWorkerProfileWarningsAsync(db, cancellationToken))
            .ToList();

        var rows = new List<PayrollSetupHealthRowDto>();

        // A warning containing either of the two employee-missing markers is counted on every run
        // row. For example, with three active runs, one such warning adds 1 to each of the three
        // counts.
        foreach (var run in runs)
        {
            // Matching ignores case and looks for the run name anywhere inside the warning text.
            var runWarnings = warnings
                .Where(w => w.Contains(run.RunName, StringComparison.OrdinalIgnoreCase)
                    || w.Contains("EmployeesMissingPayrollRun", StringComparison.OrdinalIgnoreCase)
                    || w.Contains("EmployeeMissingPersonalPayrollRun", StringComparison.OrdinalIgnoreCase))
                .ToList();

            rows.Add(new PayrollSetupHealthRowDto(
                run.RunName,
                "PayrollRun",
                run.IsActive,
                runWarnings.Count == 0,
                runWarnings.Count,
                string.Join(" | ", runWarnings)));
        }

        // Agency rows use only a name match, so the run markers above never count against an
        // agency.
        foreach (var agency in agencies)
        {
            var agencyWarnings = warnings
                .Where(w => w.Contains(agency.AgencyName, StringComparison.OrdinalIgnoreCase))
                .ToList();

            rows.Add(new PayrollSetupHealthRowDto(
                agency.AgencyName,
                "Agency",
                agency.IsActive,
                agencyWarnings.Count == 0,
                agencyWarnings.Count,
                string.Join(" | ", agencyWarnings)));
        }

        // Sorting by ConfigurationType puts all "Agency" rows before all "PayrollRun" rows, each
        // group ordered by name.
        return rows
            .OrderBy(x => x.ConfigurationType)
            .ThenBy(x => x.Name)
            .ToList();
    }

    /// <summary>
    /// Scores active tax and jurisdiction configuration, with one row per sync card, jurisdiction,
    /// and federal, state and local definition. Each row reports one pass/fail check as an issue
    /// count of 0 or 1, plus a short message.
    /// </summary>
    public async Task<IReadOnlyList<PayrollRulesetHealthRowDto>> GetPayrollRulesetHealthAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        await using var db = _companyDbFactory.CreateDbContext(companyId);

        var cards = await db.SyncCards
            .AsNoTracking()
            .Where(x => x.IsActive)
            .OrderBy(x => x.ApplicableMonth)
            .ToListAsync(cancellationToken);

        var jurisdictions = await db.Jurisdictions
            .AsNoTracking()
            .Where(x => x.IsActive)
            .OrderBy(x => x.Code)
            .ToListAsync(cancellationToken);

        var federalDefinitions = await db.Fica_api_definitions
            .AsNoTracking()
            .Where(x => x.IsActive)
            .OrderBy(x => x.TaxYear)
            .ThenBy(x => x.TaxComponentName)
            .ToListAsync(cancellationToken);

        var stateDefinitions = await db.StateTaxDefinitions
            .AsNoTracking()
            .Where(x => x.IsActive)
            .OrderBy(x => x.StateCode)
            .ThenByDescending(x => x.EffectiveStartDate)
            .ToListAsync(cancellationToken);

        var localDefinitions = await db.LocalTaxDefinitions
            .AsNoTracking()
            .Where(x => x.IsActive)
            .OrderBy(x => x.LocalityName)
            .ThenByDescending(x => x.EffectiveStartDate)
            .ToListAsync(cancellationToken);

        var rows = new List<PayrollRulesetHealthRowDto>();

        // The card name uses ApplicableMonth as a four-digit year and two-digit month. A card
        // passes only when JurisdictionId is not blank.
        foreach (var card in cards)
        {
            rows.Add(new PayrollRulesetHealthRowDto(
                $"BaseMaster {card.ApplicableMonth:yyyy-MM}",
                "SyncCard",
                card.IsActive,
                !string.IsNullOrWhiteSpace(card.JurisdictionId),
                string.IsNullOrWhiteSpace(card.JurisdictionId) ? 1 : 0,
                string.IsNullOrWhiteSpace(card.JurisdictionId) ? "Missing JurisdictionId" : "OK"));
        }

        // A jurisdiction is current when it has no ValidTo, or when ValidTo is at or after the
        // current UTC time.
        foreach (var jurisdiction in jurisdictions)
        {
            rows.Add(new PayrollRulesetHealthRowDto(
                $"{jurisdiction.Code}",
                "Jurisdiction",
                jurisdiction.IsActive,
                jurisdiction.ValidTo is null || jurisdiction.ValidTo >= DateTime.UtcNow,
                jurisdiction.ValidTo is null || jurisdiction.ValidTo >= DateTime.UtcNow ? 0 : 1,
                jurisdiction.ValidTo is null || jurisdiction.ValidTo >= DateTime.UtcNow
                    ? "Active and current"
                    : "Expired codeset"));
        }

        // A federal definition passes only when both BasisType and CalculationMethodology are not
        // blank.
        foreach (var definition in federalDefinitions)
        {
            var isComplete = !string.IsNullOrWhiteSpace(definition.BasisType)
                && !string.IsNullOrWhiteSpace(definition.CalculationMethodology);

            rows.Add(new PayrollRulesetHealthRowDto(
                $"FederalRuleset {definition.TaxYear} {definition.TaxComponentName}",
                "Federal",
                definition.IsActive,
                isComplete,
                isComplete ? 0 : 1,
                isComplete ? "OK" : "Missing federal ruleset metadata"));
        }

        // A state definition passes only when its withholding table metadata exists and all three
        // deduction and exemption amounts are zero or more. A zero amount still passes.
        foreach (var definition in stateDefinitions)
        {
            var isComplete = definition.WithholdingTableMetadata is not null
                && definition.StandardDeduction >= 0m
                && definition.PersonalExemption >= 0m
                && definition.DependentExemption >= 0m;

            rows.Add(new PayrollRulesetHealthRowDto(
                $"{definition.StateCode} {definition.WithholdingMethod}",
                "State",
                definition.IsActive,
                isComplete,
                isComplete ? 0 : 1,
                isComplete ? "OK" : "Missing ERE or state ruleset metadata"));
        }

        // A local definition passes only when both flags are true. If either is false, the row
        // gets one issue.
        foreach (var definition in localDefinitions)
        {
            var isComplete = definition.EitCreditAgainstLocalTax
                && definition.WorkLocationOverridesResidence;

            rows.Add(new PayrollRulesetHealthRowDto(
                $"{definition.LocalityCode} {definition.WithholdingMethod}",
                "Local",
                definition.IsActive,
                isComplete,
                isComplete ? 0 : 1,
                isComplete ? "OK" : "Local ruleset precedence not fully defaulted"));
        }

        // Rows are grouped by configuration type and then ordered by name. The database order used
        // in the queries above only decides the order within each loop before this sort.
        return rows
            .OrderBy(x => x.ConfigurationType)
            .ThenBy(x => x.Name)
            .ToList();
    }

    /// <summary>
    /// Rounds to cents with midpoint values moving away from zero. For example, 2.345 becomes 2.35
    /// here, while Math.Round's default rule would give 2.34.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

}

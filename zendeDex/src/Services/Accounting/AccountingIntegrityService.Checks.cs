/*
 * Scans one company's income, expense, bill, bill-payment, AR invoice and AR payment rows in an
 * inclusive day range and reports integrity issues, optionally storing each run with an audit
 * record. RunAsync is the core: it loads the rows, runs the static Detect* checks into one shared
 * issue list and sorts it. RunAndStoreAsync, ApplyAutoRepairsAsync and EvaluateCloseReadinessAsync
 * all call RunAsync and then use its counts. Repairs first pass a role check that writes its own
 * audit entry, then clamp paid amounts, save, and re-scan so the stored run reflects the corrected
 * data. Each public method opens its own short-lived context from the factory.
 */
using System.Text.Json;
using zendeDex.Database;
using zendeDex.Models.AR;
using zendeDex.Models.Accounting;
using zendeDex.Models.Audit;
using zendeDex.Models.Bills;
using zendeDex.Models.Expenses;
using zendeDex.Models.Income;
using zendeDex.Models.Security;
using zendeDex.Services.Audit;
using zendeDex.Services.Security;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Accounting;

public sealed class AccountingIntegrityService
{
    /// <summary>
    /// Shared by all instances; it resolves roles, checks capabilities and builds the policy audit
    /// entry written by EnsureManagementRoleAsync.
    /// </summary>
    private static readonly AppAuthorizationService AuthorizationService = new();
    private readonly ICompanyDbContextFactory _dbFactory;
    private readonly AuditLogger _auditLogger = new();

    public AccountingIntegrityService(ICompanyDbContextFactory dbFactory)
    {
        _dbFactory = dbFactory;
    }

    /// <summary>
    /// Read-only scan: nothing is tracked or saved, so it can be called before or after writes made
    /// through other contexts.
    /// </summary>
    public async Task<AccountingIntegrityReport> RunAsync(
        Guid companyId,
        DateTime startDate,
        DateTime endDate,
        CancellationToken ct = default)
    {
        // Only the calendar day is kept, and reversed bounds are swapped, so the range is
        // inclusive of whole days in either order; a start at 15:30 becomes midnight of that day.
        var start = startDate.Date;
        var end = endDate.Date;
        if (end < start)
        {
            (start, end) = (end, start);
        }

        await using var db = _dbFactory.CreateDbContext(companyId);

        // All six loads use the same company filter and inclusive day window on each table's own
        // date column.
        var incomes = await db.IncomeTransactions.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.TransactionDate.Date >= start && x.TransactionDate.Date <= end)
            .ToListAsync(ct);

        var expenses = await db.ExpenseEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.ExpenseDate.Date >= start && x.ExpenseDate.Date <= end)
            .ToListAsync(ct);

        var bills = await db.BillEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.BillDate.Date >= start && x.BillDate.Date <= end)
            .ToListAsync(ct);

        var billPayments = await db.BillPaymentEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.PaymentDate.Date >= start && x.PaymentDate.Date <= end)
            .ToListAsync(ct);

        var arInvoices = await db.ARInvoices.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.InvoiceDate.Date >= start && x.InvoiceDate.Date <= end)
            .ToListAsync(ct);

        var arPayments = await db.ARPaymentEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.PaymentDate.Date >= start && x.PaymentDate.Date <= end)
            .ToListAsync(ct);

        var issues = new List<AccountingIntegrityIssue>();

        DetectIncomeIssues(incomes, issues);
        DetectExpenseIssues(expenses, issues);
        // Looks up every paid bill id across the company with no date filter, so a payment whose
        // bill falls outside the range is not treated as missing.
        var paidBillIds = billPayments.Select(x => x.BillEntryId).Distinct().ToList();
        var knownBillIds = (await db.BillEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && paidBillIds.Contains(x.Id))
            .Select(x => x.Id)
            .ToListAsync(ct)).ToHashSet();

        // Same lookup for AR payments against invoices of any date.
        var paidInvoiceIds = arPayments.Select(x => x.InvoiceId).Distinct().ToList();
        var knownInvoiceIds = (await db.ARInvoices.AsNoTracking()
            .Where(x => x.CompanyId == companyId && paidInvoiceIds.Contains(x.Id))
            .Select(x => x.Id)
            .ToListAsync(ct)).ToHashSet();

        // Only payments whose bill or invoice has no row at all are passed on, so DetectBillIssues
        // and DetectArIssues flag just those as orphans.
        DetectBillIssues(bills, billPayments.Where(x => !knownBillIds.Contains(x.BillEntryId)).ToList(), issues);
        DetectArIssues(arInvoices, arPayments.Where(x => !knownInvoiceIds.Contains(x.InvoiceId)).ToList(), issues);
        // Gets the full payment lists, not the filtered ones, so drift covers every payment dated
        // in the range.
        DetectCrossModuleNetDrift(incomes, expenses, billPayments, arPayments, issues);

        // Issues are ordered by descending Severity enum value, then module and code, so rows with
        // the same severity group by module.
        return new AccountingIntegrityReport
        {
            GeneratedAtUtc = DateTime.UtcNow,
            Issues = issues
                .OrderByDescending(x => x.Severity)
                .ThenBy(x => x.Module)
                .ThenBy(x => x.Code)
                .ToList()
        };
    }

    /// <summary>
    /// Runs a scan and persists it as a "Scan" run plus an audit entry, both saved together in one
    /// SaveChangesAsync call.
    /// </summary>
    public async Task<AccountingIntegrityReport> RunAndStoreAsync(
        Guid companyId,
        DateTime startDate,
        DateTime endDate,
        string actor = "System",
        CancellationToken ct = default)
    {
        // The scan uses its own context; this method opens a second one only for the writes.
        var report = await RunAsync(companyId, startDate, endDate, ct);

        await using var db = _dbFactory.CreateDbContext(companyId);

        // Repeats RunAsync's normalisation because the report does not carry the range, and the
        // stored StartDate and EndDate must match what was scanned.
        var start = startDate.Date;
        var end = endDate.Date;
        if (end < start)
        {
            (start, end) = (end, start);
        }

        // Info issues are counted here from the list, while critical and warning counts come from
        // the report's own properties; FixedCount is zero because a scan changes nothing.
        var runRow = new AccountingIntegrityRun
        {
            CompanyId = companyId,
            RunType = "Scan",
            StartDate = start,
            EndDate = end,
            CriticalCount = report.CriticalCount,
            WarningCount = report.WarningCount,
            InfoCount = report.Issues.Count(x => x.Severity == AccountingIntegritySeverity.Info),
            FixedCount = 0,
            IssuesJson = JsonSerializer.Serialize(report.Issues),
            TriggeredBy = string.IsNullOrWhiteSpace(actor) ? "System" : actor.Trim(),
            CreatedAtUtc = DateTime.UtcNow
        };

        db.AccountingIntegrityRuns.Add(runRow);
        // BuildAudit gets the raw actor and does its own blank-to-"System" handling, matching
        // TriggeredBy.
        db.AuditTrailEntries.Add(BuildAudit(
            companyId,
            action: "IntegrityScan",
            runId: runRow.Id.ToString(),
            actor: actor,
            values: new
            {
                RangeStart = start,
                RangeEnd = end,
                runRow.CriticalCount,
                runRow.WarningCount,
                runRow.InfoCount
            }));

        await db.SaveChangesAsync(ct);
        return report;
    }

    /// <summary>
    /// Returns the number of clamp adjustments made; a role check runs first and throws before any
    /// data is touched if it fails.
    /// </summary>
    public async Task<int> ApplyAutoRepairsAsync(
        Guid companyId,
        DateTime startDate,
        DateTime endDate,
        string actor = "System",
        CancellationToken ct = default)
    {
        // The actor string is what gets resolved as the role.
        await EnsureManagementRoleAsync(companyId, actor, "apply auto repairs", ct);

        await using var db = _dbFactory.CreateDbContext(companyId);

        var start = startDate.Date;
        var end = endDate.Date;
        if (end < start)
        {
            (start, end) = (end, start);
        }

        var fixedCount = 0;

        // Loaded with tracking, unlike the scan queries, so the property changes below are picked
        // up by SaveChangesAsync.
        var bills = await db.BillEntries
            .Where(x => x.CompanyId == companyId && x.BillDate.Date >= start && x.BillDate.Date <= end)
            .ToListAsync(ct);

        foreach (var bill in bills)
        {
            // Each check adds one to fixedCount, so one bill can contribute up to two when both
            // branches fire.
            if (bill.AmountPaid < 0)
            {
                bill.AmountPaid = 0;
                fixedCount++;
            }

            // Caps overpayment at the bill amount, for example Amount 100 and AmountPaid 130
            // becomes 130 to 100 and fixedCount rises by one.
            if (bill.AmountPaid > bill.Amount)
            {
                bill.AmountPaid = bill.Amount;
                fixedCount++;
            }
        }

        // Invoices get the same two clamps, against TotalAmount instead of Amount.
        var invoices = await db.ARInvoices
            .Where(x => x.CompanyId == companyId && x.InvoiceDate.Date >= start && x.InvoiceDate.Date <= end)
            .ToListAsync(ct);

        foreach (var invoice in invoices)
        {
            if (invoice.AmountPaid < 0)
            {
                invoice.AmountPaid = 0;
                fixedCount++;
            }

            if (invoice.AmountPaid > invoice.TotalAmount)
            {
                invoice.AmountPaid = invoice.TotalAmount;
                fixedCount++;
            }
        }

        // Saved before the re-scan because RunAsync reads through a new context and would
        // otherwise still see the old values.
        if (fixedCount > 0)
        {
            await db.SaveChangesAsync(ct);
        }

        // Already-normalised bounds are passed, so the re-scan covers exactly the repaired range.
        var report = await RunAsync(companyId, start, end, ct);
        // Stored as a "Repair" run; its counts describe issues left after the clamps, not before.
        var runRow = new AccountingIntegrityRun
        {
            CompanyId = companyId,
            RunType = "Repair",
            StartDate = start,
            EndDate = end,
            CriticalCount = report.CriticalCount,
            WarningCount = report.WarningCount,
            InfoCount = report.Issues.Count(x => x.Severity == AccountingIntegritySeverity.Info),
            FixedCount = fixedCount,
            IssuesJson = JsonSerializer.Serialize(report.Issues),
            TriggeredBy = string.IsNullOrWhiteSpace(actor) ? "System" : actor.Trim(),
            CreatedAtUtc = DateTime.UtcNow
        };

        db.AccountingIntegrityRuns.Add(runRow);
        db.AuditTrailEntries.Add(BuildAudit(
            companyId,
            action: "IntegrityRepair",
            runId: runRow.Id.ToString(),
            actor: actor,
            values: new
            {
                RangeStart = start,
                RangeEnd = end,
                FixedCount = fixedCount,
                runRow.CriticalCount,
                runRow.WarningCount
            }));

        await db.SaveChangesAsync(ct);
        return fixedCount;
    }

    /// <summary>
    /// Returns at most the 100 newest runs of both types for the company, newest first.
    /// </summary>
    public async Task<IReadOnlyList<AccountingIntegrityRun>> GetHistoryAsync(
        Guid companyId,
        CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);

        return await db.AccountingIntegrityRuns.AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.CreatedAtUtc)
            .Take(100)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Turns a fresh scan plus the count of active period locks into a score from 0 to 100, a
    /// status and advice lines.
    /// </summary>
    public async Task<AccountingCloseReadinessResult> EvaluateCloseReadinessAsync(
        Guid companyId,
        DateTime startDate,
        DateTime endDate,
        CancellationToken ct = default)
    {
        var report = await RunAsync(companyId, startDate, endDate, ct);

        await using var db = _dbFactory.CreateDbContext(companyId);
        // Counts locked periods across the company, regardless of the requested range.
        var activeLockCount = await db.AccountingPeriodLocks.AsNoTracking()
            .CountAsync(x => x.CompanyId == companyId && x.IsLocked, ct);

        var blockers = new List<string>();
        var recommendations = new List<string>();

        // Deductions: 12 per critical issue capped at 70, 2 per warning capped at 20, and 10 when
        // no lock is active. For 7 criticals, 84 is capped to 70, giving 30.
        var score = 100;
        if (report.CriticalCount > 0)
        {
            score -= Math.Min(70, report.CriticalCount * 12);
            blockers.Add($"{report.CriticalCount} critical integrity issue(s) unresolved.");
            recommendations.Add("Run Auto Repairs and re-scan before closing period.");
        }

        if (report.WarningCount > 0)
        {
            // With no criticals, 3 warnings and no lock the score is 100 - 6 - 10 = 84, which is
            // "Needs Review".
            score -= Math.Min(20, report.WarningCount * 2);
            recommendations.Add("Review warning-level entries for accounting quality.");
        }

        if (activeLockCount == 0)
        {
            score -= 10;
            recommendations.Add("No active period lock found. Configure lock window before final close.");
        }

        score = Math.Max(0, score);
        // Any critical issue sets "Blocked" whatever the score; otherwise 90 or more is "Ready",
        // so 3 warnings with a lock (94) passes.
        var status = blockers.Count > 0
            ? "Blocked"
            : score >= 90
                ? "Ready"
                : "Needs Review";

        if (blockers.Count == 0 && status == "Ready")
        {
            recommendations.Add("Close gate passed. Safe to proceed with period close workflows.");
        }

        return new AccountingCloseReadinessResult
        {
            Status = status,
            Score = score,
            CriticalCount = report.CriticalCount,
            WarningCount = report.WarningCount,
            ActiveLockCount = activeLockCount,
            Blockers = blockers,
            Recommendations = recommendations
        };
    }

    /// <summary>
    /// Zero counts as an issue for income, since the filter is Amount &lt;= 0.
    /// </summary>
    private static void DetectIncomeIssues(
        IReadOnlyList<IncomeTransaction> rows,
        ICollection<AccountingIntegrityIssue> issues)
    {
        foreach (var row in rows.Where(x => x.Amount <= 0))
        {
            issues.Add(new AccountingIntegrityIssue
            {
                Severity = AccountingIntegritySeverity.Warning,
                Code = "INC_NON_POSITIVE",
                Module = "Income",
                Message = "Income transaction has non-positive amount.",
                EntityRef = row.Id.ToString()
            });
        }
    }

    /// <summary>
    /// Only strictly negative expenses are flagged; zero amounts pass.
    /// </summary>
    private static void DetectExpenseIssues(
        IReadOnlyList<ExpenseEntry> rows,
        ICollection<AccountingIntegrityIssue> issues)
    {
        foreach (var row in rows.Where(x => x.Amount < 0))
        {
            issues.Add(new AccountingIntegrityIssue
            {
                Severity = AccountingIntegritySeverity.Warning,
                Code = "EXP_NEGATIVE",
                Module = "Expenses",
                Message = "Expense entry has negative amount.",
                EntityRef = row.Id.ToString()
            });
        }
    }

    private static void DetectBillIssues(
        IReadOnlyList<BillEntry> bills,
        IReadOnlyList<BillPaymentEntry> payments,
        ICollection<AccountingIntegrityIssue> issues)
    {
        // A payment counts as orphaned when its bill is not in the date-filtered list; the caller
        // passes only payments whose bill cannot be found at all.
        var billIds = bills.Select(x => x.Id).ToHashSet();

        // Valid paid range is 0 to Amount inclusive; anything outside is critical.
        foreach (var bill in bills.Where(x => x.AmountPaid < 0 || x.AmountPaid > x.Amount))
        {
            issues.Add(new AccountingIntegrityIssue
            {
                Severity = AccountingIntegritySeverity.Critical,
                Code = "BILL_PAID_OUT_OF_RANGE",
                Module = "Bills",
                Message = "Bill paid amount is outside valid range.",
                EntityRef = bill.Id.ToString()
            });
        }

        foreach (var payment in payments.Where(x => !billIds.Contains(x.BillEntryId)))
        {
            issues.Add(new AccountingIntegrityIssue
            {
                Severity = AccountingIntegritySeverity.Critical,
                Code = "BILL_PAYMENT_ORPHAN",
                Module = "Bills",
                Message = "Bill payment entry references a missing bill.",
                EntityRef = payment.Id.ToString()
            });
        }
    }

    /// <summary>
    /// Mirrors DetectBillIssues for AR, using TotalAmount as the upper bound.
    /// </summary>
    private static void DetectArIssues(
        IReadOnlyList<ARInvoice> invoices,
        IReadOnlyList<ARPaymentEntry> payments,
        ICollection<AccountingIntegrityIssue> issues)
    {
        // As with bills, the caller passes only payments whose invoice cannot be found at all.
        var invoiceIds = invoices.Select(x => x.Id).ToHashSet();

        foreach (var invoice in invoices.Where(x => x.AmountPaid < 0 || x.AmountPaid > x.TotalAmount))
        {
            issues.Add(new AccountingIntegrityIssue
            {
                Severity = AccountingIntegritySeverity.Critical,
                Code = "AR_PAID_OUT_OF_RANGE",
                Module = "AR",
                Message = "Invoice paid amount is outside valid range.",
                EntityRef = invoice.Id.ToString()
            });
        }

        foreach (var payment in payments.Where(x => !invoiceIds.Contains(x.InvoiceId)))
        {
            issues.Add(new AccountingIntegrityIssue
            {
                Severity = AccountingIntegritySeverity.Critical,
                Code = "AR_PAYMENT_ORPHAN",
                Module = "AR",
                Message = "AR payment entry references a missing invoice.",
                EntityRef = payment.Id.ToString()
            });
        }
    }

    /// <summary>
    /// Compares money in (income plus AR payments) with money out (expenses plus bill payments)
    /// over the range and adds one Info issue when they differ.
    /// </summary>
    private static void DetectCrossModuleNetDrift(
        IReadOnlyList<IncomeTransaction> incomes,
        IReadOnlyList<ExpenseEntry> expenses,
        IReadOnlyList<BillPaymentEntry> billPayments,
        IReadOnlyList<ARPaymentEntry> arPayments,
        ICollection<AccountingIntegrityIssue> issues)
    {
        // Example: income 500 and AR payments 200 give inflow 700; expenses 300 and bill payments
        // 350 give outflow 650; delta 50 is reported as "50.00".
        var inflow = incomes.Sum(x => x.Amount) + arPayments.Sum(x => x.AmountPaid);
        var outflow = expenses.Sum(x => x.Amount) + billPayments.Sum(x => x.AmountPaid);
        var delta = inflow - outflow;

        // Differences under one cent in either direction, such as 0.004, are treated as no drift.
        if (Math.Abs(delta) < 0.01m)
        {
            return;
        }

        issues.Add(new AccountingIntegrityIssue
        {
            Severity = AccountingIntegritySeverity.Info,
            Code = "NET_DRIFT",
            Module = "CrossModule",
            Message = $"Net drift observed in selected range: {delta:N2}.",
            EntityRef = "-"
        });
    }

    /// <summary>
    /// Builds an audit entry inside a temporary scope carrying the actor and fixed role and
    /// location; the scope is disposed when the method returns, after the entry is made.
    /// </summary>
    private AuditTrailEntry BuildAudit(
        Guid companyId,
        string action,
        string runId,
        string actor,
        object values)
    {
        using var scope = _auditLogger.BeginScope(new AuditContextInfo
        {
            UserId = string.IsNullOrWhiteSpace(actor) ? "System" : actor.Trim(),
            UserName = string.IsNullOrWhiteSpace(actor) ? "System" : actor.Trim(),
            UserRole = "Accountant",
            StoreLocation = "Main"
        });

        // The returned entry is only added to a context by the caller, which then sets company and
        // reference on it here.
        var entry = _auditLogger.LogCreate("AccountingClose", "IntegrityRun", runId, values);
        entry.CompanyId = companyId;
        entry.Reference = "AccountingClose:" + action;
        return entry;
    }

    /// <summary>
    /// Writes an audit entry for every check, allowed or denied, and throws when access is refused.
    /// </summary>
    private async Task EnsureManagementRoleAsync(
        Guid companyId,
        string role,
        string action,
        CancellationToken ct)
    {
        var resolvedRole = AuthorizationService.ResolveRole(role);
        var allowed = AuthorizationService.CanAccess(AppCapability.ManagementOperations, resolvedRole);

        // Saved in its own context before throwing, so the denial record persists even though the
        // caller's repair never runs.
        await using var db = _dbFactory.CreateDbContext(companyId);
        db.AuditTrailEntries.Add(AuthorizationService.BuildPolicyAuditEntry(
            companyId,
            module: "AccountingIntegrity",
            action: action,
            capability: AppCapability.ManagementOperations,
            role: role,
            allowed: allowed));
        await db.SaveChangesAsync(ct);

        if (!allowed)
        {
            throw new UnauthorizedAccessException(
                $"Role '{AuthorizationService.ToDisplayLabel(resolvedRole)}' is not allowed to {action}.");
        }
    }
}

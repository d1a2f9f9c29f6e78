/*
 * Builds a collections dashboard for one company and date range from receivable invoice rows and
 * payable bill rows, and records automation runs based on it. GetDashboardAsync fetches AR rows
 * from ARAggregationService and AP rows from BillLedgerService with every filter set to "All".
 * From these it derives reminders, a payment planner limited by available cash, a per-vendor
 * heatmap, and vendor batches built from the planner. Both run methods first check and audit the
 * caller's role, then rebuild the dashboard and persist a CollectionsAutomationRun summary. Each
 * database operation opens its own context from the factory, keyed by company id.
 */
using zendeDex.Database;
using zendeDex.Models.Accounting;
using zendeDex.Models.Security;
using zendeDex.Services.AR;
using zendeDex.Services.Bills;
using zendeDex.Services.Security;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Accounting;

public sealed class CollectionsAutomationService
{
    /// <summary>
    /// One static instance is shared by all service instances and is used only to resolve roles,
    /// check capabilities, build audit entries and label roles.
    /// </summary>
    private static readonly AppAuthorizationService AuthorizationService = new();

    private readonly ICompanyDbContextFactory _dbFactory;
    private readonly ARAggregationService _arService;
    private readonly BillLedgerService _billService;

    public CollectionsAutomationService(
        ICompanyDbContextFactory dbFactory,
        ARAggregationService arService,
        BillLedgerService billService)
    {
        _dbFactory = dbFactory;
        _arService = arService;
        _billService = billService;
    }

    /// <summary>
    /// Both date bounds are truncated to midnight before filtering. availableCash only affects the
    /// planner and, through it, the batches. The two totals sum every fetched row, while the lists
    /// drop rows whose balance is zero or negative.
    /// </summary>
    public async Task<CollectionsAutomationData> GetDashboardAsync(Guid companyId, DateTime startDate, DateTime endDate, decimal availableCash, CancellationToken ct = default)
    {
        var arRows = await _arService.GetDetailRowsAsync(companyId, new ARFilter
        {
            StartDate = startDate.Date,
            EndDate = endDate.Date,
            Customer = "All",
            Category = "All",
            Store = "All",
            Status = "All"
        }, "All", ct);

        var apRows = await _billService.GetLedgerRowsAsync(companyId, new BillFilter
        {
            StartDate = startDate.Date,
            EndDate = endDate.Date,
            Category = "All",
            Vendor = "All",
            Status = "All",
            StoreLocation = "All"
        }, ct);

        var arReminders = BuildArReminders(arRows);
        var apPlanner = BuildApPlanner(apRows, availableCash);
        var apHeatmap = BuildApHeatmap(apRows);
        // Batches are grouped from the planner's recommended payments, so they must be built after
        // the planner and reflect its cash allocation.
        var apBatches = BuildVendorBatches(apPlanner);

        return new CollectionsAutomationData
        {
            ArReminders = arReminders,
            ApPlanner = apPlanner,
            ApHeatmap = apHeatmap,
            ApBatches = apBatches,
            TotalArOutstanding = Round2(arRows.Sum(x => x.BalanceRemaining)),
            TotalApOutstanding = Round2(apRows.Sum(x => x.BalanceRemaining))
        };
    }

    public async Task<CollectionsAutomationRunRow> RunArReminderCadenceAsync(
        Guid companyId,
        DateTime startDate,
        DateTime endDate,
        string actorRole,
        CancellationToken ct = default)
    {
        // The role check runs before any data is read. A denied role throws after its audit entry
        // is saved, so no run is recorded.
        await EnsureManagementRoleAsync(companyId, actorRole, "run AR reminder cadence", ct);
        // Cash is passed as zero because reminders do not depend on it.
        var dashboard = await GetDashboardAsync(companyId, startDate, endDate, 0m, ct);
        // A value of zero keeps invoices due today and drops those not yet due. Because the
        // reminder list is capped at 200, ItemCount never exceeds 200.
        var queue = dashboard.ArReminders.Where(x => x.DaysOverdue >= 0).ToList();

        var run = new CollectionsAutomationRun
        {
            CompanyId = companyId,
            RunType = "ARReminderBatch",
            TriggeredByRole = actorRole,
            ItemCount = queue.Count,
            TotalAmount = Round2(queue.Sum(x => x.Balance)),
            Notes = queue.Count == 0
                ? "No AR reminders qualified."
                : $"Executed cadence for {queue.Count} reminders."
        };

        await SaveRunAsync(run, ct);
        return ToRunRow(run);
    }

    public async Task<CollectionsAutomationRunRow> QueueApVendorBatchesAsync(
        Guid companyId,
        DateTime startDate,
        DateTime endDate,
        decimal availableCash,
        string actorRole,
        CancellationToken ct = default)
    {
        await EnsureManagementRoleAsync(companyId, actorRole, "queue AP vendor batches", ct);
        // With zero or negative cash, no planner row receives a payment, no batch exists, and the
        // run is saved with zero items.
        var dashboard = await GetDashboardAsync(companyId, startDate, endDate, availableCash, ct);
        var queue = dashboard.ApBatches.Where(x => x.TotalAmount > 0m).ToList();

        var run = new CollectionsAutomationRun
        {
            CompanyId = companyId,
            RunType = "APBatchQueue",
            TriggeredByRole = actorRole,
            ItemCount = queue.Count,
            TotalAmount = Round2(queue.Sum(x => x.TotalAmount)),
            Notes = queue.Count == 0
                ? "No AP batches queued."
                : $"Queued {queue.Count} vendor payment batches."
        };

        await SaveRunAsync(run, ct);
        return ToRunRow(run);
    }

    /// <summary>
    /// Returns at most the 300 newest runs, newest first. The rows are read without change tracking
    /// because they are only projected.
    /// </summary>
    public async Task<IReadOnlyList<CollectionsAutomationRunRow>> GetRunHistoryAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);
        var rows = await db.CollectionsAutomationRuns
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.CreatedAtUtc)
            .Take(300)
            .ToListAsync(ct);

        return rows.Select(ToRunRow).ToList();
    }

    /// <summary>
    /// Stamps CreatedAtUtc on the caller's instance. Callers convert that same instance with
    /// ToRunRow after saving, so the returned row carries the timestamp.
    /// </summary>
    private async Task SaveRunAsync(CollectionsAutomationRun run, CancellationToken ct)
    {
        await using var db = _dbFactory.CreateDbContext(run.CompanyId);
        run.CreatedAtUtc = DateTime.UtcNow;
        db.CollectionsAutomationRuns.Add(run);
        await db.SaveChangesAsync(ct);
    }

    private static CollectionsAutomationRunRow ToRunRow(CollectionsAutomationRun row)
    {
        return new CollectionsAutomationRunRow
        {
            Id = row.Id,
            RunType = row.RunType,
            TriggeredByRole = row.TriggeredByRole,
            ItemCount = row.ItemCount,
            TotalAmount = Round2(row.TotalAmount),
            Notes = row.Notes,
            CreatedAtUtc = row.CreatedAtUtc
        };
    }

    /// <summary>
    /// DaysOutstanding is used as days overdue. Example: 40 days with a 1500 balance gives "Twice
    /// Weekly Reminder" and "Level 2", because 40 exceeds 30 even though the balance is under 2000.
    /// The action is then "Send scheduled reminder." Output is sorted by most overdue, then by
    /// largest balance, and capped at 200 rows.
    /// </summary>
    private static IReadOnlyList<CollectionsArReminderRow> BuildArReminders(IReadOnlyList<ARInvoiceDetailRow> rows)
    {
        return rows
            .Where(x => x.BalanceRemaining > 0m)
            .Select(x =>
            {
                var cadence = ResolveCadence(x.DaysOutstanding);
                var escalation = ResolveEscalation(x.DaysOutstanding, x.BalanceRemaining);
                // A dispute is open only if the notes contain "dispute" in any letter case.
                var dispute = ResolveDisputeState(x.Notes);

                return new CollectionsArReminderRow
                {
                    InvoiceId = x.InvoiceId,
                    Customer = x.Customer,
                    DueDate = x.DueDate,
                    Balance = Round2(x.BalanceRemaining),
                    DaysOverdue = x.DaysOutstanding,
                    ReminderCadence = cadence,
                    EscalationLevel = escalation,
                    DisputeState = dispute,
                    FollowUpLog = x.LastPaymentDate.HasValue
                        ? $"Last payment on {x.LastPaymentDate.Value:yyyy-MM-dd}"
                        : "No payment history",
                    SuggestedAction = BuildArAction(cadence, escalation, dispute)
                };
            })
            .OrderByDescending(x => x.DaysOverdue)
            .ThenByDescending(x => x.Balance)
            .Take(200)
            .ToList();
    }

    /// <summary>
    /// Allocates cash greedily in descending risk order. Example: with 3000 cash, a bill scoring 90
    /// with a 2000 balance gets 2000, then one scoring 60 with a 1500 balance gets 1000, and every
    /// later bill gets 0. Priority and batch both switch at scores of 80 and 55.
    /// </summary>
    private static IReadOnlyList<CollectionsApPlannerRow> BuildApPlanner(IReadOnlyList<BillLedgerRow> rows, decimal availableCash)
    {
        // Negative cash is treated as zero, so every recommendation becomes zero.
        var remainingCash = Math.Max(0m, availableCash);
        var output = new List<CollectionsApPlannerRow>();

        foreach (var row in rows.Where(x => x.BalanceRemaining > 0m).OrderByDescending(x => RiskScore(x.DueDate, x.BalanceRemaining)))
        {
            var risk = RiskScore(row.DueDate, row.BalanceRemaining);
            var recommended = remainingCash <= 0m
                ? 0m
                : Math.Min(remainingCash, row.BalanceRemaining);
            remainingCash = Math.Max(0m, remainingCash - recommended);

            output.Add(new CollectionsApPlannerRow
            {
                BillId = row.BillId,
                Vendor = row.Vendor,
                DueDate = row.DueDate.Date,
                Balance = Round2(row.BalanceRemaining),
                RiskScore = Round2(risk),
                Priority = risk >= 80m ? "Critical" : risk >= 55m ? "High" : "Normal",
                RecommendedPayment = Round2(recommended),
                SuggestedBatch = risk >= 80m ? "Immediate Batch" : risk >= 55m ? "This Week Batch" : "Next Cycle Batch"
            });
        }

        return output;
    }

    /// <summary>
    /// Groups unpaid bills by vendor, using the local date. A vendor is High with three or more
    /// overdue bills or more than 5000 outstanding. It is Medium with any overdue bill or more than
    /// two bills due soon, and Low otherwise. Example: one overdue bill totalling 1200 gives
    /// Medium.
    /// </summary>
    private static IReadOnlyList<CollectionsApHeatmapRow> BuildApHeatmap(IReadOnlyList<BillLedgerRow> rows)
    {
        var today = DateTime.Today;

        return rows
            .Where(x => x.BalanceRemaining > 0m)
            .GroupBy(x => x.Vendor)
            .Select(g =>
            {
                var overdueCount = g.Count(x => x.DueDate.Date < today);
                // The due-soon window runs from today through seven days ahead, both ends
                // inclusive.
                var dueSoonCount = g.Count(x => x.DueDate.Date >= today && x.DueDate.Date <= today.AddDays(7));
                var outstanding = Round2(g.Sum(x => x.BalanceRemaining));
                var risk = overdueCount >= 3 || outstanding > 5000m
                    ? "High"
                    : overdueCount > 0 || dueSoonCount > 2
                        ? "Medium"
                        : "Low";

                return new CollectionsApHeatmapRow
                {
                    Vendor = g.Key,
                    OverdueCount = overdueCount,
                    DueSoonCount = dueSoonCount,
                    OutstandingBalance = outstanding,
                    RiskLevel = risk
                };
            })
            .OrderByDescending(x => x.OutstandingBalance)
            .ToList();
    }

    /// <summary>
    /// Only bills that received cash are included, so a partly funded bill adds its partial amount.
    /// DueByDate is each vendor's earliest due date. Batches are ordered earliest first, with
    /// larger totals first on ties.
    /// </summary>
    private static IReadOnlyList<CollectionsApBatchRow> BuildVendorBatches(IReadOnlyList<CollectionsApPlannerRow> planner)
    {
        return planner
            .Where(x => x.RecommendedPayment > 0m)
            .GroupBy(x => x.Vendor)
            .Select(g => new CollectionsApBatchRow
            {
                Vendor = g.Key,
                BillCount = g.Count(),
                TotalAmount = Round2(g.Sum(x => x.RecommendedPayment)),
                DueByDate = g.Min(x => x.DueDate).Date
            })
            .OrderBy(x => x.DueByDate)
            .ThenByDescending(x => x.TotalAmount)
            .ToList();
    }

    /// <summary>
    /// Boundaries are inclusive: 15 days gives weekly reminders, 16 days gives twice weekly, and 46
    /// days gives the call cadence.
    /// </summary>
    private static string ResolveCadence(int daysOverdue)
    {
        if (daysOverdue <= 0) return "Friendly Reminder (Due Soon)";
        if (daysOverdue <= 15) return "Weekly Reminder";
        if (daysOverdue <= 45) return "Twice Weekly Reminder";
        return "Every 2 Days + Call";
    }

    /// <summary>
    /// Level 1 requires both at most 30 days and a balance under 2000. So a 10-day invoice of 2500
    /// goes straight to Level 2, and anything past 60 days goes to legal review.
    /// </summary>
    private static string ResolveEscalation(int daysOverdue, decimal balance)
    {
        if (daysOverdue <= 0) return "None";
        if (daysOverdue <= 30 && balance < 2000m) return "Level 1";
        if (daysOverdue <= 60) return "Level 2";
        return "Legal Review";
    }

    private static string ResolveDisputeState(string? notes)
    {
        if (string.IsNullOrWhiteSpace(notes)) return "None";
        return notes.Contains("dispute", StringComparison.OrdinalIgnoreCase) ? "Open" : "None";
    }

    /// <summary>
    /// The checks run in order of precedence: an open dispute beats legal review, which beats the
    /// call cadence. A 50-day invoice at Level 2 therefore gets the urgent-notice action.
    /// </summary>
    private static string BuildArAction(string cadence, string escalation, string disputeState)
    {
        if (disputeState.Equals("Open", StringComparison.OrdinalIgnoreCase))
        {
            return "Pause escalation, log dispute follow-up.";
        }

        if (escalation.Equals("Legal Review", StringComparison.OrdinalIgnoreCase))
        {
            return "Escalate to management and issue final notice.";
        }

        if (cadence.Contains("Call", StringComparison.OrdinalIgnoreCase))
        {
            return "Send urgent notice and call customer.";
        }

        return "Send scheduled reminder.";
    }

    /// <summary>
    /// The score is 20 when the bill is not overdue, otherwise 20 plus 1.5 per overdue day capped at 80.
    /// One point per 500 of balance is added, capped at 20, so the total tops out at 100. Example:
    /// 30 days overdue with a 5000 balance gives 65 + 10 = 75, which is High. A bill not yet due
    /// can reach at most 40, so it is always Normal. The score depends on today's date, so it
    /// shifts from day to day.
    /// </summary>
    private static decimal RiskScore(DateTime dueDate, decimal balance)
    {
        // Days are counted between local calendar dates, so the time of day is ignored.
        var overdueDays = (DateTime.Today.Date - dueDate.Date).Days;
        // The overdue part reaches its cap of 80 at 40 days, since 20 + 40 × 1.5 = 80. A single
        // overdue day already scores 21.5.
        var base1 = overdueDays <= 0 ? 20m : Math.Min(80m, 20m + overdueDays * 1.5m);
        var base2 = Math.Min(20m, balance / 500m);
        return base1 + base2;
    }

    /// <summary>
    /// Rounds halves away from zero, so 2.345 becomes 2.35 and -2.345 becomes -2.35. The default
    /// to-even mode would give 2.34.
    /// </summary>
    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Writes an audit entry for both allowed and denied attempts and saves it before throwing, so
    /// denials are recorded. The raw role string is logged, while the resolved role drives the
    /// check and the error message.
    /// </summary>
    private async Task EnsureManagementRoleAsync(Guid companyId, string role, string action, CancellationToken ct)
    {
        var resolvedRole = AuthorizationService.ResolveRole(role);
        var allowed = AuthorizationService.CanAccess(AppCapability.ManagementOperations, resolvedRole);

        await using var db = _dbFactory.CreateDbContext(companyId);
        db.AuditTrailEntries.Add(AuthorizationService.BuildPolicyAuditEntry(
            companyId,
            module: "CollectionsAutomation",
            action: action,
            capability: AppCapability.ManagementOperations,
            role: role,
            allowed: allowed));
        await db.SaveChangesAsync(ct);

        if (!allowed)
        {
            throw new UnauthorizedAccessException($"Role '{AuthorizationService.ToDisplayLabel(resolvedRole)}' is not allowed to {action}.");
        }
    }
}

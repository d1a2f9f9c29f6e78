using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models.AR;
using zendeDex.Models.Bills;
using zendeDex.Models.Expenses;
using zendeDex.Models.Income;
using zendeDex.Services.Accounting;
using zendeDex.Services.AR;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Audit;
using zendeDex.ViewModels.Executive;
using zendeDex.ViewModels.Reports;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Reports;

/// <summary>The report center's close, audit, collections, cashflow timeline and executive cards, opened from the reports hub.</summary>
[Collection("Home")]
public class CloseAndAuditJobTests : TempHome
{
    private readonly CompanyDbContextFactory _factory = new();

    /// <summary>Income 500.00 and a 120.00 expense ten days ago; a 200.00 rent bill and a 300.00 invoice, both 20 days overdue.</summary>
    private async Task BooksAsync(Guid companyId)
    {
        // Income and expense are dated ten days ago. The bill and invoice are dated 40 days ago
        // and were due 20 days ago.
        var day = DateTime.Today.AddDays(-10);
        await new IncomeAggregationService(_factory).AddManualIncomeAsync(companyId, new IncomeTransaction { TransactionDate = day, Amount = 500m, Description = "Cuts" });
        await new ExpenseLedgerService(_factory).AddEntryAsync(companyId,
            new ExpenseEntry { ExpenseDate = day, Amount = 120m, Category = "Supplies", Vendor = "Sally", StoreLocation = "Main", PaymentMethod = "Card" });
        await new BillLedgerService(_factory).UpsertBillAsync(companyId,
            new BillEntry { BillDate = day.AddDays(-30), DueDate = day.AddDays(-10), Amount = 200m, Category = "Rent", Vendor = "Landlord", StoreLocation = "Main" });
        await new ARAggregationService(_factory).UpsertInvoiceAsync(companyId,
            new ARInvoice { CustomerName = "Spa Group", InvoiceDate = day.AddDays(-30), DueDate = day.AddDays(-10), Category = "Services", StoreLocation = "Main" },
            [new ARInvoiceLineItem { Description = "Event styling", Quantity = 1, Rate = 300m }]);
    }

    [Fact]
    public async Task A_scan_finds_an_overpaid_bill_that_auto_repair_fixes_then_the_period_is_locked_and_the_history_exported()
    {
        using var world = await HubWorld.OpenAsync();
        var companyId = world.Company.Id;
        await BooksAsync(companyId);
        await using (var db = _factory.CreateDbContext(companyId))
        {
            // This writes AmountPaid straight to the table, past the ledger service. 250.00 paid
            // against the 200.00 bill (the only one) is the one critical finding.
            await db.BillEntries.ExecuteUpdateAsync(b => b.SetProperty(x => x.AmountPaid, 250m));
        }

        var close = await world.GenerateCardAsync<AccountingCloseIntegrityViewModel>("accounting-close-integrity");
        await Until(() => close.StatusMessage == "Accounting close controls ready.", () => close.StatusMessage);
        close.RunIntegrityScanCommand.Execute(null);
        await Until(() => close.StatusMessage.StartsWith("Scan complete"), () => close.StatusMessage);
        Assert.Equal("Scan complete: 1 critical, 0 warning.", close.StatusMessage);
        close.RunReadinessGateCommand.Execute(null);
        await Until(() => close.StatusMessage.StartsWith("Readiness gate evaluated"), () => close.StatusMessage);
        // The gate stays blocked while the critical finding is open.
        Assert.Equal("Blocked", close.ReadinessStatus);

        close.ApplyAutoRepairsCommand.Execute(null);
        await Until(() => close.StatusMessage.StartsWith("Auto-repair complete"), () => close.StatusMessage);
        Assert.Equal("Auto-repair complete. Fixed 1 item(s).", close.StatusMessage);
        // The lock from 15 to 5 days ago covers the income and expense dated ten days ago.
        close.LockStartDate = DateTime.Today.AddDays(-15);
        close.LockEndDate = DateTime.Today.AddDays(-5);
        close.AddLockCommand.Execute(null);
        await Until(() => close.StatusMessage.StartsWith("Locked period"), () => close.StatusMessage);
        close.RunReadinessGateCommand.Execute(null);
        await Until(() => close.ReadinessStatus == "Ready", () => close.StatusMessage);
        // A score of 100 takes both the repair and the lock.
        Assert.Equal("100", close.ReadinessScoreDisplay);

        // The closed period takes no more postings.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => new ExpenseLedgerService(_factory).AddEntryAsync(companyId,
            new ExpenseEntry { ExpenseDate = DateTime.Today.AddDays(-7), Amount = 5m, Category = "Supplies", Vendor = "Sally", StoreLocation = "Main", PaymentMethod = "Card" }));
        Assert.StartsWith("Accounting period is locked", refused.Message);

        close.ExportHistoryCsvCommand.Execute(null);
        await Until(() => close.StatusMessage.StartsWith("History exported to CSV: "), () => close.StatusMessage);
        var csv = await File.ReadAllTextAsync(close.StatusMessage["History exported to CSV: ".Length..]);
        // The history must hold both the scan and the repair that followed it.
        Assert.Contains("Repair", csv);
        Assert.Contains("Scan", csv);
        close.ExportHistoryPdfCommand.Execute(null);
        await Until(() => close.StatusMessage.StartsWith("History exported to PDF: "), () => close.StatusMessage);
    }

    [Fact]
    public async Task A_read_only_role_cannot_lock_or_repair_and_the_refusal_is_in_the_audit_trail_which_exports_its_detail()
    {
        using var world = await HubWorld.OpenAsync();
        var companyId = world.Company.Id;
        var close = await world.GenerateCardAsync<AccountingCloseIntegrityViewModel>("accounting-close-integrity");
        // "Client" is a read-only role, so both commands are disabled in the view.
        close.OperatorRole = "Client";
        Assert.False(close.AddLockCommand.CanExecute(null));
        Assert.False(close.ApplyAutoRepairsCommand.CanExecute(null));
        // The lock service refuses the role on its own, not only through the disabled command.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() =>
            new AccountingPeriodLockService(_factory).UpsertLockAsync(companyId, DateTime.Today.AddDays(-30), DateTime.Today, "Close", "Pat", "Client"));
        await using (var db = _factory.CreateDbContext(companyId))
            Assert.Empty(db.AccountingPeriodLocks);

        var audit = await world.GenerateCardAsync<AuditTrailViewModel>("audit-trail");
        await Until(() => audit.Entries.Count > 0, () => audit.StatusMessage);
        // Exactly one denial is logged: the service call above. The disabled commands were never
        // run, so they log nothing.
        var denied = Assert.Single(audit.Entries, e => e.Reference == "Denied");
        Assert.Equal(("AuthorizationPolicy:create or update period locks", "High"), (denied.ActionType, denied.RiskLevel));
        audit.OpenDetailCommand.Execute(denied);
        await Until(() => audit.DetailOverlayViewModel is AuditTrailDetailViewModel, () => audit.StatusMessage);
        var detail = (AuditTrailDetailViewModel)audit.DetailOverlayViewModel!;
        // The audit detail records the refused decision in its new values.
        Assert.Contains("\"allowed\":false", detail.NewValuesJson);

        var files = await HubWorld.ExportAllAsync(detail);
        // The first file is the CSV; ExportAllAsync returns the files in CSV, Excel, PDF order.
        Assert.Contains("Denied", await File.ReadAllTextAsync(files[0]));
    }

    [Fact]
    public async Task Collections_runs_the_overdue_invoice_reminder_and_queues_the_overdue_bill_then_exports_the_runs()
    {
        using var world = await HubWorld.OpenAsync();
        await BooksAsync(world.Company.Id);
        var collections = await world.GenerateCardAsync<CollectionsAutomationViewModel>("ar-ap-collections-automation");
        await Until(() => collections.StatusMessage.StartsWith("Loaded"), () => collections.StatusMessage);
        // Nothing is paid in BooksAsync, so the whole 300.00 invoice and the 200.00 bill are
        // outstanding.
        Assert.Equal((300m, 200m), (collections.ArOutstanding, collections.ApOutstanding));

        collections.RunArCadenceCommand.Execute(null);
        // The single overdue invoice gives one reminder item, and the single vendor gives one
        // batch.
        await Until(() => collections.StatusMessage.StartsWith("AR reminder cadence executed: 1 item(s)"), () => collections.StatusMessage);
        collections.QueueApBatchesCommand.Execute(null);
        await Until(() => collections.StatusMessage.StartsWith("AP batches queued: 1 vendor batch(es)"), () => collections.StatusMessage);
        Assert.Equal(2, collections.RunHistory.Count);

        collections.ExportRunHistoryCsvCommand.Execute(null);
        await Until(() => collections.StatusMessage.StartsWith("Run history CSV exported: "), () => collections.StatusMessage);
        var runs = await File.ReadAllTextAsync(collections.StatusMessage["Run history CSV exported: ".Length..]);
        Assert.Contains("ARReminderBatch", runs);
        Assert.Contains("APBatchQueue", runs);
        // Each run is dated when it ran.
        Assert.DoesNotContain("0001-01-01", runs);
        collections.ExportDashboardCsvCommand.Execute(null);
        await Until(() => collections.StatusMessage.StartsWith("Dashboard CSV exported: "), () => collections.StatusMessage);
        Assert.Contains("Spa Group", await File.ReadAllTextAsync(collections.StatusMessage["Dashboard CSV exported: ".Length..]));

        // "Reviewer" may not run collections either, and the service refuses it as well.
        collections.OperatorRole = "Reviewer";
        Assert.False(collections.RunArCadenceCommand.CanExecute(null));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => new CollectionsAutomationService(_factory, new ARAggregationService(_factory), new BillLedgerService(_factory))
            .QueueApVendorBatchesAsync(world.Company.Id, DateTime.Today.AddDays(-90), DateTime.Today, 5000m, "Reviewer"));
    }

    [Fact]
    public async Task The_cashflow_timeline_and_the_executive_detail_show_the_books_and_the_detail_exports_them()
    {
        using var world = await HubWorld.OpenAsync();
        await BooksAsync(world.Company.Id);

        var timeline = await world.GenerateCardAsync<CashflowTimelineViewModel>("cashflow-timeline");
        await Until(() => timeline.StatusMessage.StartsWith("Cashflow timeline generated"), () => timeline.StatusMessage);
        // The bill is unpaid, so cash out is the 120.00 expense alone and bills paid adds nothing.
        Assert.Equal((500m, 120m), (timeline.TimelineRows.Sum(x => x.CashIn), timeline.TimelineRows.Sum(x => x.CashOut + x.BillsPaid)));
        // Net 380.00 = 500.00 in − 120.00 out.
        Assert.Equal(380m, timeline.CashInVsOut.Single(x => x.Label == "Net").Value);
        timeline.OpenDetailCommand.Execute(null);
        await Until(() => timeline.DetailOverlayViewModel is CashflowDetailViewModel, () => timeline.StatusMessage);
        timeline.BackCommand.Execute(null);

        var executive = await world.GenerateCardAsync<ExecutiveDashboardViewModel>("executive-owner-dashboard");
        await Until(() => executive.StatusMessage.Contains("generated"), () => executive.StatusMessage);
        executive.OpenDetailCommand.Execute(null);
        await Until(() => executive.DetailOverlayViewModel is ExecutiveDetailViewModel, () => executive.StatusMessage);
        var detail = (ExecutiveDetailViewModel)executive.DetailOverlayViewModel!;
        // The income of 500.00 appears as a detail row.
        Assert.Contains(detail.DetailRows, r => r.Amount == 500m);
        var files = await HubWorld.ExportAllAsync(detail);
        Assert.Contains("500", await File.ReadAllTextAsync(files[0]));
    }
}

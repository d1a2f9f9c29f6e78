using Microsoft.Maui.Controls;
using zendeDex.Models.AR;
using zendeDex.Models.Audit;
using zendeDex.Models.Bills;
using zendeDex.Models.Expenses;
using zendeDex.Models.Income;
using zendeDex.Services;
using zendeDex.Services.AR;
using zendeDex.Services.Audit;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Services.Executive;
using zendeDex.Services.Reports;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Audit;
using zendeDex.ViewModels.Bills;
using zendeDex.ViewModels.Executive;
using zendeDex.ViewModels.Reports;
using zendeDex.Views.Maui.Modules.Reports;

namespace zendeDex.Tests.Reports;

[Collection("Home")]
public class StatementScreenJobTests : TempHome
{
    // A main thread that runs everything inline, and the program's App for the styles the views look up.
    static StatementScreenJobTests()
    {
        InlineMainThread.Use();
        Microsoft.Maui.Dispatching.DispatcherProvider.SetCurrent(new InlineDispatcher());
        Application.Current ??= new App(new Microsoft.Extensions.DependencyInjection.ServiceCollection().BuildServiceProvider());
    }

    /// <summary>Income 500.00, a 120.00 expense and a paid 80.00 bill ten days ago; an overdue 200.00 rent bill; a 300.00 invoice due five days ago.</summary>
    private static async Task<ReportWorld> CompanyWithBooksAsync()
    {
        var world = new ReportWorld();
        var day = DateTime.Today.AddDays(-10);
        await new IncomeAggregationService(world.CompanyDb).AddManualIncomeAsync(world.CompanyId,
            new IncomeTransaction { CompanyId = world.CompanyId, TransactionDate = day, Amount = 500m, Description = "Cuts" });
        await new ExpenseLedgerService(world.CompanyDb).AddEntryAsync(world.CompanyId,
            new ExpenseEntry { CompanyId = world.CompanyId, ExpenseDate = day, Amount = 120m, Category = "Supplies", Vendor = "Sally", StoreLocation = "Main", PaymentMethod = "Card" });
        var bills = new BillLedgerService(world.CompanyDb);
        var power = new BillEntry { BillDate = day, DueDate = day.AddDays(5), Amount = 80m, Category = "Utilities", Vendor = "Power Co", StoreLocation = "Main" };
        await bills.UpsertBillAsync(world.CompanyId, power);
        await bills.RecordPaymentAsync(world.CompanyId, power.Id, new BillPaymentEntry { AmountPaid = 80m, PaymentDate = day, PaymentMethod = "Card" });
        await bills.UpsertBillAsync(world.CompanyId,
            new BillEntry { BillDate = day.AddDays(-40), DueDate = day.AddDays(-20), Amount = 200m, Status = BillStatus.Overdue, Category = "Rent", Vendor = "Landlord", StoreLocation = "Main" });
        await new ARAggregationService(world.CompanyDb).UpsertInvoiceAsync(world.CompanyId,
            new ARInvoice { CustomerName = "Spa Group", InvoiceDate = day, DueDate = day.AddDays(5), Category = "Services", StoreLocation = "Main" },
            [new ARInvoiceLineItem { Description = "Event styling", Quantity = 1, Rate = 300m }]);
        return world;
    }

    [Fact]
    public async Task Profit_and_loss_computes_the_books_and_its_detail_overlay_mounts_the_detail_view()
    {
        var world = await CompanyWithBooksAsync();
        var pnl = new ProfitAndLossReportViewModel(world.CompanyId, "Acme Salon", new ProfitAndLossService(world.CompanyDb),
            new ProfitAndLossExportService(), () => { }, DateTime.Today.AddDays(-30), DateTime.Today);
        var host = new Grid();
        var view = new ContentView();
        _ = new ReportDetailOverlayBehavior(host, view, vm => (vm as ProfitAndLossReportViewModel)?.DetailOverlayViewModel);
        view.BindingContext = pnl;
        await Until(() => pnl.TotalIncomeDisplay.Contains("500.00"), () => pnl.StatusMessage);

        Assert.Contains("120.00", pnl.TotalExpensesDisplay);
        pnl.OpenDetailCommand.Execute(null);
        await Until(() => pnl.HasDetailOverlay, () => pnl.StatusMessage);

        var detail = Assert.IsType<ProfitAndLossDetailViewModel>(pnl.DetailOverlayViewModel);
        Assert.NotEmpty(detail.DetailRows);
        Assert.Same(detail, ((BindableObject)Assert.Single(host.Children)).BindingContext);
        pnl.CloseDetailCommand.Execute(null);
        Assert.Empty(host.Children);
    }

    public static TheoryData<string> Statements => ["cashflow", "ap-aging", "ar-aging"];

    [Theory]
    [MemberData(nameof(Statements))]
    public async Task Cashflow_and_aging_statements_compute_the_books_and_mount_their_detail_overlay(string statement)
    {
        var world = await CompanyWithBooksAsync();
        var (start, end) = (DateTime.Today.AddDays(-90), DateTime.Today);
        dynamic vm = statement switch
        {
            "cashflow" => new CashflowStatementViewModel(world.CompanyId, "Acme Salon", new CashflowAggregationService(world.CompanyDb), new CashflowExportService(), () => { }, start, end),
            "ap-aging" => new APAgingReportViewModel(world.CompanyId, "Acme Salon", new APAgingService(world.CompanyDb), new APAgingExportService(), () => { }, start, end),
            _ => new ARAgingReportViewModel(world.CompanyId, "Acme Salon", new ARAggregationService(world.CompanyDb), new ARExportService(), () => { }, start, end),
        };
        var host = new Grid();
        var view = new ContentView();
        _ = new ReportDetailOverlayBehavior(host, view, context => context is null ? null : (object?)((dynamic)context).DetailOverlayViewModel);
        view.BindingContext = vm;
        await Until(() => ((string)vm.StatusMessage).Contains("generated"), () => (string)vm.StatusMessage);

        // Cash in 500.00 less the 120.00 expense and the 80.00 bill payment; the unpaid rent is payable; the invoice is receivable.
        var (figure, expected) = statement switch
        {
            "cashflow" => ((string)vm.NetOperatingDisplay, "300.00"),
            "ap-aging" => ((string)vm.TotalOutstandingDisplay, "200.00"),
            _ => ((string)vm.StatusMessage, "300.00"),
        };
        Assert.Contains(expected, figure);
        ((System.Windows.Input.ICommand)vm.OpenDetailCommand).Execute(null);
        await Until(() => (bool)vm.HasDetailOverlay, () => (string)vm.StatusMessage);
        Assert.Same((object)vm.DetailOverlayViewModel, ((BindableObject)Assert.Single(host.Children)).BindingContext);
    }

    public static TheoryData<string> Reports => ["profit-and-loss", "cashflow-timeline", "cashflow", "ap-aging", "ar-aging"];

    [Theory]
    [MemberData(nameof(Reports))]
    public async Task A_report_whose_company_file_cannot_be_read_when_it_opens_says_it_could_not_be_generated(string report)
    {
        var world = new ReportWorld();
        // A damaged company file: the filter options cannot be loaded.
        File.WriteAllText(zendeDex.Database.DatabasePathHelper.GetCompanyDatabaseFilePath(world.CompanyId), "not a database");
        var (start, end) = (DateTime.Today.AddDays(-90), DateTime.Today);
        dynamic vm = report switch
        {
            "profit-and-loss" => new ProfitAndLossReportViewModel(world.CompanyId, "Acme Salon", new ProfitAndLossService(world.CompanyDb), new ProfitAndLossExportService(), () => { }, start, end),
            "cashflow-timeline" => new CashflowTimelineViewModel(world.CompanyId, "Acme Salon", new CashflowAggregationService(world.CompanyDb), new CashflowExportService(), () => { }, start, end),
            "cashflow" => new CashflowStatementViewModel(world.CompanyId, "Acme Salon", new CashflowAggregationService(world.CompanyDb), new CashflowExportService(), () => { }, start, end),
            "ap-aging" => new APAgingReportViewModel(world.CompanyId, "Acme Salon", new APAgingService(world.CompanyDb), new APAgingExportService(), () => { }, start, end),
            _ => new ARAgingReportViewModel(world.CompanyId, "Acme Salon", new ARAggregationService(world.CompanyDb), new ARExportService(), () => { }, start, end),
        };

        await Until(() => ((string)vm.StatusMessage).StartsWith("Unable to generate"), () => (string)vm.StatusMessage);
    }

    public static TheoryData<string, string> BookScreens => new()
    {
        { "ar-dashboard", "Unable to generate AR dashboard: " }, { "add-invoice", "Could not load invoice options: " },
        { "add-payment", "Could not load open invoices: " }, { "add-bill", "Could not load bill options: " },
        { "pay-bill", "Could not load the bill: " }, { "recurring-bills", "Could not load recurring bills: " },
        { "bill-categories", "Could not load categories: " }, { "bill-vendors", "Could not load vendors: " },
    };

    [Theory]
    [MemberData(nameof(BookScreens))]
    public async Task A_bill_or_receivable_screen_whose_company_file_cannot_be_read_when_it_opens_says_it_could_not_load(string screen, string failure)
    {
        var world = new ReportWorld();
        File.WriteAllText(zendeDex.Database.DatabasePathHelper.GetCompanyDatabaseFilePath(world.CompanyId), "not a database");
        var (ar, bills) = (new ARAggregationService(world.CompanyDb), new BillLedgerService(world.CompanyDb));
        dynamic vm = screen switch
        {
            "ar-dashboard" => new zendeDex.ViewModels.AR.ARDashboardViewModel(world.Company),
            "add-invoice" => new zendeDex.ViewModels.AR.AddInvoiceViewModel(world.CompanyId, ar, _ => { }),
            "add-payment" => new zendeDex.ViewModels.AR.AddPaymentViewModel(world.CompanyId, ar, _ => { }),
            "add-bill" => new AddBillViewModel(world.CompanyId, bills, () => { }, () => { }),
            "pay-bill" => new PayBillViewModel(world.CompanyId, Guid.NewGuid(), bills, () => { }, () => { }),
            "recurring-bills" => new RecurringBillViewModel(world.CompanyId, bills, () => { }, () => { }),
            "bill-categories" => new BillCategoryManagerViewModel(world.CompanyId, bills, () => { }, () => { }),
            _ => new BillVendorManagerViewModel(world.CompanyId, bills, () => { }, () => { }),
        };

        await Until(() => ((string)vm.StatusMessage).StartsWith(failure), () => (string)vm.StatusMessage);
    }

    [Fact]
    public async Task Executive_dashboard_quick_pay_opens_the_largest_open_bill_in_its_overlay_and_records_the_payment()
    {
        var world = await CompanyWithBooksAsync();
        var backToCenter = false;
        var dashboard = new ExecutiveDashboardViewModel(world.CompanyId, "Acme Salon", new ExecutiveDashboardService(world.CompanyDb),
            new ExecutiveExportService(), () => backToCenter = true, DateTime.Today.AddDays(-90), DateTime.Today);
        var host = new Grid();
        var view = new ContentView();
        _ = new ReportDetailOverlayBehavior(host, view, vm => (vm as ExecutiveDashboardViewModel)?.DetailOverlayViewModel);
        view.BindingContext = dashboard;
        await Until(() => dashboard.StatusMessage.Contains("generated"), () => dashboard.StatusMessage);

        // The dashboard screen's quick action buttons: each add opens its dialog in the overlay.
        var screen = new ExecutiveDashboardModuleView { BindingContext = dashboard };
        foreach (var (command, dialog) in new (System.Windows.Input.ICommand, Type)[]
        {
            (dashboard.QuickAddIncomeCommand, typeof(zendeDex.ViewModels.Income.AddIncomeViewModel)),
            (dashboard.QuickAddExpenseCommand, typeof(zendeDex.ViewModels.Expenses.AddExpenseViewModel)),
            (dashboard.QuickAddBillCommand, typeof(AddBillViewModel)),
            (dashboard.QuickAddInvoiceCommand, typeof(zendeDex.ViewModels.AR.AddInvoiceViewModel)),
        })
        {
            ViewButtons.For(screen, command).Command.Execute(null);
            Assert.IsType(dialog, dashboard.DetailOverlayViewModel);
            dashboard.CloseDetailCommand.Execute(null);
        }
        ViewButtons.For(screen, dashboard.QuickRunPayrollCommand).Command.Execute(null);
        Assert.Contains("Run Payroll", dashboard.StatusMessage);

        ViewButtons.For(screen, dashboard.QuickPayBillCommand).Command.Execute(null);
        var pay = Assert.IsType<PayBillViewModel>(dashboard.DetailOverlayViewModel);
        Assert.Same(pay, ((BindableObject)Assert.Single(host.Children)).BindingContext);
        pay.AmountPaid = 200m;
        pay.SaveCommand.Execute(null);
        await Until(() => dashboard.DetailOverlayViewModel is null, () => pay.StatusMessage);

        Assert.Empty(host.Children);
        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        Assert.Equal(200m, db.BillPayments.AsEnumerable().Where(p => p.AmountPaid == 200m).Sum(p => p.AmountPaid));
        Assert.Equal("Landlord", db.BillEntries.Single(b => b.Id == db.BillPayments.Single(p => p.AmountPaid == 200m).BillEntryId).Vendor);

        ViewButtons.For(screen, dashboard.QuickGenerateReportsCommand).Command.Execute(null);
        Assert.True(backToCenter);
    }

    [Fact]
    public async Task Executive_dashboard_total_expenses_card_shows_the_expenses()
    {
        var world = await CompanyWithBooksAsync();
        var dashboard = new ExecutiveDashboardViewModel(world.CompanyId, "Acme Salon", new ExecutiveDashboardService(world.CompanyDb),
            new ExecutiveExportService(), () => { }, DateTime.Today.AddDays(-90), DateTime.Today);
        var card = dashboard.KpiCards.Single(c => c.Label == "Total Expenses");
        await Until(() => dashboard.StatusMessage.Contains("generated") && card.ValueDisplay.EndsWith("120.00"), () => card.ValueDisplay);
    }

    [Fact]
    public async Task Executive_dashboard_pools_store_names_that_differ_only_in_case()
    {
        var world = new ReportWorld();
        var day = DateTime.Today.AddDays(-10);
        foreach (var store in new[] { "Store A", "store a" })
        {
            await new IncomeAggregationService(world.CompanyDb).AddManualIncomeAsync(world.CompanyId,
                new IncomeTransaction { CompanyId = world.CompanyId, TransactionDate = day, Amount = 500m, Description = "Cuts", Store = store });
            await new ExpenseLedgerService(world.CompanyDb).AddEntryAsync(world.CompanyId,
                new ExpenseEntry { CompanyId = world.CompanyId, ExpenseDate = day, Amount = 100m, Category = "Supplies", Vendor = "Sally", StoreLocation = store, PaymentMethod = "Card" });
        }

        var dashboard = new ExecutiveDashboardViewModel(world.CompanyId, "Acme Salon", new ExecutiveDashboardService(world.CompanyDb),
            new ExecutiveExportService(), () => { }, DateTime.Today.AddDays(-90), DateTime.Today);
        await Until(() => dashboard.StatusMessage.Contains("generated"), () => dashboard.StatusMessage);

        var row = Assert.Single(dashboard.StoreRows);
        Assert.Equal((1000m, 200m), (row.Income, row.Expenses));
    }

    [Fact]
    public async Task Audit_trail_filter_by_module_keeps_only_that_modules_changes()
    {
        var world = new ReportWorld();
        await using (var db = world.CompanyDb.CreateDbContext(world.CompanyId))
        {
            foreach (var (user, module) in new[] { ("ann", "Bills"), ("bob", "Payroll"), ("ann", "Payroll") })
                db.AuditTrailEntries.Add(new AuditTrailEntry { Id = Guid.NewGuid(), CompanyId = world.CompanyId, UserName = user, Module = module, ActionType = "Update", RiskLevel = "Low", StoreLocation = "Main", TimestampUtc = DateTime.UtcNow.AddMinutes(-5) });
            await db.SaveChangesAsync();
        }
        var audit = new AuditTrailViewModel(world.CompanyId, "Acme Salon", new AuditTrailService(world.CompanyDb), new AuditTrailExportService(), () => { },
            DateTime.Today.AddDays(-7), DateTime.Today);
        await Until(() => audit.Entries.Count == 3, () => audit.StatusMessage);

        audit.SelectedModule = "Payroll";
        audit.SelectedUser = "ann";
        audit.ApplyFiltersCommand.Execute(null);
        await Until(() => audit.Entries.Count == 1, () => audit.StatusMessage);
        Assert.Equal(("ann", "Payroll"), (audit.Entries[0].User, audit.Entries[0].Module));
    }

    internal static async Task Until(Func<bool> condition, Func<string> status)
    {
        for (var i = 0; i < 600 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition(), status());
    }

    /// <summary>Mounted views update their bindings inline, as on a main thread.</summary>
    private sealed class InlineDispatcher : Microsoft.Maui.Dispatching.IDispatcher, Microsoft.Maui.Dispatching.IDispatcherProvider
    {
        public bool IsDispatchRequired => false;
        public bool Dispatch(Action action) { action(); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) => throw new NotSupportedException();
        public Microsoft.Maui.Dispatching.IDispatcherTimer CreateTimer() => throw new NotSupportedException();
        public Microsoft.Maui.Dispatching.IDispatcher GetForCurrentThread() => this;
    }
}

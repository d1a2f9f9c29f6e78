using System.Net;
using System.Net.Sockets;
using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Models.Banking;
using zendeDex.Models.Bills;
using zendeDex.Models.Expenses;
using zendeDex.Models.Income;
using zendeDex.Services.AR;
using zendeDex.Services.Banking;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.AR;
using zendeDex.ViewModels.Banking;
using zendeDex.ViewModels.Bills;
using zendeDex.ViewModels.Expenses;
using zendeDex.ViewModels.Finance;
using zendeDex.ViewModels.Income;

namespace zendeDex.Tests.Accounting;

/// <summary>The income, expense, bill, receivable, net income and banking screens driven the way their buttons drive them.</summary>
[Collection("Home")]
public class AccountingScreensTests : TempHome, IDisposable
{
    private readonly zendeDex.Models.Company _company = new() { Id = Guid.NewGuid(), Name = "Acme Nails" };
    /// <summary>
    /// Captured when the test is built, so that Dispose can put back whatever dialog service was
    /// active before this test replaced it.
    /// </summary>
    private readonly zendeDex.Services.Ui.IDialogService _previousDialog = zendeDex.Services.Ui.UiServiceLocator.Dialog;

    /// <summary>Every thread counts as the main thread, as on a screen where commands run on it.</summary>
    static AccountingScreensTests() => InlineMainThread.Use();

    /// <summary>An error a command shows goes into the failure message of the step that waits.</summary>
    public AccountingScreensTests()
    {
        // Dialogs is static and shared by every test in this class, so it is emptied here to keep
        // an earlier test's alerts out of this test's failure messages.
        Dialogs.Shown.Clear();
        zendeDex.Services.Ui.UiServiceLocator.Dialog = Dialogs;
    }

    /// <summary>
    /// Puts the earlier dialog service back before the rest of the cleanup runs.
    /// </summary>
    void IDisposable.Dispose()
    {
        zendeDex.Services.Ui.UiServiceLocator.Dialog = _previousDialog;
        Dispose();
    }

    /// <summary>
    /// Records every alert and confirmation as text instead of showing it. Confirmations always
    /// answer true, so any command that asks first goes ahead.
    /// </summary>
    private sealed class Recorder : zendeDex.Services.Ui.IDialogService
    {
        public List<string> Shown { get; } = new();
        public Task ShowAlertAsync(string title, string message, string cancel = "OK") { Shown.Add(title + ": " + message); return Task.CompletedTask; }
        public Task<bool> ShowConfirmAsync(string title, string message, string accept = "OK", string cancel = "Cancel") { Shown.Add(title + "? " + message); return Task.FromResult(true); }
    }

    /// <summary>
    /// Static, so the locator and the tests see the same instance. Tests in the "Home" collection
    /// run one at a time, so they do not mix their messages.
    /// </summary>
    private static readonly Recorder Dialogs = new();

    private static string Seen() => string.Join(" || ", Dialogs.Shown);

    /// <summary>
    /// Polls up to 300 times with 50 ms between checks, about 15 seconds in all, and then asserts.
    /// The failure text carries the caller's state and every dialog shown.
    /// </summary>
    private static async Task Until(Func<bool> done, Func<string>? state = null)
    {
        for (var i = 0; i < 300 && !done(); i++)
            await Task.Delay(50);
        Assert.True(done(), state?.Invoke() + " // " + Seen());
    }

    /// <summary>
    /// Execute starts async work without waiting for it, so the command's visible effect is polled
    /// for instead.
    /// </summary>
    private static Task RunAsync(ICommand command, Func<bool> done, Func<string>? state = null, object? parameter = null)
    {
        command.Execute(parameter);
        return Until(done, state);
    }

    /// <summary>
    /// Formatted with the current culture, as the screens format it, so the comparison holds on any
    /// machine; in en-US, 1100m gives "$1,100.00".
    /// </summary>
    private static string Money(decimal value) => string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:C2}", value);

    [Fact]
    public async Task A_new_income_type_and_a_manual_income_entry_show_on_the_income_tracker()
    {
        var tracker = new IncomeTrackerViewModel(_company);
        tracker.OpenIncomeTypeManagerCommand.Execute(null);
        var types = Assert.IsType<IncomeTypeManagerViewModel>(tracker.OverlayPanelViewModel);
        // The manager loads its types in the background; adding is only tried once that list has
        // something in it.
        await Until(() => types.IncomeTypes.Count > 0);
        types.NewTypeName = "Catering";
        types.NewDefaultCategory = "Events";
        await RunAsync(types.AddCommand, () => types.IncomeTypes.Any(t => t.Name == "Catering"));
        types.CloseCommand.Execute(null);

        tracker.OpenAddIncomeCommand.Execute(null);
        var add = Assert.IsType<AddIncomeViewModel>(tracker.OverlayPanelViewModel);
        // The add screen loads its own list of types, so the new one has to appear there before it
        // can be picked.
        await Until(() => add.IncomeTypes.Any(t => t.Name == "Catering"));
        add.IncomeType = "Catering";
        add.Amount = 250m;
        // The overlay closing is the sign that the save has finished.
        await RunAsync(add.SaveCommand, () => tracker.OverlayPanelViewModel is null);

        await Until(() => tracker.TotalIncomeDisplay == Money(250m));
        var rows = await new IncomeAggregationService(new CompanyDbContextFactory()).GetTransactionsAsync(_company.Id, new IncomeFilter { StartDate = DateTime.Today, EndDate = DateTime.Today });
        // The entry never set a category; "Events" can only come from the new type's default
        // category.
        Assert.Equal("Events", Assert.Single(rows).Category);
    }

    [Fact]
    public async Task An_expense_saved_with_its_receipt_file_reaches_the_ledger()
    {
        var receipt = Path.Combine(Home, "receipt.pdf");
        await File.WriteAllTextAsync(receipt, "%PDF-1.4 receipt");
        var tracker = new ExpenseTrackerViewModel(_company);
        tracker.OpenAddExpenseCommand.Execute(null);
        var add = Assert.IsType<AddExpenseViewModel>(tracker.OverlayPanelViewModel);
        await Until(() => add.Categories.Count > 0);
        add.Vendor = "Office Depot";
        add.Category = "Supplies";
        add.Amount = 120m;
        add.ReceiptPath = receipt;

        await RunAsync(add.SaveCommand, () => tracker.OverlayPanelViewModel is null);

        Assert.Equal("Expense saved.", add.StatusMessage);
        await Until(() => tracker.LedgerRows.Any(r => r.Vendor == "Office Depot") && tracker.TotalExpensesDisplay == Money(120m));
        var entries = await new ExpenseLedgerService(new CompanyDbContextFactory()).GetEntriesAsync(_company.Id, new ExpenseFilter { StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today });
        Assert.Equal(receipt, Assert.Single(entries).ReceiptPath);
    }

    [Fact]
    public async Task A_bill_added_with_its_invoice_file_is_paid_from_the_tracker()
    {
        var tracker = new BillTrackerViewModel(_company);
        tracker.OpenAddBillCommand.Execute(null);
        var add = Assert.IsType<AddBillViewModel>(tracker.OverlayViewModel);
        add.Vendor = "Landlord";
        add.Category = "Rent";
        add.Amount = 300m;
        add.InvoicePath = Path.Combine(Home, "invoice.pdf");
        // On a timeout, both screens' status messages go into the failure text.
        await RunAsync(add.SaveCommand, () => tracker.LedgerRows.Any(r => r.Vendor == "Landlord"), () => add.StatusMessage + " | " + tracker.StatusMessage);

        var row = tracker.LedgerRows.Single();
        tracker.OpenPayBillCommand.Execute(row);
        var pay = Assert.IsType<PayBillViewModel>(tracker.OverlayViewModel);
        // The pay screen fills in the full 300 balance on its own, after it opens.
        await Until(() => pay.AmountPaid == 300m);
        await RunAsync(pay.SaveCommand, () => tracker.LedgerRows.Any(r => r.Status == BillStatus.Paid));

        // 300 owed minus 300 paid leaves 0.
        Assert.Equal(0m, tracker.LedgerRows.Single().BalanceRemaining);
    }

    [Fact]
    public async Task An_invoice_with_two_lines_and_a_customer_payment_leave_its_balance()
    {
        var dashboard = new ARDashboardViewModel(_company);
        dashboard.OpenAddInvoiceCommand.Execute(null);
        var invoice = Assert.IsType<AddInvoiceViewModel>(dashboard.OverlayPanelViewModel);
        // Waits until the screen's load has filled Customer before the test sets its own value.
        await Until(() => invoice.Customer.Length > 0);
        invoice.Customer = "Bella Salon";
        invoice.DueDate = DateTime.Today;
        invoice.LineItems[0].Quantity = 2;
        invoice.LineItems[0].Rate = 100m;
        invoice.AddLineItemCommand.Execute(null);
        invoice.LineItems[1].Rate = 50m;
        // The added line keeps its default quantity, so 2 × 100 + 50 = 250.
        Assert.Equal(250m, invoice.TotalAmount);
        await RunAsync(invoice.SaveCommand, () => dashboard.DetailRows.Any(r => r.Customer == "Bella Salon"), () => invoice.StatusMessage + " | " + dashboard.StatusMessage);

        dashboard.OpenAddPaymentCommand.Execute(null);
        var payment = Assert.IsType<AddPaymentViewModel>(dashboard.OverlayPanelViewModel);
        // The payment screen selects an invoice by itself; no invoice is picked here.
        await Until(() => payment.SelectedInvoice is not null);
        payment.AmountPaid = 100m;
        // 250 invoiced minus 100 paid leaves 150.
        await RunAsync(payment.SaveCommand, () => dashboard.DetailRows.Any(r => r.BalanceRemaining == 150m));

        await Until(() => dashboard.TotalOutstandingDisplay == Money(150m));
    }

    [Fact]
    public async Task The_net_income_dashboard_subtracts_expenses_from_income()
    {
        var factory = new CompanyDbContextFactory();
        await new IncomeAggregationService(factory).AddManualIncomeAsync(_company.Id, new IncomeTransaction { TransactionDate = DateTime.Today, Amount = 2000m });
        await new ExpenseLedgerService(factory).AddEntryAsync(_company.Id, new ExpenseEntry { ExpenseDate = DateTime.Today, Vendor = "Landlord", Category = "Rent", Amount = 900m, PaymentMethod = "ACH", StoreLocation = "Main" });

        var dashboard = new NetIncomeDashboardViewModel(_company);

        // 2000 income minus 900 expense gives 1100.
        await Until(() => dashboard.NetIncomeDisplay == Money(1100m));
        Assert.Equal(Money(2000m), dashboard.TotalIncomeDisplay);
    }

    [Fact]
    public async Task A_statement_is_imported_auto_matched_finalized_and_listed_in_history()
    {
        var factory = new CompanyDbContextFactory();
        var service = new BankReconciliationService(factory);
        await new IncomeAggregationService(factory).AddManualIncomeAsync(_company.Id, new IncomeTransaction { TransactionDate = DateTime.Today, Amount = 500m, Description = "Card batch deposit" });
        var screen = new BankReconciliationViewModel(_company.Id, _company.Name, service, new BankReconciliationExportService(), () => { }, DateTime.Today.AddDays(-10), DateTime.Today);
        // The file picker has no window here; the rows it would preview come from the same parser.
        var day = DateTime.Today.ToString("yyyy-MM-dd");
        // Amounts in this file are signed, so the fee is -12.00. The ending balance of 488 is 0 +
        // 500 - 12.
        foreach (var row in await service.ParseCsvPreviewAsync($"Date,Description,Amount\n{day},Card batch deposit,500.00\n{day},Monthly fee,-12.00\n", new BankImportColumnMapping()))
            screen.ImportPreview.Add(row);
        screen.BeginningBalance = 0m;
        screen.EndingBalance = 488m;

        // Runs the command bound to the import button in the real view, so the view's binding is
        // exercised as well.
        await RunAsync(ViewButtons.For(new zendeDex.Views.Maui.Modules.Reports.BankReconciliationModuleView { BindingContext = screen }, screen.ImportStatementCommand).Command, () => screen.BankTransactions.Count == 2);
        await RunAsync(screen.AutoMatchCommand, () => screen.StatusMessage == "Auto-match completed.");
        Assert.Equal(BankTransactionReviewStatus.Matched, screen.BankTransactions.Single(t => t.Amount == 500m).ReviewStatus);
        // The finalize message goes on past this prefix, so only its start is compared.
        await RunAsync(screen.FinalizeCommand, () => screen.StatusMessage.StartsWith("Reconciliation saved"));

        await RunAsync(screen.OpenHistoryCommand, () => screen.DetailOverlayViewModel is ReconciliationHistoryViewModel);
        var history = (ReconciliationHistoryViewModel)screen.DetailOverlayViewModel!;
        await Until(() => history.Records.Count == 1);
        await RunAsync(history.OpenSelectedCommand, () => screen.DetailOverlayViewModel is BankReconciliationDetailViewModel);
    }

    [Theory]
    [InlineData("feed-secret", "Success", 2)]
    [InlineData("wrong-token", "Failed", 0)]
    public async Task A_bank_feed_connection_syncs_the_providers_statement(string token, string status, int imported)
    {
        var statement = Path.Combine(Home, "feed.csv");
        var day = DateTime.Today.ToString("yyyy-MM-dd");
        // Amounts in this file are unsigned, and the Type column gives the direction.
        await File.WriteAllTextAsync(statement, $"Date,Description,Amount,Type\n{day},Card batch deposit,500.00,Credit\n{day},Monthly fee,12.00,Debit\n");
        var port = Loopback.FreePort();
        // The provider accepts only "feed-secret". The "wrong-token" case must end as Failed with
        // nothing imported.
        await using var provider = zendeDex.BankFeedServer.BankFeedServer.Create(port, "feed-secret", statement);
        await provider.StartAsync();
        var service = new BankReconciliationService(new CompanyDbContextFactory());
        // The live sync calls the /transactions path. The second sync gets its own connection,
        // pointed at the server root.
        var connection = await service.SaveConnectionSettingsAsync(_company.Id, "Local Bank", "Operating", "ACC-1", $"http://127.0.0.1:{port}/transactions", token, isActive: true);

        var live = await service.RunLiveFeedSyncAsync(_company.Id, connection.Id);
        var posted = await service.SyncBankFeedAsync(_company.Id, (await service.SaveConnectionSettingsAsync(_company.Id, "Local Bank", "Sync", "ACC-1", $"http://127.0.0.1:{port}", token, isActive: true)).Id);

        // The live sync's result is nullable, so it is dereferenced with "!".
        Assert.Equal((status, imported), (live!.Status, live.ImportedTransactionCount));
        Assert.Equal((status, imported), (posted.Status, posted.ImportedTransactionCount));
    }
}

using zendeDex.Database;
using zendeDex.Models.Expenses;
using zendeDex.Models.Income;
using zendeDex.Services.AR;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Tests.Company;
using zendeDex.Tests.Reports;
using zendeDex.ViewModels.AR;
using zendeDex.ViewModels.Bills;
using zendeDex.ViewModels.Expenses;
using zendeDex.ViewModels.Finance;
using zendeDex.ViewModels.Income;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.Accounting;

/// <summary>
/// The managers, drill-downs and exports of the Income, Expense, Bills, AR and Finance menu modules,
/// built as the company workspace builds them (from the company) and driven through their buttons.
/// </summary>
[Collection("Home")]
public class BooksDetailJobTests : TempHome
{
    private readonly zendeDex.Models.Company _company = new() { Id = Guid.NewGuid(), Name = "Acme Nails" };
    private readonly CompanyDbContextFactory _factory = new();

    public BooksDetailJobTests()
    {
        HubWorld.UseDesktop();
        // The program's App, for the styles the screens look up.
        Microsoft.Maui.Controls.Application.Current ??= new App(new Microsoft.Extensions.DependencyInjection.ServiceCollection().BuildServiceProvider());
    }

    [Fact]
    public async Task Income_drill_down_by_category_keeps_its_rows_and_exports_them()
    {
        var income = new IncomeAggregationService(_factory);
        await income.AddManualIncomeAsync(_company.Id, new IncomeTransaction { TransactionDate = DateTime.Today, Amount = 250m, Category = "Events", Description = "Wedding party" });
        await income.AddManualIncomeAsync(_company.Id, new IncomeTransaction { TransactionDate = DateTime.Today, Amount = 90m, Category = "Retail", Description = "Polish" });
        var tracker = new IncomeTrackerViewModel(_company);

        // The Events row's View button in the category breakdown.
        var screen = new zendeDex.Views.Maui.Modules.Accounting.IncomeTrackerModuleView { BindingContext = tracker };
        // The command gets a "Category:Name" parameter, the same form the bill chart's button
        // passes below.
        ViewButtons.For(screen, tracker.ChartDrillDownCommand, new IncomeBreakdownRow { Name = "Events" }).Command.Execute("Category:Events");
        await Until(() => tracker.OverlayPanelViewModel is IncomeDetailViewModel, () => "no income detail");
        var detail = (IncomeDetailViewModel)tracker.OverlayPanelViewModel!;
        Assert.Equal(250m, Assert.Single(detail.Transactions).Amount);

        // A tap on the Total Income card opens every line.
        var totalCard = screen.GetVisualTreeDescendants().OfType<Microsoft.Maui.Controls.View>().SelectMany(v => v.GestureRecognizers).OfType<Microsoft.Maui.Controls.TapGestureRecognizer>().Single(t => Equals(t.CommandParameter, "Card:Total"));
        Assert.Same(tracker.CardDrillDownCommand, totalCard.Command);
        totalCard.Command.Execute(totalCard.CommandParameter);
        await Until(() => tracker.OverlayPanelViewModel is IncomeDetailViewModel { Transactions.Count: 2 }, () => "no card detail");

        // Exports the earlier Events detail, not the card's detail, so only the Events line may
        // appear in the file.
        var files = await HubWorld.ExportAllAsync(detail);
        Assert.Contains("Wedding party", await File.ReadAllTextAsync(files[0]));
        Assert.DoesNotContain("Polish", await File.ReadAllTextAsync(files[0]));
    }

    [Fact]
    public async Task Expense_categories_and_vendors_are_added_and_the_vendor_drill_down_exports_its_expenses()
    {
        var tracker = new ExpenseTrackerViewModel(_company);
        tracker.OpenCategoryManagerCommand.Execute(null);
        var categories = Assert.IsType<CategoryManagerViewModel>(tracker.OverlayPanelViewModel);
        categories.NewCategoryName = "Nail Supplies";
        categories.AddCommand.Execute(null);
        await Until(() => categories.Categories.Any(c => c.Name == "Nail Supplies"), () => categories.StatusMessage);
        categories.CloseCommand.Execute(null);

        tracker.OpenVendorManagerCommand.Execute(null);
        var vendors = Assert.IsType<VendorManagerViewModel>(tracker.OverlayPanelViewModel);
        vendors.NewVendorName = "OPI";
        vendors.NewDefaultCategory = "Nail Supplies";
        vendors.AddCommand.Execute(null);
        await Until(() => vendors.Vendors.Any(v => v.Name == "OPI"), () => vendors.StatusMessage);
        vendors.CloseCommand.Execute(null);

        var ledger = new ExpenseLedgerService(_factory);
        await ledger.AddEntryAsync(_company.Id, new ExpenseEntry { ExpenseDate = DateTime.Today, Vendor = "OPI", Category = "Nail Supplies", Amount = 64m, PaymentMethod = "Card", StoreLocation = "Main" });
        await ledger.AddEntryAsync(_company.Id, new ExpenseEntry { ExpenseDate = DateTime.Today, Vendor = "Landlord", Category = "Rent", Amount = 900m, PaymentMethod = "ACH", StoreLocation = "Main" });
        tracker.OpenAddExpenseCommand.Execute(null);
        var add = Assert.IsType<AddExpenseViewModel>(tracker.OverlayPanelViewModel);
        // The add screen loads its own lists, so the names added in the managers must show up
        // there.
        await Until(() => add.Categories.Contains("Nail Supplies") && add.Vendors.Contains("OPI"), () => add.StatusMessage);
        add.CancelCommand.Execute(null);

        // The Nail Supplies button under the expenses-by-category chart.
        var screen = new zendeDex.Views.Maui.Modules.Accounting.ExpenseTrackerModuleView { BindingContext = tracker };
        var button = ViewButtons.For(screen, tracker.DrillDownCommand, new ChartSegmentItem { Label = "Nail Supplies" });
        button.Command.Execute(button.CommandParameter);
        await Until(() => tracker.OverlayPanelViewModel is ExpenseDetailViewModel, () => "no expense detail");
        var files = await HubWorld.ExportAllAsync(tracker.OverlayPanelViewModel!);
        var csv = await File.ReadAllTextAsync(files[0]);
        Assert.Contains("OPI", csv);
        Assert.DoesNotContain("Landlord", csv);

        // Cash basis, picked on the screen, is kept for the next visit.
        screen.GetVisualTreeDescendants().OfType<Microsoft.Maui.Controls.Picker>().Single(p => ReferenceEquals(p.ItemsSource, tracker.FinanceAccountingBasisChoices)).SelectedItem = "Cash";
        // The setting is saved in the background, so the saved file is read again on each poll.
        await Until(() => new zendeDex.Services.SettingsService().LoadAsync().Result.ExpenseFinanceAccountingBasis == "Cash", () => tracker.FinanceAccountingBasis);
    }

    [Fact]
    public async Task A_recurring_bill_from_a_vendor_with_defaults_is_edited_with_its_invoice_file_and_exported_from_its_drill_down()
    {
        var tracker = new BillTrackerViewModel(_company);
        tracker.OpenCategoryManagerCommand.Execute(null);
        var categories = Assert.IsType<BillCategoryManagerViewModel>(tracker.OverlayViewModel);
        categories.NewCategory = "Utilities";
        categories.AddCommand.Execute(null);
        await Until(() => categories.Items.Any(c => c.Name == "Utilities"), () => categories.StatusMessage);
        tracker.OpenVendorManagerCommand.Execute(null);
        var vendors = Assert.IsType<BillVendorManagerViewModel>(tracker.OverlayViewModel);
        vendors.NewVendor = "Water Co";
        vendors.NewDefaultCategory = "Utilities";
        vendors.NewDefaultTerms = "Net 15";
        vendors.AddCommand.Execute(null);
        await Until(() => vendors.Items.Any(v => v.Name == "Water Co"), () => vendors.StatusMessage);

        tracker.OpenAddBillCommand.Execute(null);
        var add = Assert.IsType<AddBillViewModel>(tracker.OverlayViewModel);
        await Until(() => add.Vendors.Any(v => v.Name == "Water Co"), () => add.StatusMessage);
        add.Vendor = "Water Co";
        (add.Category, add.PaymentTerms) = (string.Empty, string.Empty);
        add.VendorSelectionChangedCommand.Execute(null);
        Assert.Equal(("Utilities", "Net 15"), (add.Category, add.PaymentTerms));
        add.CancelCommand.Execute(null);

        tracker.OpenRecurringCommand.Execute(null);
        var recurring = Assert.IsType<RecurringBillViewModel>(tracker.OverlayViewModel);
        recurring.Vendor = "Water Co";
        recurring.Category = "Utilities";
        recurring.Amount = 55m;
        recurring.NextDueDate = DateTime.Today;
        recurring.AddCommand.Execute(null);
        // AddCommand only stages the template; SaveAllCommand is what puts a bill into the ledger.
        await Until(() => recurring.StatusMessage == "Recurring bill added.", () => recurring.StatusMessage);
        recurring.SaveAllCommand.Execute(null);
        await Until(() => tracker.LedgerRows.Any(r => r.Vendor == "Water Co"), () => tracker.StatusMessage);

        var invoice = Path.Combine(Home, "water-invoice.pdf");
        await File.WriteAllTextAsync(invoice, "%PDF-1.4 invoice");
        tracker.OpenEditBillCommand.Execute(tracker.LedgerRows.Single());
        var edit = Assert.IsType<AddBillViewModel>(tracker.OverlayViewModel);
        // The edit screen loads the bill in the background. Changing Amount before it arrives
        // would be overwritten.
        await Until(() => edit.Amount == 55m, () => edit.StatusMessage);
        edit.Amount = 61.5m;
        edit.InvoicePath = invoice;
        edit.SaveCommand.Execute(null);
        await Until(() => tracker.LedgerRows.Any(r => r.Amount == 61.5m), () => edit.StatusMessage + " | " + tracker.StatusMessage);
        var saved = await new BillLedgerService(_factory).GetBillByIdAsync(_company.Id, tracker.LedgerRows.Single().BillId);
        Assert.Equal(invoice, saved!.InvoicePath);

        // The Utilities button under the bills-by-category chart.
        var button = ViewButtons.For(new zendeDex.Views.Maui.Modules.Accounting.BillTrackerModuleView { BindingContext = tracker }, tracker.OpenDrillDownCommand, new ChartSegmentItem { Label = "Utilities" });
        // The chart button's parameter is built from the segment label as "Category:Label".
        Assert.Equal("Category:Utilities", button.CommandParameter);
        button.Command.Execute(button.CommandParameter);
        await Until(() => tracker.OverlayViewModel is BillDetailViewModel, () => tracker.StatusMessage);
        var files = await HubWorld.ExportAllAsync(tracker.OverlayViewModel!);
        // The export shows the edited amount, not the template's 55.
        Assert.Contains("61.5", await File.ReadAllTextAsync(files[0]));
    }

    [Fact]
    public async Task A_customer_added_in_the_manager_is_invoiced_and_the_receivables_detail_exports_it()
    {
        var dashboard = new ARDashboardViewModel(_company);
        dashboard.OpenCustomerManagerCommand.Execute(null);
        var customers = Assert.IsType<CustomerManagerViewModel>(dashboard.OverlayPanelViewModel);
        customers.NewName = "Bella Salon";
        customers.NewEmail = "ap@bella.test";
        customers.AddCommand.Execute(null);
        // The status message is the sign the save finished; the saved customer is then read back
        // through the service.
        await Until(() => customers.StatusMessage == "Customer added.", () => customers.StatusMessage);
        Assert.Contains(await new ARAggregationService(_factory).GetCustomersAsync(_company.Id), c => c.Name == "Bella Salon" && c.Email == "ap@bella.test");
        customers.CloseCommand.Execute(null);

        dashboard.OpenAddInvoiceCommand.Execute(null);
        var invoice = Assert.IsType<AddInvoiceViewModel>(dashboard.OverlayPanelViewModel);
        await Until(() => invoice.Customers.Contains("Bella Salon"), () => invoice.StatusMessage);
        invoice.Customer = "Bella Salon";
        invoice.DueDate = DateTime.Today;
        invoice.LineItems[0].Rate = 180m;
        invoice.SaveCommand.Execute(null);
        await Until(() => dashboard.DetailRows.Any(r => r.Customer == "Bella Salon"), () => invoice.StatusMessage);

        // With no parameter, the detail opens with every receivable.
        dashboard.OpenDetailCommand.Execute(null);
        await Until(() => dashboard.OverlayPanelViewModel is ARDetailViewModel, () => dashboard.StatusMessage);
        var files = await HubWorld.ExportAllAsync(dashboard.OverlayPanelViewModel!);
        Assert.Contains("Bella Salon", await File.ReadAllTextAsync(files[0]));
    }

    [Fact]
    public async Task The_net_income_detail_exports_income_and_expenses()
    {
        await new IncomeAggregationService(_factory).AddManualIncomeAsync(_company.Id, new IncomeTransaction { TransactionDate = DateTime.Today, Amount = 2000m, Description = "Services" });
        await new ExpenseLedgerService(_factory).AddEntryAsync(_company.Id, new ExpenseEntry { ExpenseDate = DateTime.Today, Vendor = "Landlord", Category = "Rent", Amount = 900m, PaymentMethod = "ACH", StoreLocation = "Main" });
        var dashboard = new NetIncomeDashboardViewModel(_company);

        dashboard.OpenDetailCommand.Execute(null);
        await Until(() => dashboard.OverlayViewModel is NetIncomeDetailViewModel, () => "no net income detail");
        var detail = (NetIncomeDetailViewModel)dashboard.OverlayViewModel!;
        // One income line and one expense line, both dated today.
        Assert.Equal((1, 1), (detail.IncomeRowCount, detail.ExpenseRowCount));
        var files = await HubWorld.ExportAllAsync(detail);
        Assert.Contains("Rent", await File.ReadAllTextAsync(files[0]));
    }
}

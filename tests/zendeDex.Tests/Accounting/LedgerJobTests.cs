using zendeDex.Database;
using zendeDex.Models.Bills;
using zendeDex.Models.Expenses;
using zendeDex.Models.Income;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Accounting;

[Collection("Home")]
public class LedgerJobTests : TempHome
{
    private readonly Guid _companyId = Guid.NewGuid();
    private readonly CompanyDbContextFactory _factory = new();

    [Fact]
    public async Task A_bill_paid_in_part_shows_its_balance_and_stays_partially_paid_after_due()
    {
        var bills = new BillLedgerService(_factory);
        // The bill fell due 10 days ago.
        var bill = new BillEntry { Vendor = "Landlord", Category = "Rent", StoreLocation = "Main", BillDate = DateTime.Today.AddDays(-40), DueDate = DateTime.Today.AddDays(-10), Amount = 1000m };
        await bills.UpsertBillAsync(_companyId, bill);
        await bills.RecordPaymentAsync(_companyId, bill.Id, new BillPaymentEntry { PaymentDate = DateTime.Today, AmountPaid = 400m, PaymentMethod = "ACH" });

        var rows = await bills.GetLedgerRowsAsync(_companyId, new BillFilter { StartDate = DateTime.Today.AddDays(-60), EndDate = DateTime.Today });

        var row = Assert.Single(rows);
        // 1000 - 400 = 600 left. The status stays PartiallyPaid even though the due date has
        // passed.
        Assert.Equal(600m, row.BalanceRemaining);
        Assert.Equal(BillStatus.PartiallyPaid, row.Status);
        Assert.Contains("Landlord", (await bills.GetFilterOptionsAsync(_companyId)).Vendors);
    }

    [Theory]
    [InlineData(RecurringFrequency.Weekly, 7)]
    [InlineData(RecurringFrequency.Monthly, 31)]
    public async Task A_due_recurring_template_bills_once_and_moves_past_today(RecurringFrequency frequency, int daysBack)
    {
        var bills = new BillLedgerService(_factory);
        await bills.UpsertRecurringAsync(_companyId, new RecurringBillEntry
        {
            Vendor = "Water Co", Category = "Utilities", StoreLocation = "Main", Amount = 55m,
            Frequency = frequency, NextDueDate = DateTime.Today.AddDays(-daysBack), IsActive = true, CreatedAt = DateTime.UtcNow
        });
        // A two-year window, so whatever bill the template produces falls inside it.
        var filter = new BillFilter { StartDate = DateTime.Today.AddYears(-1), EndDate = DateTime.Today.AddYears(1) };

        // The ledger is read twice. The second read must not bill the template again.
        await bills.GetLedgerRowsAsync(_companyId, filter);
        var rows = await bills.GetLedgerRowsAsync(_companyId, filter);

        Assert.Single(rows);
        // Only one bill appears, yet the template's next date has moved past today.
        Assert.True((await bills.GetRecurringAsync(_companyId)).Single().NextDueDate > DateTime.Today);
    }

    [Fact]
    public async Task Expenses_and_manual_income_feed_the_expense_dashboard_and_its_csv_export()
    {
        var ledger = new ExpenseLedgerService(_factory);
        var income = new IncomeAggregationService(_factory);
        var expenses = new ExpenseAggregationService(ledger, income);
        await ledger.AddEntryAsync(_companyId, new ExpenseEntry { ExpenseDate = DateTime.Today.AddDays(-2), Vendor = "Office Depot", Category = "Supplies", Amount = 120m, PaymentMethod = "Card", StoreLocation = "Main" });
        await ledger.AddEntryAsync(_companyId, new ExpenseEntry { ExpenseDate = DateTime.Today, Vendor = "Landlord", Category = "Rent", Amount = 900m, PaymentMethod = "ACH", StoreLocation = "Main" });
        await income.AddManualIncomeAsync(_companyId, new IncomeTransaction { TransactionDate = DateTime.Today, Amount = 2000m });

        var filter = new ExpenseFilter { StartDate = DateTime.Today.AddDays(-7), EndDate = DateTime.Today };
        var data = await expenses.GetDashboardAsync(_companyId, filter);

        // 120 + 900 = 1020 in expenses, and Rent is the largest. Net income is 2000 - 1020 = 980.
        Assert.Equal(1020m, data.Summary.TotalExpenses);
        Assert.Equal("Rent", data.Summary.LargestCategory);
        Assert.Equal(980m, data.Summary.NetIncome);
        // The last row's running balance holds both expenses as negatives: -120 - 900 = -1020.
        Assert.Equal(-1020m, data.LedgerRows[^1].RunningBalance);
        var path = await new ExpenseExportService().ExportCsvAsync(data.LedgerRows, "Expense_Detail");
        Assert.Contains("Office Depot", await File.ReadAllTextAsync(path));
    }
}

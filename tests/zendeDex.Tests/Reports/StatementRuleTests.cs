using zendeDex.Database;
using zendeDex.Models.Bills;
using zendeDex.Models.Expenses;
using zendeDex.Models.Income;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Services.Reports;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Reports;

[Collection("Home")]
public class StatementRuleTests : TempHome
{
    private readonly Guid _companyId = Guid.NewGuid();
    private readonly CompanyDbContextFactory _factory = new();

    /// <summary>
    /// BillDate sits 30 days before the due date. A negative daysPastDue gives a bill not yet due.
    /// </summary>
    private Task AddBillAsync(BillLedgerService bills, string vendor, int daysPastDue, decimal amount) =>
        bills.UpsertBillAsync(_companyId, new BillEntry
        {
            Vendor = vendor, Category = "Supplies", StoreLocation = "Main",
            BillDate = DateTime.Today.AddDays(-daysPastDue - 30), DueDate = DateTime.Today.AddDays(-daysPastDue), Amount = amount
        });

    [Fact]
    public async Task Ap_aging_buckets_close_at_30_60_90_days_past_due_and_only_past_due_counts_as_overdue()
    {
        var bills = new BillLedgerService(_factory);
        // Days past due -> amount; -5 is not yet due.
        foreach (var (days, amount) in new[] { (-5, 1m), (30, 2m), (31, 4m), (60, 8m), (61, 16m), (90, 32m), (91, 64m) })
            await AddBillAsync(bills, "Vendor" + days, days, amount);
        // This bill is fully paid below, so it must appear in no bucket and no vendor row.
        await AddBillAsync(bills, "Paid", 10, 100m);
        var paid = (await bills.GetLedgerRowsAsync(_companyId, new BillFilter { StartDate = DateTime.Today.AddYears(-1), EndDate = DateTime.Today.AddYears(1) }))
            .Single(x => x.Vendor == "Paid");
        await bills.RecordPaymentAsync(_companyId, paid.BillId, new BillPaymentEntry { PaymentDate = DateTime.Today, AmountPaid = 100m, PaymentMethod = "ACH" });

        var report = await new APAgingService(_factory).GetReportAsync(_companyId,
            new APAgingFilter { StartDate = DateTime.Today.AddYears(-1), EndDate = DateTime.Today.AddYears(1) });

        var buckets = report.BucketSummaries.ToDictionary(x => x.BucketLabel);
        // The current bucket holds the not-yet-due 1 and the 30-day 2, so day 30 still closes this
        // bucket.
        Assert.Equal((3m, 2), (buckets["Current (0-30)"].TotalBalance, buckets["Current (0-30)"].BillCount));
        // 31-60 is 4 + 8 and 61-90 is 16 + 32. 90+ holds only the 91-day 64.
        Assert.Equal((12m, 2), (buckets["31-60"].TotalBalance, buckets["31-60"].BillCount));
        Assert.Equal((48m, 2), (buckets["61-90"].TotalBalance, buckets["61-90"].BillCount));
        Assert.Equal((64m, 1), (buckets["90+"].TotalBalance, buckets["90+"].BillCount));
        // The open bills total 1 + 2 + 4 + 8 + 16 + 32 + 64 = 127. Overdue drops the not-yet-due
        // 1, leaving 126.
        Assert.Equal(127m, report.Summary.TotalOutstandingAp);
        Assert.Equal(126m, report.Summary.TotalOverdue);
        Assert.Equal(64m, report.Summary.BillsOver90Days);
        // (0 + 30 + 31 + 60 + 61 + 90 + 91) / 7
        Assert.Equal(51.86m, report.Summary.AverageDaysOutstanding);
        Assert.DoesNotContain(report.VendorRows, x => x.Vendor == "Paid");
    }

    [Theory]
    [InlineData(true, 500, 1000, 50)]
    [InlineData(false, 300, 1200, 60)]
    public async Task Profit_and_loss_takes_bills_at_full_amount_and_leaves_unpaid_ones_out_on_request(
        bool includeUnpaid, decimal totalBills, decimal netProfit, decimal marginPercent)
    {
        var income = new IncomeAggregationService(_factory);
        // Income of 2,000 and an expense of 500 give operating income of 1,500 in both cases.
        await income.AddManualIncomeAsync(_companyId, new IncomeTransaction { TransactionDate = DateTime.Today, Amount = 2000m });
        await new ExpenseLedgerService(_factory).AddEntryAsync(_companyId, new ExpenseEntry
        {
            ExpenseDate = DateTime.Today, Vendor = "Landlord", Category = "Rent", Amount = 500m, PaymentMethod = "ACH", StoreLocation = "Main"
        });
        var bills = new BillLedgerService(_factory);
        var range = new BillFilter { StartDate = DateTime.Today.AddDays(-30), EndDate = DateTime.Today.AddDays(30) };
        // Power Co is paid in full, while Water Co's 200 stays unpaid.
        await bills.UpsertBillAsync(_companyId, new BillEntry { Vendor = "Power Co", Category = "Utilities", StoreLocation = "Main", BillDate = DateTime.Today.AddDays(-5), DueDate = DateTime.Today, Amount = 300m });
        var power = (await bills.GetLedgerRowsAsync(_companyId, range)).Single();
        await bills.RecordPaymentAsync(_companyId, power.BillId, new BillPaymentEntry { PaymentDate = DateTime.Today, AmountPaid = 300m, PaymentMethod = "ACH" });
        await bills.UpsertBillAsync(_companyId, new BillEntry { Vendor = "Water Co", Category = "Utilities", StoreLocation = "Main", BillDate = DateTime.Today, DueDate = DateTime.Today.AddDays(5), Amount = 200m });

        var statement = await new ProfitAndLossService(_factory).GetStatementAsync(_companyId, new ProfitAndLossFilter
        {
            StartDate = DateTime.Today.AddDays(-30), EndDate = DateTime.Today.AddDays(30), IncludeUnpaidBills = includeUnpaid
        });

        Assert.Equal(2000m, statement.Summary.TotalIncome);
        Assert.Equal(500m, statement.Summary.TotalExpenses);
        Assert.Equal(1500m, statement.Summary.OperatingIncome);
        // With unpaid bills: 300 + 200 = 500, net 1,000, margin 1,000 / 2,000 = 50%. Without them:
        // 300, net 1,200, 60%.
        Assert.Equal(totalBills, statement.Summary.TotalBills);
        Assert.Equal(netProfit, statement.Summary.NetProfit);
        Assert.Equal(marginPercent, statement.Summary.NetMarginPercent);
        Assert.Equal(totalBills, statement.Sections.Single(x => x.SectionName.StartsWith("Bills")).Subtotal);
    }

    [Fact]
    public async Task Cashflow_counts_investing_and_financing_rows_once_in_the_period_and_in_the_opening_balance()
    {
        var income = new IncomeAggregationService(_factory);
        var expenses = new ExpenseLedgerService(_factory);
        // The same activity 40 days ago (before the range) and today: sales 2,000 and loan proceeds
        // 1,000 in; rent 500, an equipment purchase 800 and an owner draw 300 out.
        foreach (var day in new[] { DateTime.Today.AddDays(-40), DateTime.Today })
        {
            await income.AddManualIncomeAsync(_companyId, new IncomeTransaction { TransactionDate = day, Category = "Sales", Amount = 2000m });
            await income.AddManualIncomeAsync(_companyId, new IncomeTransaction { TransactionDate = day, Category = "Loan proceeds", Amount = 1000m });
            foreach (var (category, amount) in new[] { ("Rent", 500m), ("Equipment", 800m), ("Owner draw", 300m) })
            {
                await expenses.AddEntryAsync(_companyId, new ExpenseEntry
                {
                    ExpenseDate = day, Vendor = "Vendor", Category = category, Amount = amount, PaymentMethod = "ACH", StoreLocation = "Main"
                });
            }
        }

        var statement = await new CashflowAggregationService(_factory).GetStatementAsync(_companyId, new CashflowFilter
        {
            StartDate = DateTime.Today.AddDays(-30), EndDate = DateTime.Today
        });

        var summary = statement.Summary;
        // Each day gives operating 2,000 sales minus 500 rent = 1,500, investing minus 800
        // equipment, and financing 1,000 loan minus 300 draw = 700.
        Assert.Equal((1500m, -800m, 700m), (summary.NetOperatingCashflow, summary.NetInvestingCashflow, summary.NetFinancingCashflow));
        // The range nets 1,400. The identical day 40 days back sets the opening balance at 1,400,
        // so the period ends at 2,800. Counting either row twice would change these.
        Assert.Equal((1400m, 1400m, 2800m), (summary.TotalNetCashflow, summary.BeginningCashBalance, summary.EndingCashBalance));
    }
}

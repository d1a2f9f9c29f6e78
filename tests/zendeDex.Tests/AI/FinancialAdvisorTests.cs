using zendeDex.Database;
using zendeDex.Models.Expenses;
using zendeDex.Models.Income;
using zendeDex.Services.AI;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.AI;

namespace zendeDex.Tests.AI;

[Collection("Home")]
public class FinancialAdvisorTests : TempHome
{
    /// <summary>
    /// Every thread counts as the main thread, so the view model's commands and updates run inline.
    /// </summary>
    static FinancialAdvisorTests() => InlineMainThread.Use();

    [Fact]
    public async Task Advisor_compares_the_period_with_the_one_before_and_exports_the_high_alerts()
    {
        var companyId = Guid.NewGuid();
        var factory = new CompanyDbContextFactory();
        var income = new IncomeAggregationService(factory);
        // February is the prior period for the March range asked below: 2000 before, 1000 now.
        await income.AddManualIncomeAsync(companyId, new IncomeTransaction { TransactionDate = new DateTime(2026, 2, 10), Amount = 2000m });
        await income.AddManualIncomeAsync(companyId, new IncomeTransaction { TransactionDate = new DateTime(2026, 3, 10), Amount = 1000m });
        await new ExpenseLedgerService(factory).AddEntryAsync(companyId, new ExpenseEntry
        {
            ExpenseDate = new DateTime(2026, 3, 12), Vendor = "Landlord", Category = "Rent", Amount = 900m, PaymentMethod = "ACH", StoreLocation = "Main"
        });

        var vm = new FinancialAdvisorViewModel(companyId, "Acme Salon", new FinancialAdvisorService(factory), new FinancialAdvisorExportService(), () => { },
            new DateTime(2026, 3, 1), new DateTime(2026, 3, 31));
        // The view model loads on construction. This polls for up to 30 s; the exact status assert
        // after it catches a timeout.
        for (var i = 0; i < 1500 && !vm.StatusMessage.StartsWith("Advisor updated"); i++)
            await Task.Delay(20);

        Assert.Equal("Advisor updated for 2026-03-01 to 2026-03-31.", vm.StatusMessage);
        var contraction = Assert.Single(vm.AlertCards, x => x.Title == "Income contraction");
        // (1000 − 2000) / 2000 = −50.00%. The text keeps the minus sign even after "down".
        Assert.Equal("Income is down -50.00% versus prior period.", contraction.Description);
        Assert.Equal("HIGH", contraction.SeverityLabel);
        // Only the presence of the budget alert is checked, not its wording.
        Assert.Contains(vm.AlertCards, x => x.Title == "Expense budget breach");

        // "High" opens a detail limited to alerts of high severity, as the next assert checks.
        vm.OpenDetailCommand.Execute("High");
        var detail = Assert.IsType<FinancialAdvisorDetailViewModel>(vm.DetailOverlayViewModel);
        Assert.All(detail.Alerts, x => Assert.Equal(FinancialAdvisorSeverity.High, x.Severity));
        detail.ExportCsvCommand.Execute(null);
        for (var i = 0; i < 1500 && !detail.StatusMessage.StartsWith("CSV"); i++)
            await Task.Delay(20);
        // The status reads "CSV exported to {path}.": the slice drops the prefix and the final
        // character to get the path.
        var csv = await File.ReadAllTextAsync(detail.StatusMessage["CSV exported to ".Length..^1]);
        Assert.Contains("Financial Advisor Report,\"Acme Salon\"", csv);
        Assert.Contains("\"Income contraction\"", csv);

        detail.CloseCommand.Execute(null);
        Assert.False(vm.HasDetailOverlay);
    }

    [Fact]
    public async Task Advisor_counts_store_names_typed_in_another_case_as_one_store()
    {
        var companyId = Guid.NewGuid();
        var factory = new CompanyDbContextFactory();
        var income = new IncomeAggregationService(factory);
        var expenses = new ExpenseLedgerService(factory);
        // The same store is typed in two casings, each with its own income and rent.
        foreach (var (name, amount) in new[] { ("North", 1000m), ("north", 500m) })
        {
            await income.AddManualIncomeAsync(companyId, new IncomeTransaction { TransactionDate = new DateTime(2026, 3, 10), Amount = amount, Store = name });
            await expenses.AddEntryAsync(companyId, new ExpenseEntry
            {
                ExpenseDate = new DateTime(2026, 3, 12), Vendor = "Landlord", Category = "Rent", Amount = amount / 5m, PaymentMethod = "ACH", StoreLocation = name
            });
        }

        var vm = new FinancialAdvisorViewModel(companyId, "Acme Salon", new FinancialAdvisorService(factory), new FinancialAdvisorExportService(), () => { },
            new DateTime(2026, 3, 1), new DateTime(2026, 3, 31));
        for (var i = 0; i < 1500 && !vm.StatusMessage.StartsWith("Advisor updated") && !vm.StatusMessage.StartsWith("Unable"); i++)
            await Task.Delay(20);

        Assert.Equal("Advisor updated for 2026-03-01 to 2026-03-31.", vm.StatusMessage);
        var store = Assert.Single(vm.StoreInsights);
        // Counted as one store, "North": income 1000 + 500 = 1500 minus rent 200 + 100 = 300 gives
        // 1200.
        Assert.Equal(("North", 1200m), (store.StoreName, store.Profitability));
    }
}

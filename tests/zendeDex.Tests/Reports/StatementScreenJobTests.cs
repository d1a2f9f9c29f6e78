using Microsoft.Maui.Controls;
using zendeDex.Models.Bills;
using zendeDex.Models.Expenses;
using zendeDex.Models.Income;
using zendeDex.Services;
using zendeDex.Services.Bills;
using zendeDex.Services.Expenses;
using zendeDex.Services.Income;
using zendeDex.Services.Reports;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Reports;
using zendeDex.Views.Maui.Modules.Reports;

namespace zendeDex.Tests.Reports;

[Collection("Home")]
public class StatementScreenJobTests : TempHome
{
    // A main thread that runs everything inline, and the program's App for the styles the views look up.
    static StatementScreenJobTests()
    {
        typeof(Microsoft.Maui.ApplicationModel.MainThread)
            .GetMethod("SetCustomImplementation", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(null, [new Func<bool>(() => true), new Action<Action>(action => action())]);
        Application.Current ??= new App(new Microsoft.Extensions.DependencyInjection.ServiceCollection().BuildServiceProvider());
    }

    /// <summary>Income 500.00, a 120.00 expense and a paid 80.00 bill, all ten days ago.</summary>
    private static async Task<ReportWorld> CompanyWithBooksAsync()
    {
        var world = new ReportWorld();
        var day = DateTime.Today.AddDays(-10);
        await new IncomeAggregationService(world.CompanyDb).AddManualIncomeAsync(world.CompanyId,
            new IncomeTransaction { CompanyId = world.CompanyId, TransactionDate = day, Amount = 500m, Description = "Cuts" });
        await new ExpenseLedgerService(world.CompanyDb).AddEntryAsync(world.CompanyId,
            new ExpenseEntry { CompanyId = world.CompanyId, ExpenseDate = day, Amount = 120m, Category = "Supplies", Vendor = "Sally", StoreLocation = "Main", PaymentMethod = "Card" });
        await new BillLedgerService(world.CompanyDb).UpsertBillAsync(world.CompanyId,
            new BillEntry { BillDate = day, DueDate = day.AddDays(5), Amount = 80m, AmountPaid = 80m, Status = BillStatus.Paid, Category = "Utilities", Vendor = "Power Co", StoreLocation = "Main" });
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

    internal static async Task Until(Func<bool> condition, Func<string> status)
    {
        for (var i = 0; i < 600 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition(), status());
    }
}

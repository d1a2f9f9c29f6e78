using zendeDex.Services;
using zendeDex.Services.Analytics;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Reports;

namespace zendeDex.Tests.Reports;

/// <summary>
/// The "Home" collection keeps these tests from running in parallel with other tests that change
/// HOME.
/// </summary>
[Collection("Home")]
public class LaborCostAnalyticsJobTests : TempHome
{
    [Fact]
    public async Task The_dashboard_totals_the_last_30_days_of_paychecks_and_exports_them_as_csv()
    {
        // No platform here: as the console host does, MAUI is given a main thread (here: every thread, run inline).
        InlineMainThread.Use();
        var world = new ReportWorld();
        await world.PostPaycheckAsync(DateTime.Today.AddDays(-3), Guid.NewGuid());
        var vm = new LaborCostAnalyticsDashboardViewModel(world.CompanyId, world.Company, new EmployeeService(world.CompanyDb),
            new LaborCostAnalyticsService(world.CompanyDb, world.App));

        // The totals load in the background after construction, so poll until the status reports
        // them.
        await Until(() => vm.StatusMessage.StartsWith("Labor cost"), () => vm.StatusMessage);
        Assert.Equal(1000m, vm.WagesCost);
        Assert.Contains(vm.EmployeeOptions, x => x.Label == "Pat Lee");

        vm.ExportCsvCommand.Execute(null);
        await Until(() => vm.StatusMessage.StartsWith("Exported to"), () => vm.StatusMessage);
        // The status ends with the exported file's path. csv[1] is the first row after the header.
        var csv = await File.ReadAllLinesAsync(vm.StatusMessage["Exported to ".Length..]);
        Assert.StartsWith("Total,All,1000.00", csv[1]);
    }

    private static async Task Until(Func<bool> condition, Func<string> status)
    {
        // 600 tries 50 ms apart allow about 30 seconds, then fail and show the last status.
        for (var i = 0; i < 600 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition(), status());
    }
}

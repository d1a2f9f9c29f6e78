using zendeDex.Services;
using zendeDex.Services.Payroll;
using zendeDex.Services.Reports;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Reports;

namespace zendeDex.Tests.Reports;

[Collection("Home")]
public class ReportsHubJobTests : TempHome
{
    /// <summary>
    /// MAUI gets a main thread (every thread, run inline), set once for the class.
    /// </summary>
    static ReportsHubJobTests() => InlineMainThread.Use();

    [Fact]
    public async Task The_hub_opens_the_report_center_which_opens_the_profit_and_loss_statement_in_its_slot()
    {
        var world = new ReportWorld();
        var employees = new EmployeeService(world.CompanyDb);
        // The services the report center path uses; the hub's other panels are not opened here.
        object[] given = [world.CompanyId, world.Companies, employees, new PaycheckService(world.CompanyDb), new SettingsService(),
            new PdfExportService(new MauiPrintService()), new PayrollBatchService(world.CompanyDb, employees, companyService: world.Companies), world.Company];
        // The hub is built by reflection. Each constructor parameter takes the first given object
        // of a matching type, or null when none matches, so panels not opened here get null.
        var constructor = typeof(ReportsHomeViewModel).GetConstructors().Single();
        var hub = (ReportsHomeViewModel)constructor.Invoke(constructor.GetParameters()
            .Select(p => given.FirstOrDefault(p.ParameterType.IsInstanceOfType)).ToArray());

        hub.ShowReportCenterCommand.Execute(null);
        // 44 cards means the center has finished loading its catalog.
        await StatementScreenJobTests.Until(() => hub.CurrentReport is ReportCenterViewModel { Cards.Count: 44 }, () => hub.CurrentReport?.ToString() ?? "");
        var center = (ReportCenterViewModel)hub.CurrentReport!;
        Assert.True(hub.HasOpenReport);

        center.Cards.Single(c => c.Definition.Key == "profit-loss-statement").GenerateReportCommand.Execute(null);
        await StatementScreenJobTests.Until(() => hub.CurrentReport is ProfitAndLossReportViewModel, () => center.StatusMessage);
        ((ProfitAndLossReportViewModel)hub.CurrentReport!).BackCommand.Execute(null);
        // Back returns to the same center instance, not a new one.
        Assert.Same(center, hub.CurrentReport);
    }
}

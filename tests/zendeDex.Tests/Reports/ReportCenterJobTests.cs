using zendeDex.Services;
using zendeDex.Services.Payroll;
using zendeDex.Services.Reports;
using zendeDex.Services.Ui;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Reports;

namespace zendeDex.Tests.Reports;

[Collection("Home")]
public class ReportCenterJobTests : TempHome
{
    // No platform here: as the console host does, MAUI is given a main thread (every thread, run inline).
    static ReportCenterJobTests() => InlineMainThread.Use();

    [Fact]
    public async Task A_payroll_card_generates_its_table_into_the_viewer_which_exports_it_as_csv()
    {
        var world = new ReportWorld();
        await world.PostPaycheckAsync(DateTime.Today.AddDays(-3), Guid.NewGuid());
        var data = new ReportDataService(world.CompanyDb, world.App, world.Companies);
        var employees = new EmployeeService(world.CompanyDb);
        object? opened = null;
        // The navigation callback captures whichever view model the center opens. The test waits
        // until that is a report viewer.
        var center = new ReportCenterViewModel(world.CompanyId, data, new ReportEngine(data), new ExportService(), vm => opened = vm, _ => { },
            new PaycheckService(world.CompanyDb), world.Companies, employees, new PdfExportService(new MauiPrintService()), new SettingsService(),
            new PayrollBatchService(world.CompanyDb, employees, companyService: world.Companies), () => { });
        // The cards load in the background. 44 is the full catalog, and 4 of those cards are under
        // Payroll.
        await Until(() => center.Cards.Count == 44, () => center.StatusMessage);

        center.SelectedCategory = ReportCategory.Payroll;
        Assert.Equal(4, center.VisibleCards.Count);
        var card = center.VisibleCards.Single(c => c.Definition.Key == "payroll-summary");
        // "All" covers every store, so the one paycheck is included whatever the default store is.
        card.SelectedStore = "All";
        card.GenerateReportCommand.Execute(null);
        await Until(() => opened is ReportViewerViewModel, () => center.StatusMessage);

        var viewer = (ReportViewerViewModel)opened!;
        Assert.Equal("Acme Salon", viewer.CompanyName);
        Assert.Equal("Styling", Assert.Single(viewer.PageRows).Display["Department"]);
        viewer.ExportCsvCommand.Execute(null);
        await Until(() => viewer.StatusMessage.StartsWith("CSV exported: "), () => viewer.StatusMessage);
        // The status ends with the path of the written file.
        Assert.Contains("Styling", File.ReadAllText(viewer.StatusMessage["CSV exported: ".Length..]));
    }

    private static async Task Until(Func<bool> condition, Func<string> status)
    {
        for (var i = 0; i < 600 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition(), status());
    }
}

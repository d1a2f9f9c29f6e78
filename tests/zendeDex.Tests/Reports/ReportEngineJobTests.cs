using zendeDex.Services.Reports;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Reports;

[Collection("Home")]
public class ReportEngineJobTests : TempHome
{
    [Fact]
    public async Task Every_report_center_definition_builds_its_table_from_the_company_and_exports_csv()
    {
        var world = new ReportWorld();
        await world.PostPaycheckAsync(DateTime.Today.AddDays(-3), Guid.NewGuid());
        var engine = new ReportEngine(new ReportDataService(world.CompanyDb, world.App, world.Companies));
        // A month back covers the paycheck posted three days ago.
        var filter = new ReportFilter { StartDate = DateTime.Today.AddMonths(-1), EndDate = DateTime.Today };

        var tables = new Dictionary<string, ReportDataTable>();
        foreach (var definition in engine.GetDefinitions())
        {
            var table = await engine.GenerateAsync(world.CompanyId, definition.Key, filter);
            // A key the engine doesn't know yields "Unknown report", so this shows every listed
            // key is handled.
            Assert.NotEqual("Unknown report", table.ReportTitle);
            Assert.NotEmpty(table.Columns);
            tables[definition.Key] = table;
        }

        var summary = Assert.Single(tables["payroll-summary"].Rows);
        Assert.Equal("Styling", summary["Department"]);
        // Values are formatted with the current culture, so the expected text is formatted the
        // same way.
        Assert.Equal(1000m.ToString("N2"), summary["GrossPay"]);
        // 216.50 is 100 federal, 40 state, 62 Social Security and 14.50 Medicare.
        Assert.Equal(216.5m.ToString("N2"), summary["TaxTotal"]);
        // Only the last four digits of 123-45-6789 survive the mask.
        Assert.Equal("***-**-6789", Assert.Single(tables["payroll-detail"].Rows)["Employee SSN (Masked)"]);
        Assert.Equal("Pat Lee", Assert.Single(tables["employee-taxes"].Rows)["Employee"]);

        var path = await new ExportService().ExportCsvAsync(tables["payroll-summary"], Path.Combine(Home, "summary.csv"));
        var lines = await File.ReadAllLinesAsync(path);
        Assert.Equal(string.Join(",", tables["payroll-summary"].Columns), lines[0]);
        Assert.Contains("Styling", lines[1]);
    }
}

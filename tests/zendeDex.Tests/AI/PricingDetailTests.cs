using Microsoft.Extensions.DependencyInjection;
using zendeDex.Models.Income;
using zendeDex.Services.Income;
using zendeDex.Tests.Backup;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.AI;
using zendeDex.ViewModels.Reports;
using static zendeDex.Tests.Company.AccountJobTests;

namespace zendeDex.Tests.AI;

[Collection("Home")]
public class PricingDetailTests : TempHome, IDisposable
{
    /// <summary>
    /// Stops the program that ProgramWindow.Start launched, then runs the base cleanup.
    /// </summary>
    void IDisposable.Dispose()
    {
        ProgramWindow.Stop();
        Dispose();
    }

    [Fact]
    public async Task The_pricing_card_of_the_report_center_opens_a_recommendations_detail_that_exports_it_as_csv()
    {
        var services = ProgramWindow.Start();
        var company = await services.GetRequiredService<zendeDex.Services.ICompanyService>().AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme Salon", EIN = "12-3456789" });
        var income = new IncomeAggregationService(new zendeDex.Database.CompanyDbContextFactory());
        // Sales are dated relative to today, so the result does not depend on the day the test
        // runs.
        foreach (var (days, amount) in new[] { (25, 40m), (18, 42m), (11, 45m), (4, 48m) })
            await income.AddManualIncomeAsync(company.Id, new IncomeTransaction
            {
                TransactionDate = DateTime.Today.AddDays(-days), Amount = amount, IncomeType = "Gel Manicure", Category = "Nails", Store = "Main"
            });

        var hub = await ProgramWindow.OpenModuleAsync<ReportsHomeViewModel>(services, company.Id, "Report");
        hub.ShowReportCenterCommand.Execute(null);
        // The report center fills its cards asynchronously. It waits for them before picking the
        // pricing card.
        await Until(() => hub.CurrentReport is ReportCenterViewModel { Cards.Count: > 0 }, () => hub.CurrentReport?.ToString() ?? "");
        ((ReportCenterViewModel)hub.CurrentReport!).Cards.Single(c => c.Definition.Key == "ai-pricing-optimization").GenerateReportCommand.Execute(null);
        // One item sold gives exactly one recommendation.
        await Until(() => hub.CurrentReport is PricingOptimizationViewModel { Recommendations.Count: 1 }, () => hub.CurrentReport?.ToString() ?? "");
        var pricing = (PricingOptimizationViewModel)hub.CurrentReport!;

        // One second back, so a file stamped within the same second still counts as new.
        var started = DateTime.Now.AddSeconds(-1);
        pricing.OpenDetailCommand.Execute(pricing.Recommendations[0]);
        await Until(() => pricing.OverlayViewModel is PricingDetailViewModel, () => pricing.StatusMessage);
        var detail = (PricingDetailViewModel)pricing.OverlayViewModel!;
        Assert.Equal("Gel Manicure", detail.Recommendation.ItemName);
        Assert.NotEmpty(detail.DemandCurve);
        detail.ExportCsvCommand.Execute(null);
        // The detail then opens the file with the desktop's handler (Process.Start), which a machine without a desktop lacks.
        await Until(() => detail.StatusMessage.StartsWith("CSV export"), () => detail.StatusMessage);

        // The newest matching file written since the start is this export. Older exports in the
        // temp folder are skipped.
        var csv = new DirectoryInfo(Path.GetTempPath()).GetFiles("pricing-optimization-*.csv").Where(f => f.LastWriteTime >= started).OrderBy(f => f.LastWriteTime).Last();
        // A row begins with item, category and store.
        Assert.Contains("Gel Manicure,Nails,Main,", await File.ReadAllTextAsync(csv.FullName));
        detail.CloseCommand.Execute(null);
        Assert.Null(pricing.OverlayViewModel);
    }
}

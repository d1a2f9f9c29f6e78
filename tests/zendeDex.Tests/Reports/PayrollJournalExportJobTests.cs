using zendeDex.Models.Accounting;
using zendeDex.Models.Payroll;
using zendeDex.Services.Accounting;
using zendeDex.Services.Accounting.Exports;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Reports;

[Collection("Home")]
public class PayrollJournalExportJobTests : TempHome
{
    [Fact]
    public async Task A_pay_run_exports_as_a_balanced_iif_journal_and_lands_in_the_export_history()
    {
        // The paycheck and the finalized batch share batchId, so the journal covers exactly one
        // paycheck.
        var (world, batchId, payDate) = await PostPayRunAsync();
        var builder = new PayrollJournalBuilder(world.CompanyDb, new AccountMappingService(world.App, world.Companies), world.Companies);
        var service = new PayrollJournalExportService(builder, world.App, world.Companies,
            [new DesktopIifJournalExporter(), new OnlineCsvJournalExporter(), new XeroExporter(), new WaveExporter(), new GenericCsvExporter()]);

        var path = await service.ExportAsync(world.CompanyId, batchId, AccountingBasis.Cash, "QuickBooks Desktop (IIF)", Path.Combine(Home, "journals"));

        var lines = await File.ReadAllLinesAsync(path);
        // Lines split on tabs: column 2 holds the date, 3 the account and 5 the amount.
        var trns = lines.Where(l => l.StartsWith("TRNS\t")).Select(l => l.Split('\t')).ToList();
        var spl = lines.Where(l => l.StartsWith("SPL\t")).Select(l => l.Split('\t')).ToList();
        // Gross wages, federal and state withholding, employee Social Security and Medicare; no
        // employer tax rows on cash basis.
        Assert.Equal(new[] { "1000.00", "100.00", "40.00", "76.50" }, trns.Select(x => x[5]));
        // The 76.50 row is 62.00 Social Security plus 14.50 Medicare from the posted paycheck.
        Assert.Equal("6000 Payroll Wages Expense", trns[0][3]);
        Assert.Equal("1010 Payroll Checking Account", spl[0][3]);
        // A balanced journal nets to zero across every TRNS and SPL amount.
        Assert.Equal(0m, trns.Concat(spl).Sum(x => decimal.Parse(x[5], System.Globalization.CultureInfo.InvariantCulture)));
        Assert.All(trns, x => Assert.Equal(payDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture), x[2]));

        var history = Assert.Single(await service.GetExportHistoryAsync(world.CompanyId));
        // Four TRNS entries were written, so the history records an entry count of 4.
        Assert.Equal((path, 4, "QuickBooks Desktop (IIF)"), (history.FilePath, history.EntryCount, history.ExportFormat));
        // "Sage" matches none of the five exporters given, so the export is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            service.ExportAsync(world.CompanyId, batchId, AccountingBasis.Cash, "Sage", Path.Combine(Home, "journals")));
    }

    [Fact]
    public async Task A_journal_with_a_side_mapped_to_a_blank_account_is_refused_as_unbalanced()
    {
        var (world, batchId, _) = await PostPayRunAsync();
        var mappings = new AccountMappingService(world.App, world.Companies);
        var chart = (await mappings.GetMappingsAsync(world.CompanyId)).ToList();
        var federal = chart.Single(x => x.ComponentKey == "FederalWithholdingLiability");
        (federal.AccountCode, federal.AccountName) = ("", "");
        await mappings.SaveMappingsAsync(world.CompanyId, chart);

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            new PayrollJournalBuilder(world.CompanyDb, mappings, world.Companies).BuildAsync(world.CompanyId, batchId, AccountingBasis.Cash));
        Assert.Contains("not balanced", error.Message);
    }

    private static async Task<(ReportWorld World, Guid BatchId, DateTime PayDate)> PostPayRunAsync()
    {
        var world = new ReportWorld();
        var batchId = Guid.NewGuid();
        var payDate = DateTime.Today.AddDays(-1);
        await world.PostPaycheckAsync(payDate, batchId);
        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        // This is the finalized batch matching the paycheck's batchId. Its period runs 14 days and
        // ends on the pay date.
        db.PayrollBatches.Add(new PayrollBatch
        {
            BatchId = batchId, CompanyId = world.CompanyId, PayDate = payDate, PayPeriodStart = payDate.AddDays(-13), PayPeriodEnd = payDate,
            Status = PayrollBatchStatus.Finalized, CreatedAt = DateTime.UtcNow
        });
        await db.SaveChangesAsync();
        return (world, batchId, payDate);
    }
}

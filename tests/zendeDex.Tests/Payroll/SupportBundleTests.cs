using System.Text.Json;
using zendeDex.Services;
using zendeDex.Services.Recovery;
using zendeDex.Services.StateTax;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Payroll;

/// <summary>
/// One run with one check, so each of the bundle's arrays has these as its first entry.
/// </summary>
[Collection("Home")]
public class SupportBundleTests : TempHome
{
    [Fact]
    public async Task The_support_bundle_holds_the_period_paychecks_and_is_logged()
    {
        var world = await PayrollWorld.CreateAsync();
        var check = await world.CalculatePaycheckAsync(await world.AddEmployeeAsync(), 80m, Guid.Empty);
        var batch = await world.RunAsync(check);
        var recovery = new RecoveryLogService(world.App);
        var liabilities = new PayrollLiabilityService(new ReportService(world.CompanyDb, world.Reader), world.App, world.CompanyDb,
            world.Companies, new DepositFrequencyEngine(world.CompanyDb, world.Companies), null!);
        var payments = new TaxPaymentService(world.App, new EftpsAutomationService(), new EftpsCredentialStore(), new StatePortalCredentialStore(), [new NcDorPaymentService()]);
        var ops = new PayrollSupportOpsService(world.Companies, world.CompanyDb, payments, liabilities, recovery);

        // The bundle covers March 2026.
        var path = await ops.ExportSupportBundleAsync(world.CompanyId, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31));

        using var json = JsonDocument.Parse(await File.ReadAllTextAsync(path));
        Assert.Equal(batch.BatchId, json.RootElement.GetProperty("PayrollBatches")[0].GetProperty("BatchId").GetGuid());
        Assert.Equal(check.Id, json.RootElement.GetProperty("Paychecks")[0].GetProperty("Id").GetGuid());
        // The export itself writes a recovery log entry under this action name.
        Assert.Contains(await recovery.GetRecentAsync(10), x => x.Action == "PayrollOps:support_bundle_export");
    }
}

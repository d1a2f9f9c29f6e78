using zendeDex.Models.EFile;
using zendeDex.Models.EFile.Credentials;
using zendeDex.Resources.Strings;
using zendeDex.Services.Provider;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Provider;

namespace zendeDex.Tests.Provider;

[Collection("Home")]
public class ProviderReadinessTests : TempHome
{
    /// <summary>
    /// The view model loads on its own after construction. This polls up to 600 × 20 ms = 12 s for
    /// a status message as the sign that the load finished. It returns either way, and the asserts
    /// then show a load that never ended.
    /// </summary>
    private static async Task<ProviderAdminCenterViewModel> OpenAdminCenterAsync(ProviderWorld world)
    {
        var vm = new ProviderAdminCenterViewModel(world.Company.Id, world.Platform, world.Vault, world.Settings);
        for (var i = 0; i < 600 && vm.StatusMessage.Length == 0; i++)
            await Task.Delay(20);
        return vm;
    }

    private static ProviderReadinessStatus StatusOf(ProviderAdminCenterViewModel vm, string category)
        => vm.ReadinessItems.Single(x => x.Category == category).Status;

    [Fact]
    public async Task Readiness_check_blocks_without_IRS_credentials_and_passes_MeF_and_IRIS_after_official_endpoints()
    {
        var world = await ProviderWorld.CreateAsync();
        var vm = await OpenAdminCenterAsync(world);

        await ProviderWorld.RunAsync(vm.RunReadinessCheckCommand);

        // With no IRS credentials stored, the summary is blocked and IRS MeF fails. The endpoint
        // rows only warn.
        Assert.Equal(AppResources.ProviderAdmin_ReadinessBlocked, vm.ReadinessSummary);
        Assert.Equal(ProviderReadinessStatus.Fail, StatusOf(vm, "IRS MeF"));
        Assert.Equal(ProviderReadinessStatus.Warning, StatusOf(vm, "MeF Endpoint"));
        Assert.Equal(ProviderReadinessStatus.Warning, StatusOf(vm, "IRIS"));
        Assert.Equal(ProviderReadinessStatus.Warning, StatusOf(vm, "Dwolla ACH"));
        // The IRIS OAuth row is absent until IRIS has official endpoints, which here takes the
        // restart below.
        Assert.DoesNotContain(vm.ReadinessItems, x => x.Category == "IRIS OAuth");

        await world.Vault.SaveIrsCredentialsAsync(world.Company.Id, new IrsCredentials { MeFUserId = "mefuser", TdsCertificate = [1, 2, 3] });
        vm.IrsEfin = "123456";
        vm.IrsSoftwareId = "SW001";
        await ProviderWorld.RunAsync(vm.SaveIrsIdentityCommand);
        // The environment is chosen before the endpoints are applied, so the production endpoints
        // are the ones written.
        vm.SelectedFilingEnvironment = EFileEnvironment.Production;
        await ProviderWorld.RunAsync(vm.ApplyProductionEndpointsCommand);

        Assert.Equal(ProviderReadinessStatus.Pass, StatusOf(vm, "IRS MeF"));
        Assert.Contains(IrsProductionEndpointCatalog.MeFProductionSendSubmissions, vm.FilingEndpointsSummary);
        // The endpoint is persisted in the settings, which is what the next registration reads.
        Assert.Equal(IrsProductionEndpointCatalog.MeFProductionSendSubmissions, (await world.Settings.LoadAsync()).IrsProductionEndpoint);

        // Services built at registration keep their options; the next start reads the saved endpoints.
        world.Restart();
        vm = await OpenAdminCenterAsync(world);
        Assert.Equal("123456", vm.IrsEfin);
        await ProviderWorld.RunAsync(vm.RunReadinessCheckCommand);
        Assert.Equal(ProviderReadinessStatus.Pass, StatusOf(vm, "MeF Endpoint"));
        Assert.Equal(ProviderReadinessStatus.Pass, StatusOf(vm, "IRIS"));
        // After the restart IRIS passes, and its OAuth row appears failing because no client
        // credentials are saved yet.
        Assert.Equal(ProviderReadinessStatus.Fail, StatusOf(vm, "IRIS OAuth"));

        vm.IrisClientId = "iris-client";
        vm.IrisClientSecret = "iris-secret";
        await ProviderWorld.RunAsync(vm.SaveIrisCredentialsCommand);
        await ProviderWorld.RunAsync(vm.RunReadinessCheckCommand);

        Assert.Equal(ProviderReadinessStatus.Pass, StatusOf(vm, "IRIS OAuth"));
        // The secret input is cleared once it is saved.
        Assert.Equal("", vm.IrisClientSecret);
    }
}

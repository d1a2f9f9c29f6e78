using System.Net;
using System.Net.Sockets;
using Microsoft.EntityFrameworkCore;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using zendeDex.Models.Payroll;
using zendeDex.Models.Provider;
using zendeDex.Tests.Company;
using zendeDex.ViewModels.Provider;

namespace zendeDex.Tests.Provider;

[Collection("Home")]
public class PayrollAchTests : TempHome
{
    [Fact]
    public async Task A_finalized_batch_is_previewed_provisioned_and_paid_through_the_provider()
    {
        var port = Loopback.FreePort();
        var sandbox = new zendeDex.ProviderSandbox.ProviderSandbox("key-1", "secret-1", "iris-client", "iris-secret");
        sandbox.AddFundingSource("employer-src", "Acme operating");
        sandbox.AddFundingSource("settle-src", "Provider settlement");
        await using var server = sandbox.Create(port);
        await server.StartAsync();
        var world = await ProviderWorld.CreateAsync(new ProviderPlatformOptions { DwollaApiBaseUrl = $"http://127.0.0.1:{port}" });

        var batchId = await FinalizedDirectDepositBatchAsync(world);

        var vm = new ProviderAdminCenterViewModel(world.Company.Id, world.Platform, world.Vault, world.Settings);
        // The batch list loads in the background. This waits up to 600 × 20 ms = 12 s for a batch
        // to be selected.
        for (var i = 0; i < 600 && vm.SelectedPayrollBatch is null; i++)
            await Task.Delay(20);
        vm.DwollaKey = "key-1";
        vm.DwollaSecret = "secret-1";
        vm.EmployerFundingSourceId = "employer-src";
        vm.SettlementFundingSourceId = "settle-src";
        await ProviderWorld.RunAsync(vm.SaveCredentialsCommand);

        Assert.Equal(batchId, vm.SelectedPayrollBatch!.BatchId);
        await ProviderWorld.RunAsync(vm.LoadBatchAchPreviewCommand);
        // Before provisioning, the employee has no provider funding source, so the row is listed
        // but not ready.
        Assert.Equal("Missing provider funding source ID (Dwolla sandbox).", vm.BatchAchPreviewRows.Single().Issue);
        Assert.False(vm.BatchAchPreviewRows.Single().IsReady);

        await ProviderWorld.RunAsync(vm.ProvisionBatchFundingSourcesCommand);
        var fundingSource = sandbox.FundingSources.Values.Single(x => x.CustomerId is not null);
        // The provisioned source takes the routing and account numbers from the employee's
        // direct-deposit account.
        Assert.Equal(("011000015", "123456789"), (fundingSource.RoutingNumber, fundingSource.AccountNumber));
        Assert.Equal(fundingSource.Id, vm.BatchAchPreviewRows.Single().ProviderFundingSourceId);
        Assert.True(vm.CanSubmitBatchAch);

        // Funds move in two legs: employer to settlement, then settlement to the employee, each
        // for the 812.40 net pay.
        await ProviderWorld.RunAsync(vm.SubmitBatchAchCommand, () => vm.RecentAchTransfers.Count == 2);

        // The transfers are sorted by source so that the employer leg comes first.
        var sent = sandbox.Transfers.Values.OrderBy(x => x.SourceId == "employer-src" ? 0 : 1).ToList();
        Assert.Equal(("employer-src", "settle-src", 812.40m), (sent[0].SourceId, sent[0].DestinationId, sent[0].Amount));
        Assert.Equal(("settle-src", fundingSource.Id, 812.40m), (sent[1].SourceId, sent[1].DestinationId, sent[1].Amount));
        var rows = await world.Platform.Repository.ListAchTransfersAsync(world.Company.Id, batchId);
        Assert.Equal(sent.Select(x => x.Id).Order(), rows.Select(x => x.ProviderTransferId).Order());
        Assert.All(rows, x => Assert.Equal((AchTransferStatus.Pending, "Dwolla"), (x.Status, x.ProviderName)));
        // One ACH audit event is written per transfer.
        Assert.Equal(2, (await world.Platform.Repository.ListAuditEventsAsync(world.Company.Id, null)).Count(x => x.EventType == "ACH"));
        // Once a batch has been submitted, it can't be submitted again.
        Assert.True(vm.EligiblePayrollBatches.Single().AchAlreadySubmitted);
        Assert.False(vm.CanSubmitBatchAch);
        await using (var db = world.CompanyDb.CreateDbContext(world.Company.Id))
            Assert.Equal("Submitted", (await db.PayrollBatches.SingleAsync()).AchProviderStatus);
    }

    /// <summary>A finalized batch paying Ana $812.40 by direct deposit to her approved checking account.</summary>
    private static async Task<Guid> FinalizedDirectDepositBatchAsync(ProviderWorld world)
    {
        var batchId = Guid.NewGuid();
        var employeeId = Guid.NewGuid();
        await using (var db = world.CompanyDb.CreateDbContext(world.Company.Id))
        {
            db.Employees.Add(new Employee { Id = employeeId, CompanyId = world.Company.Id, FirstName = "Ana", LastName = "Souza", FullName = "Ana Souza", Email = "ana@example.com" });
            db.PayrollBatches.Add(new PayrollBatch
            {
                BatchId = batchId, CompanyId = world.Company.Id, PayPeriodStart = new DateTime(2026, 3, 1), PayPeriodEnd = new DateTime(2026, 3, 14),
                PayDate = new DateTime(2026, 3, 18), Status = PayrollBatchStatus.Finalized, DirectDepositTotal = 812.40m, CreatedAt = DateTime.UtcNow
            });
            db.Paychecks.Add(new Paycheck
            {
                Id = Guid.NewGuid(), EmployeeId = employeeId, PayrollBatchId = batchId, PayDate = new DateTime(2026, 3, 18),
                PeriodStart = new DateTime(2026, 3, 1), PeriodEnd = new DateTime(2026, 3, 14), GrossPay = 1000m, NetPay = 812.40m, IsDirectDeposit = true
            });
            await db.SaveChangesAsync();
        }
        // The Remainder allocation sends the whole net pay to this one account.
        await world.Employees.SaveDirectDepositAccountAsync(world.Company.Id, new DirectDepositAccount
        {
            Id = Guid.NewGuid(), EmployeeId = employeeId, BankName = "First Bank", RoutingNumberEncrypted = "011000015", AccountNumberEncrypted = "123456789",
            AccountType = DirectDepositAccountType.Checking, DepositType = DepositAllocationType.Remainder, PrenoteStatus = PrenoteStatus.Approved
        });
        // The account is approved by prenote, so it is eligible for direct deposit.
        return batchId;
    }

    [Fact]
    public async Task A_submit_refused_for_a_wrong_secret_is_sent_with_the_corrected_secret()
    {
        var port = Loopback.FreePort();
        var sandbox = new zendeDex.ProviderSandbox.ProviderSandbox("key-1", "secret-1", "iris-client", "iris-secret");
        sandbox.AddFundingSource("employer-src", "Acme operating");
        await using var server = sandbox.Create(port);
        await server.StartAsync();
        var world = await ProviderWorld.CreateAsync(new ProviderPlatformOptions { DwollaApiBaseUrl = $"http://127.0.0.1:{port}" });
        await FinalizedDirectDepositBatchAsync(world);
        var vm = new ProviderAdminCenterViewModel(world.Company.Id, world.Platform, world.Vault, world.Settings);
        var screen = new zendeDex.Views.Maui.Modules.ReportsHub.ProviderAdminCenterModuleView { BindingContext = vm };
        for (var i = 0; i < 600 && vm.SelectedPayrollBatch is null; i++)
            await Task.Delay(20);
        (vm.DwollaKey, vm.DwollaSecret, vm.EmployerFundingSourceId) = ("key-1", "secret-1", "employer-src");
        await ProviderWorld.RunAsync(vm.SaveCredentialsCommand);
        await ProviderWorld.RunAsync(vm.ProvisionBatchFundingSourcesCommand);
        Assert.True(vm.CanSubmitBatchAch);

        // The wrong secret is saved before submitting, so the provider refuses the call with 401.
        vm.DwollaSecret = "wrong";
        await ProviderWorld.RunAsync(vm.SaveCredentialsCommand);
        await ProviderWorld.RunAsync(vm.SubmitBatchAchCommand, () => vm.StatusMessage.Contains("(401)"));
        vm.DwollaSecret = "secret-1";
        await ProviderWorld.RunAsync(vm.SaveCredentialsCommand);
        // After the correct secret is saved, the preview is loaded again, and submitting is
        // allowed once more.
        await ProviderWorld.RunAsync(vm.LoadBatchAchPreviewCommand);
        Assert.True(vm.CanSubmitBatchAch);
        // The submit goes through the screen's bound button, and the test waits until submitting
        // is closed off again.
        await ProviderWorld.RunAsync(ViewButtons.For(screen, vm.SubmitBatchAchCommand).Command, () => !vm.CanSubmitBatchAch);
        // Exactly one transfer exists, so the refused attempt created none.
        Assert.Equal(("employer-src", 812.40m), (sandbox.Transfers.Values.Single().SourceId, sandbox.Transfers.Values.Single().Amount));
    }
}

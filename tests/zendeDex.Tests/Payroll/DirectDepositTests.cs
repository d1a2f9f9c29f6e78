using Microsoft.EntityFrameworkCore;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using zendeDex.Services.DirectDeposit;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Payroll;

[Collection("Home")]
public class DirectDepositTests : TempHome
{
    [Fact]
    public async Task A_finalized_batch_gives_a_nacha_file_with_a_deposit_and_a_prenote()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        await world.AddApprovedAccountAsync(employee);
        var newAccount = new DirectDepositAccount
        {
            Id = Guid.NewGuid(), EmployeeId = employee.Id, BankName = "Wells", RoutingNumberEncrypted = "121000248",
            AccountNumberEncrypted = "99887766", AccountType = DirectDepositAccountType.Savings, PrenoteStatus = PrenoteStatus.NotSent
        };
        await world.Employees.SaveDirectDepositAccountAsync(world.CompanyId, newAccount);
        var check = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty, directDeposit: true);
        var batch = await world.RunAsync(check);
        var generator = new NachaFileGenerator(world.Companies, world.CompanyDb, new NachaBatchBuilder(),
            new PrenoteService(world.CompanyDb, world.Employees), world.Employees);

        var result = await generator.GenerateFileAsync(world.CompanyId, batch.BatchId);

        var lines = await File.ReadAllLinesAsync(result.FilePath);
        Assert.All(lines, line => Assert.Equal(94, line.Length));
        Assert.Equal(0, lines.Length % 10);
        Assert.StartsWith("101 053000196", lines[0]);
        var cents = ((long)(check.NetPay * 100)).ToString("0000000000");
        var deposit = Assert.Single(lines, x => x.StartsWith("622"));
        Assert.Equal("622" + "02100002" + "1" + "123456789        " + cents, deposit[..39]);
        var prenote = Assert.Single(lines, x => x.StartsWith("633"));
        Assert.Equal("633" + "12100024" + "8" + "99887766         " + "0000000000", prenote[..39]);
        Assert.Equal(2, lines.Count(x => x.StartsWith('5')));
        Assert.StartsWith("9000002", Assert.Single(lines, x => x.StartsWith("90")));
        Assert.Equal(check.NetPay, result.TotalAmount);
        Assert.Equal(check.NetPay, (await generator.ReadSummaryAsync(result.FilePath)).TotalAmount);
        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        Assert.Equal(PrenoteStatus.Sent, (await db.DirectDepositAccounts.SingleAsync(x => x.Id == newAccount.Id)).PrenoteStatus);
        Assert.Equal(result.FilePath, (await db.PayrollBatches.SingleAsync()).NachaFilePath);
    }

    [Fact]
    public void An_entry_keeps_discretionary_data_before_the_addenda_indicator()
    {
        var entry = new NachaPaymentEntry { EmployeeId = Guid.NewGuid(), EmployeeName = "Ann Lee", RoutingNumber = "021000021", AccountNumber = "123456789", AmountInCents = 12345 };

        var lines = new NachaBatchBuilder().BuildBatch(new zendeDex.Models.Company { Name = "Acme", OriginatingDFI = "05300019" }, DateTime.Today, new[] { entry }, 1, "PPD");

        Assert.Equal("  0", lines[1][76..79]);
    }

}

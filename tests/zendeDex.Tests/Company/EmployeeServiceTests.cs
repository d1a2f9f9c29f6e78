using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using zendeDex.Services;

namespace zendeDex.Tests.Company;

/// <summary>
/// Shares the "Home" collection with the other classes that change HOME, so these tests never run
/// alongside each other.
/// </summary>
[Collection("Home")]
public class EmployeeServiceTests : TempHome
{
    [Fact]
    public async Task Adding_an_employee_saves_the_profile_audit_log_and_protected_fields()
    {
        var companyId = Guid.NewGuid();
        var factory = new CompanyDbContextFactory();
        var service = new EmployeeService(factory);
        var employee = new Employee
        {
            Id = Guid.NewGuid(), CompanyId = companyId, FirstName = "Ana", LastName = "Souza", Ssn = "123-45-6789",
            AddressStreet = "1 Main St", AddressCity = "Springfield", AddressState = "IL", AddressZip = "62701"
        };

        // The employee is added before the account, which refers to it through EmployeeId.
        await service.AddAsync(companyId, employee);
        await service.SaveDirectDepositAccountAsync(companyId, new DirectDepositAccount { Id = Guid.NewGuid(), EmployeeId = employee.Id, BankName = "B", RoutingNumberEncrypted = "021000021", AccountNumberEncrypted = "5555" });

        // GetByIdAsync can return null; the "!" accepts that here because the row was just added.
        var loaded = (await service.GetByIdAsync(companyId, employee.Id))!;
        Assert.Equal("Ana Souza", loaded.FullName);
        Assert.Equal("1 Main St, Springfield IL 62701", loaded.Address);
        // SSNLast4 is the last four digits of the full Ssn, which still reads back unmasked.
        Assert.Equal("6789", loaded.SSNLast4);
        Assert.Equal("123-45-6789", loaded.Ssn);
        // Single() also proves that saving a direct-deposit account writes no audit entry of its
        // own.
        Assert.Equal("EmployeeCreated", (await service.GetAuditLogsAsync(companyId, employee.Id)).Single().Action);
        // Through the service the routing number reads back as it was given.
        Assert.Equal("021000021", (await service.GetDirectDepositAccountsAsync(companyId, employee.Id)).Single().RoutingNumberEncrypted);
        await using var db = factory.CreateDbContext(companyId);
        // The raw row differs from the given value, so the service encodes the field on write and
        // decodes it on read.
        Assert.NotEqual("021000021", (await db.DirectDepositAccounts.SingleAsync()).RoutingNumberEncrypted);
    }

    [Fact]
    public async Task A_one_line_address_is_split_into_its_parts_on_read()
    {
        var companyId = Guid.NewGuid();
        var service = new EmployeeService(new CompanyDbContextFactory());
        var id = Guid.NewGuid();
        // Only the one-line FullName and Address are set; the separate parts must come from
        // splitting them.
        await service.AddAsync(companyId, new Employee { Id = id, CompanyId = companyId, FullName = "Ana Maria de Souza", Address = "9 Elm Rd, Raleigh, NC 27601" });

        var loaded = (await service.GetByIdAsync(companyId, id))!;
        Assert.Equal(("9 Elm Rd", "Raleigh", "NC", "27601"), (loaded.AddressStreet, loaded.AddressCity, loaded.AddressState, loaded.AddressZip));
        // "Ana Maria de Souza" gives first "Ana", last "Souza", middle initial "M"; "de" is
        // dropped.
        Assert.Equal(("Ana", "Souza", "M"), (loaded.FirstName, loaded.LastName, loaded.MiddleInitial));
    }
}

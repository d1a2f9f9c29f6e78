using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Onboarding;

namespace zendeDex.Tests.Company;

[Collection("Home")]
public class CompanyServiceTests : TempHome
{
    /// <summary>
    /// Stores the store id in the onboarding state. The CompanyService built with that state scopes
    /// its companies to this id.
    /// </summary>
    private static async Task<OnboardingStateService> SignInAsync(string storeId)
    {
        var states = new OnboardingStateService(new SettingsService());
        var state = await states.LoadAsync();
        state.StoreId = storeId;
        await states.SaveAsync(state);
        return states;
    }

    [Fact]
    public async Task Adding_a_company_writes_its_row_audit_log_and_own_database()
    {
        var factory = TestDatabases.CreateAppFactory();
        var service = new CompanyService(factory, await SignInAsync("HQ-1"));

        // The name's surrounding spaces are trimmed on save. The account number is stored changed
        // at rest and comes back as entered on read.
        var company = await service.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = " Acme Nails ", EIN = "12-3456789", AccountNumberEncrypted = "000123" });

        await using (var db = factory.CreateDbContext())
        {
            var row = await db.Companies.SingleAsync();
            Assert.Equal("Acme Nails", row.LegalName);
            Assert.Equal("HQ-1", row.PayrollAccountStoreId);
            Assert.NotEqual("000123", row.AccountNumberEncrypted);
            Assert.Equal("CompanyCreated", (await db.CompanyAuditLogs.SingleAsync()).Action);
        }
        Assert.Equal("000123", (await service.GetByIdAsync(company.Id))!.AccountNumberEncrypted);

        // Adding a company also creates its own database, which starts with no employees.
        await using (var companyDb = new CompanyDbContextFactory().CreateDbContext(company.Id))
            Assert.Equal(0, await companyDb.Employees.CountAsync());
        Assert.True(File.Exists(DatabasePathHelper.GetCompanyDatabaseFilePath(company.Id)));
    }

    [Fact]
    public async Task Companies_of_another_account_are_hidden_until_discovered_and_attached()
    {
        var factory = TestDatabases.CreateAppFactory();
        var other = await new CompanyService(factory, await SignInAsync("OTHER")).AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Other Co", EIN = "98-7654321" });
        var orphanId = Guid.NewGuid();
        // Opening a context for an id with no company row leaves a database file with no owner.
        // The scan should report it as an orphan.
        await using (var orphanDb = new CompanyDbContextFactory().CreateDbContext(orphanId)) { }

        var service = new CompanyService(factory, await SignInAsync("HQ-1"));
        // The other account's company is invisible to HQ-1, both in the list and by id.
        Assert.Empty(await service.GetAllAsync());
        Assert.Null(await service.GetByIdAsync(other.Id));

        var found = await new LocalCompanyDiscoveryService(factory, new CompanyDbContextFactory()).ScanAsync("HQ-1");
        Assert.Equal(2, found.Count);
        Assert.Contains(found, c => c.CompanyId == other.Id && c.Kind == LocalCompanyCandidateKind.OtherAccount && c.OwnerStoreId == "OTHER");
        Assert.Contains(found, c => c.CompanyId == orphanId && c.Kind == LocalCompanyCandidateKind.OrphanDatabaseFile);

        Assert.True(await service.AttachToCurrentAccountAsync(other.Id));
        Assert.NotNull(await service.RegisterOrphanDatabaseAsync(orphanId, "Recovered Co"));
        Assert.Equal(2, (await service.GetAllAsync()).Count);
        // Once attached and registered, nothing is left for the scan to offer.
        Assert.Empty(await new LocalCompanyDiscoveryService(factory, new CompanyDbContextFactory()).ScanAsync("HQ-1"));
    }

    [Theory]
    [InlineData("1234", "1234", true)]
    [InlineData("1234", "1235", false)]
    [InlineData("1234", "", false)]
    public async Task Company_passcode_is_checked_against_its_stored_hash(string set, string tried, bool expected)
    {
        var factory = TestDatabases.CreateAppFactory();
        var service = new CompanyService(factory);
        var company = await service.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Lock Co", EIN = "11-1111111" });
        await service.SetPasscodeAsync(company.Id, set, requireOnOpen: true);
        Assert.Equal(expected, await service.ValidatePasscodeAsync(company.Id, tried));
    }
}

using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Accountant;
using zendeDex.Services;
using zendeDex.Services.Accountant;
using zendeDex.Services.Accounting;

namespace zendeDex.Tests.Company;

[Collection("Home")]
public class ClientConsoleTests : TempHome
{
    [Fact]
    public async Task Console_card_flags_year_end_gaps_and_bulk_actions_follow_the_role()
    {
        var app = TestDatabases.CreateAppFactory();
        var companyDbs = new CompanyDbContextFactory();
        var companies = new CompanyService(app);
        var company = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme", EIN = "12-3456789", IsActive = true });
        // A three-digit SSN counts as missing for year end. No company signature is ever set.
        await new EmployeeService(companyDbs).AddAsync(company.Id, new Employee { Id = Guid.NewGuid(), CompanyId = company.Id, FullName = "No Ssn", Ssn = "123" });
        var liabilities = new PayrollLiabilityService(new ReportService(companyDbs, new TaxTableReader(new TaxSyncService(app))), app, companyDbs, companies, new DepositFrequencyEngine(companyDbs, companies), new AccountMappingService(app, companies));

        var snapshot = await new ClientConsoleAggregationService(companies, companyDbs, app, liabilities, new ClientHealthScoreService()).GetSnapshotAsync();

        var card = Assert.Single(snapshot.Companies);
        Assert.False(card.YearEndReadiness.IsW2Ready);
        Assert.Equal(1, card.YearEndReadiness.MissingEmployeeSsnCount);
        Assert.True(card.YearEndReadiness.MissingCompanySignature);
        // Those gaps raise exactly one YearEnd alert and keep the compliance score below 90.
        Assert.Equal("YearEnd", Assert.Single(snapshot.Alerts).AlertType);
        Assert.True(card.ComplianceScore < 90);

        var dispatcher = new ClientConsoleBulkActionDispatcher();
        // Bulk 941 filing depends on role: queued for Accountant and blocked for Staff, with one
        // result per company.
        Assert.Equal("Queued (Stub)", Assert.Single(await dispatcher.DispatchAsync(ClientConsoleBulkActionType.File941, snapshot.Companies, ClientConsoleRole.Accountant)).Status);
        Assert.Equal("Blocked", Assert.Single(await dispatcher.DispatchAsync(ClientConsoleBulkActionType.File941, snapshot.Companies, ClientConsoleRole.Staff)).Status);
    }
}

using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Compliance;
using zendeDex.Services;
using zendeDex.Services.Accounting;
using zendeDex.Services.Compliance;

namespace zendeDex.Tests.Company;

[Collection("Home")]
public class ComplianceOverviewTests : TempHome
{
    [Fact]
    public async Task Overview_scores_each_company_and_puts_a_failed_payment_in_the_critical_band()
    {
        var app = TestDatabases.CreateAppFactory();
        var companyDbs = new CompanyDbContextFactory();
        var companies = new CompanyService(app);
        var clean = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Clean Co", EIN = "11-1111111" });
        var late = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Late Co", EIN = "22-2222222" });
        await using (var db = app.CreateDbContext())
        {
            // A failed payment is enough to move a company into the critical band.
            db.PaymentHistory.Add(new PaymentHistory { Id = Guid.NewGuid(), CompanyId = late.Id, Amount = 100m, Status = PaymentScheduleStatus.Failed, Timestamp = DateTime.UtcNow.AddDays(-3), DueDate = DateTime.Today });
            await db.SaveChangesAsync();
        }

        var deposits = new DepositFrequencyEngine(companyDbs, companies);
        var liabilities = new PayrollLiabilityService(new ReportService(companyDbs, new TaxTableReader(new TaxSyncService(app))), app, companyDbs, companies, deposits, new AccountMappingService(app, companies));
        var reminders = new ReminderEngineService(liabilities, deposits, app, companyDbs);
        var overview = new MultiCompanyComplianceService(companies, new ComplianceScoringService(liabilities, deposits, reminders, app), liabilities, reminders);

        var rows = await overview.RefreshAllCompanySummariesAsync();

        // Rows come back in company-name order.
        Assert.Equal(new[] { "Clean Co", "Late Co" }, rows.Select(r => r.CompanyName));
        // Base 50 plus the no-late-filings and clean-record bonuses; a failed payment costs 20 and the clean-record bonus.
        Assert.Equal((70, ComplianceRiskLevel.Medium), (rows[0].ComplianceScore, rows[0].RiskLevel));
        // The bonuses are worth 10 each, so 50 + 10 + 10 = 70 for Clean Co, and 70 − 20 − 10 = 40
        // for Late Co.
        Assert.Equal((40, ComplianceRiskLevel.Critical), (rows[1].ComplianceScore, rows[1].RiskLevel));
        // Reads back the summaries that the refresh stored, one per company.
        Assert.Equal(2, (await overview.GetAllCompanySummariesAsync()).Count);
    }
}

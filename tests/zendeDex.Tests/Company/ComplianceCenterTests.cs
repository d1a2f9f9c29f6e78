using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.Compliance;

namespace zendeDex.Tests.Company;

[Collection("Home")]
public class ComplianceCenterTests : TempHome
{
    [Fact]
    public async Task Summary_matches_filings_by_ein_and_marks_a_filed_941_quarter()
    {
        var app = TestDatabases.CreateAppFactory();
        var companies = new CompanyService(app);
        var acme = await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Acme", EIN = "12-3456789" });
        // The second company's EIN has no filings or payments, so it must not change Acme's
        // counts. It still shows in the company list.
        await companies.AddAsync(new zendeDex.Models.Company { Id = Guid.NewGuid(), Name = "Other", EIN = "98-7654321" });
        // Last year, so every deadline has already passed whatever today's date is. That keeps an
        // unfiled Q2 reliably overdue.
        var year = DateTime.Today.Year - 1;
        await using (var db = app.CreateDbContext())
        {
            // Stored without the hyphen. It still matches Acme's "12-3456789", so EINs are
            // compared by digits.
            db.EFileSubmissionRecords.Add(new EFileSubmissionRecord { Id = Guid.NewGuid(), EmployerEIN = "123456789", FormType = "941", Period = $"{year}-Q1", Status = "Accepted", SubmittedUtc = new DateTime(year, 4, 20) });
            // This is the 940 for the year before, rejected. It counts as a rejection but doesn't
            // meet this year's 940 deadline, which stays overdue.
            db.EFileSubmissionRecords.Add(new EFileSubmissionRecord { Id = Guid.NewGuid(), EmployerEIN = "123456789", FormType = "940", Period = $"{year - 1}", Status = "Rejected", SubmittedUtc = new DateTime(year, 1, 20) });
            // Still only scheduled, with a due date in May of last year, so it counts as overdue
            // rather than due.
            db.PaymentHistory.Add(new PaymentHistory { Id = Guid.NewGuid(), CompanyId = acme.Id, PaymentType = "941 deposit", Amount = 250m, DueDate = new DateTime(year, 5, 15), Status = PaymentScheduleStatus.Scheduled });
            await db.SaveChangesAsync();
        }
        var service = new ComplianceAggregationService(app);

        var summary = await service.GetSummaryAsync(acme.Id, year);

        Assert.Equal((1, 1, 0), (summary.FilingsAccepted, summary.FilingsRejected, summary.FilingsPending));
        Assert.Equal((0, 1), (summary.PaymentsDue, summary.PaymentsOverdue));
        Assert.Equal(ComplianceDeadlineStatus.Filed, summary.Deadlines.Single(d => d.Period == $"{year}-Q1").Status);
        Assert.Equal(ComplianceDeadlineStatus.Overdue, summary.Deadlines.Single(d => d.Period == $"{year}-Q2").Status);
        Assert.Equal(ComplianceDeadlineStatus.Overdue, summary.Deadlines.Single(d => d.FormType == "940").Status);
        // Without a company the summary still lists the full set of deadlines for the year.
        Assert.Equal(14, (await service.GetSummaryAsync(null, year)).Deadlines.Count);
        Assert.Equal(new[] { "Acme", "Other" }, (await service.GetCompaniesAsync()).Select(c => c.Name));
    }
}

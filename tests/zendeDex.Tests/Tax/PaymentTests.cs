using Microsoft.EntityFrameworkCore;
using zendeDex.Models;
using zendeDex.Models.Eftps;
using zendeDex.Models.Liabilities;
using zendeDex.Models.StateTax;
using zendeDex.Services;
using zendeDex.Services.Payments;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Tax;

[Collection("Home")]
public class PaymentTests : TempHome
{
    private static readonly int LastYear = DateTime.Today.Year - 1;

    private static EftpsCredentials Credentials(string ein = "12-3456789", string pin = "1234", string password = "Secret#2025")
        => new() { EIN = ein, EftpsPin = pin, EftpsInternetPassword = password };

    [Fact]
    public async Task Guided_eftps_payment_is_queued_then_completed_from_the_irs_confirmation()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(new DateTime(LastYear, 1, 15), 5000m);
        var request = new EftpsPaymentRequest
        {
            PaymentType = EftpsPaymentType.Form941Deposit, Amount = 1265m, PaymentDate = DateTime.Today, TaxPeriod = $"{LastYear}-Q1", EIN = "12-3456789"
        };

        var (queued, row) = await world.Payments.SchedulePaymentAsync(world.CompanyId, request, Credentials(), saveCredentials: true);
        Assert.True(queued.RequiresEftpsCompletion);
        Assert.Equal(PaymentScheduleStatus.Scheduled, row!.Status);
        // Saved under the EIN's digits, the form the payroll preflight looks them up with.
        Assert.Equal("1234", (await new EftpsCredentialStore().LoadAsync("123456789"))!.EftpsPin);
        var scheduled = (await world.Liabilities.GetLiabilitiesAsync(world.CompanyId, new DateRange(new DateTime(LastYear, 1, 1), new DateTime(LastYear, 3, 31))))
            .Single(l => l.LiabilityType == PayrollLiabilityType.Form941Quarterly);
        Assert.Equal((1265m, 0m, 0m), (scheduled.AmountDue, scheduled.AmountScheduled - 1265m, scheduled.OutstandingBalance));

        var (recorded, completed) = await world.Payments.RecordExternalEftpsPaymentAsync(world.CompanyId, request, " 270512345678901 ", row.Id);
        Assert.True(recorded.Success);
        Assert.Equal((row.Id, PaymentScheduleStatus.Completed, "270512345678901"), (completed!.Id, completed.Status, completed.ConfirmationNumber));
        await using var db = world.App.CreateDbContext();
        Assert.Single(await db.PaymentHistory.ToListAsync());
        Assert.Equal(-1265m, (await db.AccountingEntries.SingleAsync()).Amount);
        var paid = (await world.Liabilities.GetLiabilitiesAsync(world.CompanyId, new DateRange(new DateTime(LastYear, 1, 1), new DateTime(LastYear, 3, 31))))
            .Single(l => l.LiabilityType == PayrollLiabilityType.Form941Quarterly);
        Assert.Equal(PayrollLiabilityStatus.Paid, paid.Status);
    }

    [Theory]
    [InlineData("12-345678", "1234", "Secret#2025", "EIN")]
    [InlineData("12-3456789", "12a4", "Secret#2025", "PIN")]
    [InlineData("12-3456789", "1234", "short", "password")]
    public async Task Eftps_login_checks_come_before_anything_is_saved(string ein, string pin, string password, string expected)
    {
        var world = new TaxWorld();
        var request = new EftpsPaymentRequest { PaymentType = EftpsPaymentType.Form941Deposit, Amount = 10m, PaymentDate = DateTime.Today, TaxPeriod = "2025-Q1", EIN = ein };

        var (result, row) = await world.Payments.SchedulePaymentAsync(world.CompanyId, request, Credentials(ein, pin, password), saveCredentials: true);

        Assert.False(result.Success);
        Assert.Null(row);
        Assert.Contains(expected, result.Message);
        Assert.Null(await new EftpsCredentialStore().LoadAsync(ein));
    }

    [Fact]
    public async Task Eftps_schedules_only_after_sign_in_and_settles_on_the_payment_date()
    {
        var eftps = new EftpsAutomationService();
        var request = new EftpsPaymentRequest { PaymentType = EftpsPaymentType.Form940Annual, Amount = 42m, PaymentDate = DateTime.Today, TaxPeriod = "2025-Annual", EIN = "123456789" };
        Assert.False((await eftps.SchedulePaymentAsync(request)).Success);

        Assert.True((await eftps.LoginAsync(Credentials())).Success);
        var scheduled = await eftps.SchedulePaymentAsync(request);
        Assert.Equal(15, scheduled.ConfirmationNumber.Length);
        Assert.Equal(EftpsPaymentStatus.Completed, await eftps.GetPaymentStatusAsync(scheduled.ConfirmationNumber));
        request.PaymentDate = DateTime.Today.AddDays(3);
        Assert.Equal(EftpsPaymentStatus.Scheduled, await eftps.GetPaymentStatusAsync((await eftps.SchedulePaymentAsync(request)).ConfirmationNumber));
        Assert.Equal(EftpsPaymentStatus.Scheduled, await eftps.GetPaymentStatusAsync(string.Empty));
    }

    [Fact]
    public async Task State_payment_needs_portal_credentials_and_is_completed_from_the_portal_confirmation()
    {
        var world = new TaxWorld();
        var request = new StatePaymentRequest
        {
            CompanyId = world.CompanyId, StateCode = "nc", PaymentType = StateTaxPaymentType.Withholding, Amount = 400m, PaymentDate = DateTime.Today, TaxPeriod = $"{LastYear}-Q1"
        };
        var credentials = new StatePortalCredentials { CompanyId = world.CompanyId, StateCode = "NC", Username = "acme", Password = "" };

        var (missing, none) = await world.Payments.ScheduleStatePaymentAsync(request, credentials, saveCredentials: true);
        Assert.False(missing.Success);
        Assert.Null(none);

        credentials.Password = "portal-pass";
        var (queued, row) = await world.Payments.ScheduleStatePaymentAsync(request, credentials, saveCredentials: true);
        Assert.True(queued.RequiresStatePortalCompletion);
        Assert.Equal(("NC", "NC DOR"), (row!.StateCode, row.PortalName));
        Assert.Equal("portal-pass", (await world.Payments.LoadStateCredentialsAsync(world.CompanyId, "nc"))!.Password);
        Assert.True((await new NcDorPaymentService(world.App, world.Payments, world.Companies).ValidateCredentialsAsync(world.CompanyId)).IsValid);

        var (recorded, completed) = await world.Payments.RecordExternalStatePaymentAsync(request, "NC-778899", row.Id);
        Assert.True(recorded.Success);
        Assert.Equal(PaymentScheduleStatus.Completed, completed!.Status);

        request.StateCode = "WY";
        Assert.False((await world.Payments.RecordExternalStatePaymentAsync(request, "X-1")).Result.Success);
    }

    [Fact]
    public async Task A_queued_payment_is_recorded_once_and_a_second_record_of_it_posts_nothing()
    {
        var world = new TaxWorld();
        var federal = new EftpsPaymentRequest
        {
            PaymentType = EftpsPaymentType.Form941Deposit, Amount = 1265m, PaymentDate = DateTime.Today, TaxPeriod = $"{LastYear}-Q1", EIN = "12-3456789"
        };
        var (_, federalRow) = await world.Payments.SchedulePaymentAsync(world.CompanyId, federal, Credentials(), saveCredentials: false);
        Assert.True((await world.Payments.RecordExternalEftpsPaymentAsync(world.CompanyId, federal, "270512345678901", federalRow!.Id)).Result.Success);
        Assert.False((await world.Payments.RecordExternalEftpsPaymentAsync(world.CompanyId, federal, "270512345678901", federalRow.Id)).Result.Success);

        var state = new StatePaymentRequest
        {
            CompanyId = world.CompanyId, StateCode = "NC", PaymentType = StateTaxPaymentType.Withholding, Amount = 400m, PaymentDate = DateTime.Today, TaxPeriod = $"{LastYear}-Q1"
        };
        var credentials = new StatePortalCredentials { CompanyId = world.CompanyId, StateCode = "NC", Username = "acme", Password = "portal-pass" };
        var (_, stateRow) = await world.Payments.ScheduleStatePaymentAsync(state, credentials, saveCredentials: false);
        // A refresh completes the queued state row by its date before the portal confirmation is recorded.
        Assert.Equal(PaymentScheduleStatus.Completed, (await world.Payments.RefreshPaymentStatusAsync(world.CompanyId, stateRow!.Id))!.Status);
        Assert.True((await world.Payments.RecordExternalStatePaymentAsync(state, "NC-778899", stateRow.Id)).Result.Success);
        Assert.False((await world.Payments.RecordExternalStatePaymentAsync(state, "NC-778899", stateRow.Id)).Result.Success);

        await using var db = world.App.CreateDbContext();
        Assert.Equal(2, await db.PaymentHistory.CountAsync());
        Assert.Equal([-1265m, -400m], (await db.AccountingEntries.ToListAsync()).Select(x => x.Amount).OrderBy(x => x));
    }

    [Fact]
    public async Task Scheduler_turns_outstanding_liabilities_into_auto_pay_tasks_once()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(DateTime.Today, 4000m);
        var eftps = new EftpsPaymentService(world.App, world.Payments, world.Companies);
        var nc = new NcDorPaymentService(world.App, world.Payments, world.Companies);
        var scheduler = new PaymentSchedulerService(world.App, world.Companies, world.Liabilities, eftps, nc);

        var tasks = await scheduler.GeneratePaymentTasksAsync(world.CompanyId);

        Assert.Equal(
            new[] { "Form940Annual", "Form941Deposit", "NC3AnnualPayment", "NC5Payment", "NCSutaPayment" },
            tasks.Select(t => t.PaymentType).Order().ToArray());
        Assert.All(tasks, t => Assert.True(t.AutoPayEnabled));
        Assert.Equal(160m, tasks.Single(t => t.PaymentType == "NC5Payment").Amount);
        Assert.Empty(await scheduler.GeneratePaymentTasksAsync(world.CompanyId));
        var guided = new TaxAutoPayGuidedService(world.App, scheduler, eftps);
        Assert.Equal(EftpsPaymentType.Form941Deposit, guided.BuildEftpsRequest(tasks[0], "123456789").PaymentType);
    }

    [Fact]
    public async Task Scheduler_makes_a_new_task_for_a_balance_whose_task_was_rejected()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(DateTime.Today, 4000m);
        var nc = new NcDorPaymentService(world.App, world.Payments, world.Companies);
        var scheduler = new PaymentSchedulerService(world.App, world.Companies, world.Liabilities, new EftpsPaymentService(world.App, world.Payments, world.Companies), nc);
        var task = (await scheduler.GeneratePaymentTasksAsync(world.CompanyId)).Single(t => t.PaymentType == "NC5Payment");

        // No NC DOR credentials are saved, so the submit is turned down.
        Assert.Equal(PaymentScheduleStatus.Rejected, (await nc.SubmitPaymentAsync(task.Id, "owner", "127.0.0.1")).Status);

        var retry = Assert.Single(await scheduler.GeneratePaymentTasksAsync(world.CompanyId));
        Assert.Equal(("NC5Payment", 160m), (retry.PaymentType, retry.Amount));
    }

    [Theory]
    [InlineData("NC5Payment", "Withholding")]
    [InlineData("NCSutaPayment", "Suta")]
    public async Task Nc_dor_submits_a_task_under_its_tax_type(string taskType, string sentType)
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(DateTime.Today, 4000m);
        var nc = new NcDorPaymentService(world.App, world.Payments, world.Companies);
        var scheduler = new PaymentSchedulerService(world.App, world.Companies, world.Liabilities, new EftpsPaymentService(world.App, world.Payments, world.Companies), nc);
        var task = (await scheduler.GeneratePaymentTasksAsync(world.CompanyId)).Single(t => t.PaymentType == taskType);
        await new StatePortalCredentialStore().SaveAsync(new StatePortalCredentials { CompanyId = world.CompanyId, StateCode = "NC", Username = "acme", Password = "portal-pass" });

        var sent = await nc.SubmitPaymentAsync(task.Id, "owner", "127.0.0.1");

        Assert.Equal(PaymentScheduleStatus.Submitted, sent.Status);
        Assert.Contains($"\"paymentType\":\"{sentType}\"", sent.RawResponse);
    }
}

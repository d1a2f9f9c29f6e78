using Microsoft.EntityFrameworkCore;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Payroll;

[Collection("Home")]
public class PayrollRunTests : TempHome
{
    [Fact]
    public async Task A_batch_is_calculated_reviewed_approved_finalized_and_locked_with_paycheck_rows()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var check = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty);

        var batch = await world.RunAsync(check);
        var locked = await world.Batches.LockPayrollPeriodAsync(world.CompanyId, batch.BatchId, "tester");

        // 80 h x 25 = 2,000 biweekly; Pub 15-T single 2026 gives 156.15; FICA 6.2% and 1.45%.
        Assert.Equal(2000m, check.GrossPay);
        Assert.Equal(156.15m, check.FederalWithholding);
        Assert.Equal(124m, check.SocialSecurityTax);
        Assert.Equal(29m, check.MedicareTax);
        Assert.True(check.StateWithholding > 0m);
        // The lock result is nullable, but a finalized batch must come back locked.
        Assert.True(locked!.IsPeriodLocked);
        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        var row = await db.Paychecks.SingleAsync();
        // The stored row must carry the same figures the calculation returned.
        Assert.Equal((2000m, 156.15m, 124m, 29m), (row.GrossPay, row.FederalWithholding, row.SocialSecurityTax, row.MedicareTax));
        var stored = await db.PayrollBatches.SingleAsync();
        Assert.Equal((PayrollBatchStatus.Finalized, PayrollBatchApprovalStatus.Approved), (stored.Status, stored.ApprovalStatus));
        Assert.Equal("Pass", (await db.PayrollTaxComputationSnapshots.SingleAsync()).ValidationStatus);
        // The Form 941 line holds both shares of social security: 124 withheld plus 124 matched
        // gives 248.
        Assert.Equal(248m, (await db.PayrollTaxLiabilityAccruals.SingleAsync()).Form941SocialSecurityTax);
    }

    [Fact]
    public async Task Finalize_refuses_an_unapproved_batch_and_a_second_run_for_the_same_period()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var draft = await world.Batches.SaveDraftAsync(world.CompanyId, world.NewBatch());
        // A saved draft is never reviewed or approved, so finalizing it must throw before any
        // paycheck is kept.
        var unapproved = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            world.Batches.FinalizeBatchAsync(world.CompanyId, draft, [new Paycheck { Id = Guid.NewGuid(), EmployeeId = employee.Id }], "tester"));
        Assert.Contains("approved", unapproved.Message);

        await world.RunAsync(await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty));
        // The same period cannot run twice, even with different hours on the second check.
        var duplicate = await Assert.ThrowsAsync<InvalidOperationException>(async () =>
            await world.RunAsync(await world.CalculatePaycheckAsync(employee, 40m, Guid.Empty)));
        Assert.StartsWith("Duplicate payroll detected", duplicate.Message);
    }

    [Fact]
    public async Task Voiding_a_check_drops_it_from_the_liability_and_reverting_restores_it()
    {
        var world = await PayrollWorld.CreateAsync();
        var check = await world.CalculatePaycheckAsync(await world.AddEmployeeAsync(), 80m, Guid.Empty);
        var batch = await world.RunAsync(check);

        await world.Batches.MarkCheckVoidAsync(world.CompanyId, check.Id, "tester");
        await using (var db = world.CompanyDb.CreateDbContext(world.CompanyId))
        {
            Assert.True((await db.Paychecks.SingleAsync()).IsVoid);
            // A void removes the batch's liability accrual outright instead of leaving a zero row.
            Assert.Empty(db.PayrollTaxLiabilityAccruals);
        }

        await world.Batches.RevertCheckVoidAsync(world.CompanyId, check.Id, "tester");
        await using (var db = world.CompanyDb.CreateDbContext(world.CompanyId))
        {
            Assert.False((await db.Paychecks.SingleAsync()).IsVoid);
            // Reverting brings the accrual back under the same batch id.
            Assert.Equal(batch.BatchId, (await db.PayrollTaxLiabilityAccruals.SingleAsync()).PayrollBatchId);
        }
    }

    [Fact]
    public async Task The_readiness_gate_flags_a_missing_ssn_and_w4_and_passes_a_complete_employee()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var readiness = new zendeDex.Services.Payroll.PayrollReadinessService();
        var setup = new EmployeeTaxSetup { EmployeeId = employee.Id, FilingStatus = "Single", W4OnFile = true };
        // Date of birth and store are set before the first evaluation, which must find every item
        // Completed.
        employee.Dob = new DateTime(1990, 5, 1);
        employee.StoreAssignment = "Main";

        Assert.All(readiness.Evaluate(employee, setup), x => Assert.Equal(zendeDex.Services.Payroll.ReadinessState.Completed, x.State));
        // Both the plain and the encrypted SSN are cleared so neither can satisfy the check.
        employee.Ssn = string.Empty;
        employee.SsnEncrypted = null;
        var missing = readiness.Evaluate(employee, null).Where(x => x.State == zendeDex.Services.Payroll.ReadinessState.Missing).Select(x => x.Type);
        // Assert.Equal compares the sequences in order, so tax setup must be reported before SSN.
        Assert.Equal([zendeDex.Services.Payroll.PayrollReadinessIssueType.MissingTaxSetup, zendeDex.Services.Payroll.PayrollReadinessIssueType.MissingSSN], missing);
    }
}

using Microsoft.EntityFrameworkCore;
using zendeDex.Models.Benefits;
using zendeDex.Models.Garnishments;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Payroll;

[Collection("Home")]
public class DeductionRuleTests : TempHome
{
    /// <summary>
    /// 10% of 2,000 gives 200. Prior 24,400 leaves 100 and prior 24,500 leaves 0, so the IRS limit
    /// applied is 24,500.
    /// </summary>
    [Theory]
    [InlineData(AnnualLimitType.Irs, null, 24_400, 100)]
    [InlineData(AnnualLimitType.Irs, null, 24_500, 0)]
    [InlineData(AnnualLimitType.Custom, 150, 0, 150)]
    [InlineData(AnnualLimitType.None, null, 99_999, 200)]
    public async Task A_benefit_deduction_stops_at_the_annual_limit(AnnualLimitType limitType, int? limit, int priorYtd, int expected)
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var plan = new BenefitPlan
        {
            BenefitPlanId = Guid.NewGuid(), Name = "401(k)", Type = BenefitPlanType.Retirement401k, Active = true, IsPreTax = true,
            EmployeeContributionType = BenefitContributionType.PercentOfGross, EmployeeContributionValue = 10m,
            EmployerContributionType = BenefitContributionType.FixedAmount, EmployerContributionValue = 0m,
            AnnualLimitType = limitType, AnnualLimitAmount = limit
        };
        await world.Benefits.SavePlanAsync(world.CompanyId, plan);
        var enrollment = new EmployeeBenefitEnrollment { EnrollmentId = Guid.NewGuid(), BenefitPlanId = plan.BenefitPlanId, EmployeeId = employee.Id, EffectiveDate = new DateTime(2026, 1, 1) };
        await world.Benefits.SaveEnrollmentAsync(world.CompanyId, enrollment);
        await using (var db = world.CompanyDb.CreateDbContext(world.CompanyId))
        {
            // A contribution dated earlier in 2026 counts toward the year-to-date limit.
            db.BenefitContributionTransactions.Add(new BenefitContributionTransaction { TransactionId = Guid.NewGuid(), EnrollmentId = enrollment.EnrollmentId, PayDate = new DateTime(2026, 2, 27), EmployeeContributionAmount = priorYtd });
            await db.SaveChangesAsync();
        }

        var result = await world.Benefits.CalculateForEmployeeAsync(world.CompanyId, employee.Id, 2000m, PayrollWorld.PayDate);

        Assert.Equal(expected, result.Lines.Sum(x => x.EmployeeAmount));
    }

    [Fact]
    public async Task Benefit_and_garnishment_withholdings_are_recorded_for_a_finalized_batch()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var plan = new BenefitPlan { BenefitPlanId = Guid.NewGuid(), Name = "Dental", Type = BenefitPlanType.Dental, Active = true, EmployeeContributionType = BenefitContributionType.FixedAmount, EmployeeContributionValue = 25m, EmployerContributionType = BenefitContributionType.FixedAmount, EmployerContributionValue = 10m, AnnualLimitType = AnnualLimitType.None };
        await world.Benefits.SavePlanAsync(world.CompanyId, plan);
        await world.Benefits.SaveEnrollmentAsync(world.CompanyId, new EmployeeBenefitEnrollment { EnrollmentId = Guid.NewGuid(), BenefitPlanId = plan.BenefitPlanId, EmployeeId = employee.Id, EffectiveDate = new DateTime(2026, 1, 1) });
        await world.Garnishments.SaveOrderAsync(world.CompanyId, new GarnishmentOrder { EmployeeId = employee.Id, Type = GarnishmentType.Creditor, CaseNumber = "CV-1", OrderAmountType = GarnishmentOrderAmountType.FixedAmount, OrderAmountValue = 100m, StartDate = new DateTime(2026, 1, 1) });
        var check = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty);
        var batchId = Guid.NewGuid();

        await world.Benefits.RecordBatchTransactionsAsync(world.CompanyId, batchId, [check]);
        await world.Garnishments.RecordBatchTransactionsAsync(world.CompanyId, batchId, [check]);

        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        var benefit = await db.BenefitContributionTransactions.SingleAsync();
        // Rows take the batch id passed to the recording call, not the check's Guid.Empty.
        Assert.Equal((25m, 10m, batchId), (benefit.EmployeeContributionAmount, benefit.EmployerContributionAmount, benefit.PayrollBatchId));
        var garnished = await db.GarnishmentTransactions.SingleAsync();
        // New withholdings start out pending.
        Assert.Equal((100m, GarnishmentRemittanceStatus.Pending), (garnished.AmountWithheld, garnished.RemittanceStatus));
        await world.Garnishments.MarkTransactionsRemittedAsync(world.CompanyId, [garnished.TransactionId], GarnishmentRemittanceStatus.Confirmed);
        // Confirmed transactions drop out when remitted ones are excluded.
        Assert.Empty(await world.Garnishments.GetTransactionsAsync(world.CompanyId, includeRemitted: false));
    }

    [Fact]
    public async Task Recording_a_batch_again_keeps_its_limit_capped_benefit_amount()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var plan = new BenefitPlan { BenefitPlanId = Guid.NewGuid(), Name = "HSA", Type = BenefitPlanType.Hsa, Active = true, IsPreTax = true, EmployeeContributionType = BenefitContributionType.FixedAmount, EmployeeContributionValue = 100m, EmployerContributionType = BenefitContributionType.FixedAmount, EmployerContributionValue = 0m, AnnualLimitType = AnnualLimitType.Custom, AnnualLimitAmount = 150m };
        await world.Benefits.SavePlanAsync(world.CompanyId, plan);
        await world.Benefits.SaveEnrollmentAsync(world.CompanyId, new EmployeeBenefitEnrollment { EnrollmentId = Guid.NewGuid(), BenefitPlanId = plan.BenefitPlanId, EmployeeId = employee.Id, EffectiveDate = new DateTime(2026, 1, 1) });
        var batchId = Guid.NewGuid();
        var check = await world.CalculatePaycheckAsync(employee, 80m, batchId);

        await world.Benefits.RecordBatchTransactionsAsync(world.CompanyId, batchId, [check]);
        await world.Benefits.RecordBatchTransactionsAsync(world.CompanyId, batchId, [check]);

        // The batch's own earlier rows are replaced, not counted toward the 150 limit.
        await using var db = world.CompanyDb.CreateDbContext(world.CompanyId);
        // If the first row were counted, only 50 of the 150 limit would be left.
        Assert.Equal(100m, (await db.BenefitContributionTransactions.SingleAsync()).EmployeeContributionAmount);
    }

    /// <summary>
    /// Disposable earnings are 1,000. A creditor alone is held to 250. Child support takes 30%, or
    /// 300, first; the creditor then gets at most 350, or the full 100 if it asked for less.
    /// </summary>
    [Theory]
    [InlineData(false, 500, new[] { 250.0 })]
    [InlineData(true, 500, new[] { 300.0, 350.0 })]
    [InlineData(true, 100, new[] { 300.0, 100.0 })]
    public async Task Garnishments_stay_within_the_disposable_earnings_cap_child_support_first(bool childSupport, int creditorAmount, double[] expected)
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        var start = new DateTime(2026, 1, 1);
        await world.Garnishments.SaveOrderAsync(world.CompanyId, new GarnishmentOrder { EmployeeId = employee.Id, Type = GarnishmentType.Creditor, OrderAmountType = GarnishmentOrderAmountType.FixedAmount, OrderAmountValue = creditorAmount, StartDate = start, Priority = 1 });
        if (childSupport)
            await world.Garnishments.SaveOrderAsync(world.CompanyId, new GarnishmentOrder { EmployeeId = employee.Id, Type = GarnishmentType.ChildSupport, OrderAmountType = GarnishmentOrderAmountType.PercentageOfDisposable, OrderAmountValue = 30m, StartDate = start, Priority = 5 });
        // The inactive levy must produce no line.
        await world.Garnishments.SaveOrderAsync(world.CompanyId, new GarnishmentOrder { EmployeeId = employee.Id, Type = GarnishmentType.TaxLevy, OrderAmountType = GarnishmentOrderAmountType.FixedAmount, OrderAmountValue = 50m, StartDate = start, Active = false });

        // Disposable earnings: 1,300 gross less 300 of required deductions.
        var result = await world.Garnishments.CalculateForEmployeeAsync(world.CompanyId, employee.Id, 1300m, 300m, PayrollWorld.PayDate);

        Assert.Equal(1000m, result.DisposableEarnings);
        Assert.Equal(expected.Select(x => (decimal)x), result.Lines.Select(x => x.Amount));
    }

    [Fact]
    public async Task Recording_a_batch_again_withholds_a_monthly_order_in_full()
    {
        var world = await PayrollWorld.CreateAsync();
        var employee = await world.AddEmployeeAsync();
        await world.Garnishments.SaveOrderAsync(world.CompanyId, new GarnishmentOrder { EmployeeId = employee.Id, Type = GarnishmentType.Creditor, CaseNumber = "CV-3", OrderAmountType = GarnishmentOrderAmountType.FixedAmount, OrderAmountValue = 100m, Frequency = GarnishmentFrequency.Monthly, StartDate = new DateTime(2026, 1, 1) });
        var check = await world.CalculatePaycheckAsync(employee, 80m, Guid.Empty);
        // Paid this month, the month the recorded withholdings are stamped in.
        check.PayDate = DateTime.UtcNow.Date;
        var batchId = Guid.NewGuid();

        await world.Garnishments.RecordBatchTransactionsAsync(world.CompanyId, batchId, [check]);
        await world.Garnishments.RecordBatchTransactionsAsync(world.CompanyId, batchId, [check]);

        // Recording the batch again still leaves one row with the full 100, so the earlier row
        // does not use up the month.
        Assert.Equal(100m, Assert.Single(await world.Garnishments.GetTransactionsAsync(world.CompanyId)).AmountWithheld);
    }
}

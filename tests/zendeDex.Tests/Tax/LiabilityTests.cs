using zendeDex.Models;
using zendeDex.Models.Liabilities;
using zendeDex.Tests.Company;

namespace zendeDex.Tests.Tax;

[Collection("Home")]
public class LiabilityTests : TempHome
{
    /// <summary>
    /// Last year's Q1 is always past its April 30 due date, which makes unpaid rows Overdue.
    /// </summary>
    private static readonly int LastYear = DateTime.Today.Year - 1;

    [Fact]
    public async Task Posted_payroll_gives_quarter_liabilities_that_manual_payments_and_adjustments_settle()
    {
        var world = new TaxWorld();
        await world.PostPaychecksAsync(new DateTime(LastYear, 1, 15), 5000m);
        await world.PostPaychecksAsync(new DateTime(LastYear, 2, 15), 5000m);
        var q1 = new DateRange(new DateTime(LastYear, 1, 1), new DateTime(LastYear, 3, 31));

        var rows = await world.Liabilities.GetLiabilitiesAsync(world.CompanyId, q1);
        var federal = rows.Single(r => r.LiabilityType == PayrollLiabilityType.Form941Quarterly);
        // 1,000 withheld + 12.4% and 2.9% of 10,000 wages.
        Assert.Equal(2530m, federal.AmountDue);
        Assert.Equal(PayrollLiabilityStatus.Overdue, federal.Status);
        Assert.Equal(new DateTime(LastYear, 4, 30), federal.DueDate);
        // 400 is 4% of the 10,000 wages.
        Assert.Equal(400m, rows.Single(r => r.LiabilityType == PayrollLiabilityType.StateWithholding && r.JurisdictionCode == "NC").AmountDue);
        // SUTA 270 is 2.7% and FUTA 60 is 0.6% of the 10,000 wages.
        Assert.Equal(270m, rows.Single(r => r.LiabilityType == PayrollLiabilityType.Suta).AmountDue);
        Assert.Equal(60m, rows.Single(r => r.LiabilityType == PayrollLiabilityType.Form940Annual).AmountDue);

        await world.Liabilities.RecordLiabilityPaymentAsync(world.CompanyId, new PayrollLiabilityManualPaymentRecord
        {
            LiabilityId = federal.LiabilityId, TaxPeriod = federal.Period, Amount = 1000m,
            PaymentDate = new DateTime(LastYear, 4, 10), PaymentMethod = PaymentMethod.Electronic, OutstandingBeforePayment = 2530m
        });
        await world.Liabilities.RecordLiabilityAdjustmentAsync(world.CompanyId, new PayrollLiabilityAdjustmentRecord
        {
            LiabilityId = federal.LiabilityId, AdjustmentAmount = 100m, Reason = "IRS penalty notice"
        });

        var updated = (await world.Liabilities.GetLiabilitiesAsync(world.CompanyId, q1)).Single(r => r.LiabilityId == federal.LiabilityId);
        // The adjustment raises the amount due to 2,530 + 100 = 2,630. Outstanding is then 2,630 -
        // 1,000 = 1,630.
        Assert.Equal((2630m, 1000m, 1630m), (updated.AmountDue, updated.AmountPaid, updated.OutstandingBalance));

        var detail = await world.Liabilities.GetLiabilityDetailAsync(world.CompanyId, updated);
        Assert.Equal(2, detail.PayrollRuns.Count);
        var payment = Assert.Single(detail.Payments);
        Assert.True(payment.IsPartial);
        // 1,530 = 2,530 outstanding before the payment - 1,000, so the later adjustment does not
        // change the payment's remaining balance.
        Assert.Equal(1530m, payment.RemainingBalanceAfterPayment);
        Assert.Equal("IRS penalty notice", Assert.Single(detail.Adjustments).Reason);
        // The components sum to the adjusted due, so the adjustment appears among them.
        Assert.Equal(2630m, detail.Components.Sum(c => c.Amount));
    }

    /// <summary>
    /// Each row breaks one rule: an empty id, a zero amount, or a liability type that does not
    /// exist.
    /// </summary>
    [Theory]
    [InlineData("", 10)]
    [InlineData("NC|Form941Quarterly|2025-Q1", 0)]
    [InlineData("NC|NoSuchType|2025-Q1", 10)]
    public async Task Manual_entries_need_a_known_liability_and_an_amount(string liabilityId, decimal amount)
    {
        var world = new TaxWorld();
        await Assert.ThrowsAsync<ArgumentException>(() => world.Liabilities.RecordLiabilityPaymentAsync(world.CompanyId,
            new PayrollLiabilityManualPaymentRecord { LiabilityId = liabilityId, Amount = amount, PaymentDate = DateTime.Today }));
        await Assert.ThrowsAsync<ArgumentException>(() => world.Liabilities.RecordLiabilityAdjustmentAsync(world.CompanyId,
            new PayrollLiabilityAdjustmentRecord { LiabilityId = liabilityId, AdjustmentAmount = amount, Reason = "x" }));
    }
}

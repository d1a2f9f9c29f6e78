/*
 * Bundles one liability's summary with its payroll runs, accruals, components, payments and
 * adjustments. Every member starts non-null, so an empty detail has empty lists.
 */
namespace zendeDex.Models.Liabilities;

public sealed class PayrollLiabilityDetail
{
    public PayrollLiabilitySummary Summary { get; set; } = new();
    public List<PayrollRunContribution> PayrollRuns { get; set; } = [];
    public List<PayrollAccrualContribution> PayrollAccruals { get; set; } = [];
    public List<LiabilityComponent> Components { get; set; } = [];
    public List<PaymentContribution> Payments { get; set; } = [];
    public List<PayrollLiabilityAdjustment> Adjustments { get; set; } = [];
}

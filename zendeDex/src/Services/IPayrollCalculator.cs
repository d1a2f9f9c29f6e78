/*
 * Computes pay results for an employee, both for regular hours and for supplemental payments.
 */
using zendeDex.Models;
using zendeDex.Models.Benefits;
using zendeDex.Models.Payroll;

namespace zendeDex.Services;

public interface IPayrollCalculator
{
    /// <summary>
    /// Hours, overtime, adjustments and each kind of deduction are passed as separate amounts. The
    /// pay date and an optional benefit tax split also shape the result.
    /// </summary>
    Task<PayrollResult> CalculatePayrollAsync(
        Employee employee,
        decimal hoursWorked,
        decimal overtimeHours,
        decimal adjustments,
        decimal otherDeductions,
        decimal preTaxDeductions,
        decimal additionalPostTaxDeductions,
        DateTime payDate,
        BenefitTaxTreatmentCharacterization? benefitTaxSplit = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Supplemental pay takes one amount and an explicit withholding method instead of hours
    /// worked.
    /// </summary>
    Task<PayrollResult> CalculateSupplementalPayrollAsync(
        Employee employee,
        decimal supplementalAmount,
        decimal otherDeductions,
        DateTime payDate,
        SupplementalTaxMethod method,
        CancellationToken cancellationToken = default);
}

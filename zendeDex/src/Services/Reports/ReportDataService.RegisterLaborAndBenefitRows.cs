/*
 * Declares immutable positional records nested in ReportDataService, one per report row shape,
 * which compare by value; the class and the EFileStatusRowDto record are partial, so other
 * declarations can add to them.
 */
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public sealed partial record EFileStatusRowDto;

    /// <summary>
    /// All money columns are decimal, so cent amounts stay exact.
    /// </summary>
    public sealed record PayrollRegisterByCheckDateRowDto(
        DateTime CheckDate,
        string Employee,
        decimal GrossPay,
        decimal Taxes,
        decimal Deductions,
        decimal NetPay);

    /// <summary>
    /// Hours is decimal, so fractional hours are kept.
    /// </summary>
    public sealed record MultiStoreLaborAllocationRowDto(
        string Store,
        decimal Hours,
        decimal GrossAllocated,
        int EmployeeCount);

    public sealed record PtoLiabilityRowDto(
        string Employee,
        decimal PtoHours,
        decimal PayRate,
        decimal LiabilityAmount);

    public sealed record GarnishmentSummaryRowDto(
        string Employee,
        string Agency,
        decimal AmountWithheld,
        string RemittanceStatus);

    public sealed record BenefitsSummaryRowDto(
        string Employee,
        string Plan,
        decimal EmployeeContribution,
        decimal EmployerContribution);
}

/*
 * Declares report row types nested in ReportDataService. Each is a positional record: its
 * constructor parameters become init-only properties, and equality compares contents.
 */
namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public sealed partial record EmployerTaxesRowDto;

    /// <summary>
    /// One employee's withholding and payroll tax amounts, all as decimals, labelled by the
    /// Employee string.
    /// </summary>
    public sealed record EmployeeTaxesRowDto(
        string Employee,
        decimal FederalWithholding,
        decimal StateWithholding,
        decimal SocialSecurityTax,
        decimal MedicareTax);

    public sealed record YtdTotalsRowDto(
        string Employee,
        decimal GrossPay,
        decimal NetPay,
        decimal TaxTotal);

    /// <summary>
    /// Each entry pairs a DateTime with an account and keeps Debit and Credit as separate amounts.
    /// </summary>
    public sealed record GlExportRowDto(
        DateTime Date,
        string Account,
        decimal Debit,
        decimal Credit,
        string Description);

    /// <summary>
    /// Quarter is a plain string, so how these rows sort depends on the text callers put in it.
    /// </summary>
    public sealed record QuarterlyTaxLiabilityRowDto(
        string Quarter,
        decimal FederalTaxes,
        decimal StateTaxes,
        decimal FutaEstimate);

    /// <summary>
    /// TotalHours is decimal and can hold fractional hours, while EmployeeCount is a whole number.
    /// </summary>
    public sealed record QuarterlyWageSummaryRowDto(
        string Quarter,
        decimal TotalWages,
        decimal TotalHours,
        int EmployeeCount);

    public sealed partial record EmployeeEarningsRecordRowDto(
        string Employee,
        string Department,
        decimal GrossPay,
        decimal NetPay,
        decimal Hours,
        decimal OvertimeHours,
        decimal Tips,
        decimal PieceWork);
}

/*
 * Declares immutable positional records nested in ReportDataService, each describing one report
 * row, with string labels and decimal amounts, and no behavior of their own.
 */
namespace zendeDex.Services.Reports;

public sealed partial class ReportDataService
{
    public sealed partial record EmployeeEarningsRecordRowDto;

    public sealed record EmployerContributionSummaryRowDto(
        string ContributionType,
        decimal Amount);

    public sealed record StateWithholdingSummaryRowDto(
        string State,
        string Period,
        decimal Amount);

    /// <summary>
    /// Taxable wages and tax due are stored side by side, and nothing here checks one against the
    /// other.
    /// </summary>
    public sealed record FutaSutaSummaryRowDto(
        string TaxType,
        decimal TaxableWages,
        decimal TaxDue);

    /// <summary>
    /// Records compare by value, so two rows with identical label and amounts are equal.
    /// </summary>
    public sealed record W2W3PreviewRowDto(
        string EmployeeOrTotal,
        decimal Wages,
        decimal FederalWithholding,
        decimal StateWithholding,
        decimal SocialSecurityTax,
        decimal MedicareTax);

    public sealed record Summary1099RowDto(
        string Vendor,
        decimal NecAmount,
        decimal MiscAmount,
        decimal FederalWithholding,
        decimal StateTax);

    public sealed partial record EFileStatusRowDto(
        string FormType,
        string Period,
        string Status,
        DateTime SubmittedUtc,
        DateTime? AcknowledgedUtc,
        string Jurisdiction);
}

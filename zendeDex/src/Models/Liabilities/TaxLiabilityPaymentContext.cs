/*
 * Builds an immutable payment scope, either directly or from a PayrollLiabilitySummary. Its
 * amounts are rounded to cents, and its remaining balance is fixed once at construction.
 */
namespace zendeDex.Models.Liabilities;

/// <summary>
/// UI-facing scope for one tax liability row (or one state bucket on a multi-state 941 snapshot).
/// Keeps payment-dialog totals, validation, and record creation aligned with the snapshot/bucket.
/// </summary>
public sealed class TaxLiabilityPaymentContext
{
    public TaxLiabilityPaymentContext(
        string snapshotPeriodKey,
        string? stateCode,
        decimal amountDue,
        decimal amountPaid,
        decimal amountScheduled)
    {
        SnapshotPeriodKey = snapshotPeriodKey.Trim();
        // A null or blank state code becomes null; any other code is trimmed and upper-cased, so "
        // nc " becomes "NC". A null period key throws on Trim.
        StateCode = string.IsNullOrWhiteSpace(stateCode) ? null : stateCode.Trim().ToUpperInvariant();
        AmountDue = Round2(amountDue);
        AmountPaid = Round2(amountPaid);
        AmountScheduled = Round2(amountScheduled);
        // Works from the already rounded amounts and floors at zero. For example, due 100, paid 60
        // and scheduled 50 gives −10, which is reported as 0.
        RemainingToPay = Round2(Math.Max(0m, AmountDue - AmountPaid - AmountScheduled));
    }

    public string SnapshotPeriodKey { get; }
    public string? StateCode { get; }
    public decimal AmountDue { get; }
    public decimal AmountPaid { get; }
    public decimal AmountScheduled { get; }
    public decimal RemainingToPay { get; }

    public static TaxLiabilityPaymentContext FromSummary(PayrollLiabilitySummary summary)
    {
        ArgumentNullException.ThrowIfNull(summary);
        // Only a State jurisdiction passes its code along; any other jurisdiction type gives a
        // null StateCode.
        var state = summary.JurisdictionType == LiabilityJurisdictionType.State
            ? summary.JurisdictionCode
            : null;
        return new TaxLiabilityPaymentContext(
            summary.Period,
            state,
            summary.AmountDue,
            summary.AmountPaid,
            summary.AmountScheduled);
    }

    /// <summary>
    /// Midpoints round away from zero, so 2.345 becomes 2.35 and −2.345 becomes −2.35; the default
    /// banker's rounding would give 2.34 and −2.34.
    /// </summary>
    private static decimal Round2(decimal value) =>
        Math.Round(value, 2, MidpointRounding.AwayFromZero);
}

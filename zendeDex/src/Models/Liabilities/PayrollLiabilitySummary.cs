/*
 * Holds one payroll tax liability's amounts, dates and status, and derives display text and flags
 * from them for bindings. Its Period, its jurisdiction, and its AmountDue, AmountPaid and
 * AmountScheduled feed TaxLiabilityPaymentContext.FromSummary.
 */
using zendeDex.Models.Deposits;

namespace zendeDex.Models.Liabilities;

public sealed class PayrollLiabilitySummary
{
    public string LiabilityId { get; set; } = string.Empty;
    public LiabilityJurisdictionType JurisdictionType { get; set; }
    public string JurisdictionCode { get; set; } = string.Empty;
    public PayrollLiabilityType LiabilityType { get; set; }
    public string Period { get; set; } = string.Empty;
    public DateTime DueDate { get; set; }
    public decimal AmountDue { get; set; }
    public decimal AmountPaid { get; set; }
    public decimal AmountScheduled { get; set; }
    public bool IsNextDayRequired { get; set; }
    public PayrollLiabilityStatus Status { get; set; }
    public DateTime LastUpdated { get; set; }
    /// <summary>
    /// These totals are set separately from AmountDue and AmountPaid; this class does not derive
    /// one set from the other.
    /// </summary>
    public decimal AccruedTotal { get; set; }
    public decimal PaidTotal { get; set; }
    public decimal AdjustedTotal { get; set; }
    /// <summary>
    /// OutstandingBalance, not AmountDue minus AmountPaid, drives both IsOverdueEmphasis and
    /// ShowScheduledSettledBadge.
    /// </summary>
    public decimal OutstandingBalance { get; set; }
    public DateTime? NextDueDate { get; set; }
    public DepositFrequencyType ExpectedDepositFrequency { get; set; } = DepositFrequencyType.Custom;
    public string FrequencyNotes { get; set; } = string.Empty;

    // Formatted display helpers (for XAML bindings - no inline C# expression needed).
    public string LiabilityTypeDisplay => LiabilityType switch
    {
        PayrollLiabilityType.Form941Deposit => "941 deposit",
        PayrollLiabilityType.Form941Quarterly => "941 quarterly",
        PayrollLiabilityType.Form940Annual => "940 annual",
        PayrollLiabilityType.StateWithholding => "State withholding",
        PayrollLiabilityType.Suta => "SUTA",
        _ => LiabilityType.ToString()
    };

    public string NextDayRequiredDisplay => IsNextDayRequired ? "Yes" : "No";

    public string StatusDisplay => Status switch
    {
        PayrollLiabilityStatus.Upcoming => "Upcoming",
        PayrollLiabilityStatus.Due => "Due",
        PayrollLiabilityStatus.Overdue => "Overdue",
        PayrollLiabilityStatus.Paid => "Paid",
        PayrollLiabilityStatus.PartiallyPaid => "Partially paid",
        _ => Status.ToString()
    };

    /// <summary>
    /// Emphasises any row marked Overdue, and also any row with a positive balance whose due date
    /// is earlier than today's local date. For example, Status Due with a balance of 50, due
    /// yesterday, gives true.
    /// </summary>
    public bool IsOverdueEmphasis =>
        Status == PayrollLiabilityStatus.Overdue ||
        (OutstandingBalance > 0 && DueDate.Date < DateTime.Today);

    public bool HasScheduledAmount => AmountScheduled > 0;

    /// <summary>
    /// True when the balance is zero or negative yet an amount is still scheduled; for example, a
    /// balance of 0 with 200 scheduled.
    /// </summary>
    public bool ShowScheduledSettledBadge => OutstandingBalance <= 0 && AmountScheduled > 0;
}

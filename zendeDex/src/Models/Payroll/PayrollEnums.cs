/*
 * Payroll batch, approval and correction states, supplemental tax methods, and string keys naming
 * tax deferral types.
 */
namespace zendeDex.Models.Payroll;

public enum PayrollBatchApprovalStatus
{
    NotReviewed = 0,
    Reviewed = 1,
    Approved = 2,
    /// <summary>
    /// Draft and Pending are aliases of NotReviewed. All three share value 0, so once a value is
    /// stored they cannot be told apart.
    /// </summary>
    Draft = NotReviewed,
    Pending = NotReviewed,
}

public enum PayrollBatchStatus
{
    Draft = 0,
    Finalized = 1,
    Printed = 2,
    Reversed = 3,
    Open = 4,
    Calculated = 5,
    Approved = 6,
    Paid = 7,
    Exported = 8,
    Cancelled = 9,
    RetroTriggered = 10,
}

public enum PayrollCorrectionStatus
{
    Draft = 0,
    Finalized = 1,
}

public enum PayrollCorrectionType
{
    Adjustment = 0,
    Reversal = 1,
    RetroPay = 2,
    Supplemental = 3,
}

/// <summary>
/// These are const strings, so their values are copied into calling code at compile time.
/// </summary>
public static class PayrollTaxDeferralTaxTypes
{
    public const string FederalRulesMissing = "Federal";
    public const string StateRulesMissing = "State";
    public const string FederalIncomeCarryforward = "FederalCf";
    public const string SocialSecurityShortfall = "SocialSecurity";
    public const string MedicareShortfall = "Medicare";
}

public enum SupplementalTaxMethod
{
    Aggregate = 0,
    FlatSupplementalRate = 1,
    /// <summary>
    /// The member names state the rule each method applies; the values run from zero to two.
    /// </summary>
    MandatoryFlat37OnExcessOverOneMillionThisPayment = 2,
}

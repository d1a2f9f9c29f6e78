/*
 * Ten review states a bank transaction can hold, numbered zero through nine.
 */
namespace zendeDex.Models.Banking;

public enum BankTransactionReviewStatus
{
    Uncleared = 0,
    Cleared = 1,
    Duplicate = 2,
    RequiresReview = 3,
    Matched = 4,
    Suggested = 5,
    Ignored = 6,
    Outstanding = 7,
    ReconciledFee = 8,
    Rejected = 9,
}

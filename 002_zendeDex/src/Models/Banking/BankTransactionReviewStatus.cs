namespace zendeDex.Models.Banking;

/// <summary>
/// Uncleared is 0, so a default-initialized transaction is Uncleared.
/// </summary>
public enum BankTransactionReviewStatus
{
    Uncleared = 0,
    Cleared = 1,
    Duplicate = 2,
    RequiresReview = 3,
}

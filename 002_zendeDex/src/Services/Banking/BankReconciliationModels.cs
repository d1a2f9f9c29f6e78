namespace zendeDex.Services.Banking;

/// <summary>
/// Single-exception actions in reconciliation review.
/// </summary>
public enum BankExceptionActionType
{
    MarkAsReviewed,
    IgnoreTransaction,
    ClearMatch
}

/// <summary>
/// Bulk actions applied across unmatched or high-confidence matches.
/// </summary>
public enum BankBulkActionType
{
    MarkUnmatchedAsReview,
    IgnoreUnmatchedBank,
    ClearHighConfidence
}

/// <summary>
/// Kinds of issues reconciliation can raise between bank and ledger.
/// </summary>
public enum BankReconciliationExceptionType
{
    DuplicateBankTransaction,
    MissingLedgerEntry,
    MissingBankEntry,
    SuspiciousPattern,
    StaleUnmatched
}

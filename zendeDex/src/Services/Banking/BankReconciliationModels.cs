namespace zendeDex.Services.Banking;

/// <summary>
/// Single-exception actions in reconciliation review.
/// </summary>
public enum BankExceptionActionType
{
    MarkAsReviewed,
    IgnoreTransaction,
    ClearMatch,
    IgnoreDuplicate,
    ReclassifyFee,
    MarkOutstanding,
    RejectMatch,
    LeaveUnmatched,
    EscalateForReview,
    CreateAccrual,
    CreateChargeback,
    AdjustBalanceSheet,
    ReclassifyBankFee
}

/// <summary>
/// Bulk actions applied across unmatched or high-confidence matches.
/// </summary>
public enum BankBulkActionType
{
    MarkUnmatchedAsReview,
    IgnoreUnmatchedBank,
    ClearHighConfidence,
    ClearSuggested,
    MarkReviewed,
    RejectAllUnmatched,
    ApplyHighConfidenceMatches,
    IgnoreChecks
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

/// <summary>
/// Confidence band of a suggested match, read from its ConfidenceLabel.
/// </summary>
public enum BankMatchConfidence
{
    Low,
    Medium,
    High
}

/// <summary>
/// Status values a bank feed sync run and its profile carry; the same strings the live-feed path
/// writes.
/// </summary>
public static class BankFeedSyncStatus
{
    public const string InProgress = "Running";
    public const string Success = "Success";
    public const string Failed = "Failed";
}

/// <summary>
/// How a sync request authenticates against the feed provider.
/// </summary>
public enum BankFeedAuthenticationMode
{
    None,
    ApiKey,
    OAuthClientCredentials
}

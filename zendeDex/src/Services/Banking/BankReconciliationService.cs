/*
 * Data shapes for bank reconciliation. They cover a statement import request with its
 * transactions, bank and ledger transactions, a proposed pairing between the two with a confidence
 * score, summary balances, a history row, and bundles that gather these for a workspace view,
 * exception reporting and detailed exports. LedgerTransactionMatch is the only type that derives
 * values, a percentage from its score and an enum band parsed from its label.
 */
using zendeDex.Models.Banking;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using zendeDex.Models.Payroll;

namespace zendeDex.Services.Banking;

public sealed class BankStatementImportRequest
{
    public string StatementName { get; set; } = string.Empty;
    public string BankAccountName { get; set; } = "Primary";
    public DateTime StatementDate { get; set; } = DateTime.Today;
    /// <summary>
    /// The default period is one calendar month ending today. AddMonths clamps the day when the
    /// earlier month is shorter, so the 31st maps to the 30th or to the last day of February.
    /// </summary>
    public DateTime PeriodStart { get; set; } = DateTime.Today.AddMonths(-1);
    public DateTime PeriodEnd { get; set; } = DateTime.Today;
    public decimal BeginningBalance { get; set; }
    public decimal EndingBalance { get; set; }
    public string SourceFileName { get; set; } = string.Empty;
    /// <summary>
    /// init-only, so the list is fixed once the request has been built.
    /// </summary>
    public IReadOnlyList<BankTransaction> Transactions { get; init; } = Array.Empty<BankTransaction>();
}

public sealed class BankTransaction
{
    public Guid Id { get; set; }
    public Guid StatementId { get; set; }
    public DateTime TransactionDate { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public BankTransactionReviewStatus ReviewStatus { get; set; }
    public string TransactionType { get; set; } = "Unknown";
    public bool IsIgnored { get; set; }
    /// <summary>
    /// Nullable, so a bank line can exist with no ledger link.
    /// </summary>
    public Guid? MatchedLedgerTransactionId { get; set; }
    public decimal MatchConfidence { get; set; }
    public string ExternalReference { get; set; } = string.Empty;
}

public sealed class LedgerBookTransaction
{
    public Guid Id { get; set; }
    public string SourceType { get; set; } = string.Empty;
    public Guid SourceId { get; set; }
    public DateTime TransactionDate { get; set; }
    public decimal Amount { get; set; }
    public string Description { get; set; } = string.Empty;
    public string StoreLocation { get; set; } = "Main";
    public string Category { get; set; } = "General";
}

public sealed class LedgerTransactionMatch
{
    public Guid BankTransactionId { get; set; }
    /// <summary>
    /// Nullable, so a match record can exist with no ledger transaction attached.
    /// </summary>
    public Guid? LedgerTransactionId { get; set; }
    public decimal ConfidenceScore { get; set; }
    public string ConfidenceLabel { get; set; } = "Low";
    public string Reason { get; set; } = string.Empty;
    public bool IsSuggested { get; set; }
    public bool IsDuplicate { get; set; }
    public bool RequiresReview { get; set; }
    public int DateDistanceDays { get; set; }
    /// <summary>
    /// The score is treated as a fraction, so 0.85 gives 85.
    /// </summary>
    public decimal ConfidencePercent => ConfidenceScore * 100m;
    /// <summary>
    /// Enum.TryParse matches the label by enum name, case-sensitively, and also accepts a numeric
    /// string as that underlying value. An empty or unrecognised label falls back to Low.
    /// </summary>
    public BankMatchConfidence Confidence => Enum.TryParse<BankMatchConfidence>(ConfidenceLabel, out var band) ? band : BankMatchConfidence.Low;
}

public sealed class ReconciliationSummary
{
    public decimal BeginningBalance { get; set; }
    public decimal EndingBalance { get; set; }
    public decimal ClearedBalance { get; set; }
    public decimal DepositsInTransit { get; set; }
    public decimal OutstandingChecks { get; set; }
    public decimal AdjustedBookBalance { get; set; }
    public decimal Difference { get; set; }
    public int UnmatchedTransactions { get; set; }
}

public sealed class ReconciliationHistoryRecord
{
    public Guid ReconciliationId { get; set; }
    public string StatementName { get; set; } = string.Empty;
    public string BankAccountName { get; set; } = string.Empty;
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public decimal Difference { get; set; }
    public bool IsFinalized { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? FinalizedAt { get; set; }
}

public sealed class BankReconciliationWorkspace
{
    public ReconciliationSummary Summary { get; init; } = new();
    public IReadOnlyList<BankTransaction> BankTransactions { get; init; } = Array.Empty<BankTransaction>();
    public IReadOnlyList<LedgerBookTransaction> LedgerTransactions { get; init; } = Array.Empty<LedgerBookTransaction>();
    public IReadOnlyList<LedgerTransactionMatch> SuggestedMatches { get; init; } = Array.Empty<LedgerTransactionMatch>();
    /// <summary>
    /// An alias that returns the same list instance as SuggestedMatches.
    /// </summary>
    public IReadOnlyList<LedgerTransactionMatch> Suggestions => SuggestedMatches;
    public IReadOnlyList<BankTransaction> UnmatchedBankTransactions { get; init; } = Array.Empty<BankTransaction>();
    public IReadOnlyList<LedgerBookTransaction> UnmatchedLedgerTransactions { get; init; } = Array.Empty<LedgerBookTransaction>();
    public IReadOnlyList<BankReconciliationExceptionItem> Exceptions { get; init; } = Array.Empty<BankReconciliationExceptionItem>();
}

public sealed class BankReconciliationExceptionItem
{
    /// <summary>
    /// Each new item gets a fresh Guid when it is constructed, unless a caller overwrites it.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public BankReconciliationExceptionType Type { get; set; }
    /// <summary>
    /// The default "Low" is one of the three severities the PDF export counts.
    /// </summary>
    public string Severity { get; set; } = "Low";
    public string Message { get; set; } = string.Empty;
    public string SuggestedAction { get; set; } = string.Empty;
    public Guid? BankTransactionId { get; set; }
    public Guid? LedgerTransactionId { get; set; }
    /// <summary>
    /// When this is null, the CSV and PDF exports write the date as empty text.
    /// </summary>
    public DateTime? TransactionDate { get; set; }
    public decimal Amount { get; set; }
}

public sealed class BankReconciliationDetailData
{
    public ReconciliationSummary Summary { get; init; } = new();
    public IReadOnlyList<BankTransaction> MatchedBankTransactions { get; init; } = Array.Empty<BankTransaction>();
    public IReadOnlyList<BankTransaction> UnmatchedBankTransactions { get; init; } = Array.Empty<BankTransaction>();
    public IReadOnlyList<LedgerBookTransaction> UnmatchedLedgerTransactions { get; init; } = Array.Empty<LedgerBookTransaction>();
}

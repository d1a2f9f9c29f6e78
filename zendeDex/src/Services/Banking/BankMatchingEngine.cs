/*
 * Suggests links between bank transactions and ledger entries, flagging likely duplicates and bank
 * lines with no ledger entry of the same amount. SuggestMatches walks the non-ignored bank
 * transactions in input order and first checks each one against the whole bank list for a
 * duplicate. It then asks BuildMatch to score every unclaimed ledger entry of equal absolute
 * amount and keeps the best one. BuildMatch derives its score from date distance and from a
 * word-overlap similarity of descriptions cleaned by Normalize. The usedLedger set lets each
 * ledger entry go to at most one bank transaction, so earlier bank transactions claim entries
 * first.
 */
namespace zendeDex.Services.Banking;

public sealed class BankMatchingThresholds
{
    public decimal HighConfidencePercent { get; set; } = 90m;
    public decimal MediumConfidencePercent { get; set; } = 72m;
    public decimal AutoClearThresholdPercent { get; set; } = 88m;
    public int SuspiciousDateDistanceDays { get; set; } = 14;
    public decimal SuspiciousDescriptionSimilarityPercent { get; set; } = 35m;
    /// <summary>
    /// Alias of AutoClearThresholdPercent, so setting either one changes both.
    /// </summary>
    public decimal AutoMatchMinConfidence { get => AutoClearThresholdPercent; set => AutoClearThresholdPercent = value; }
    /// <summary>
    /// Alias of HighConfidencePercent, sharing its stored value.
    /// </summary>
    public decimal HighConfidenceThreshold { get => HighConfidencePercent; set => HighConfidencePercent = value; }
}

public sealed class BankMatchingEngine
{
    public IReadOnlyList<LedgerTransactionMatch> SuggestMatches(IReadOnlyList<BankTransaction> bankTransactions, IReadOnlyList<LedgerBookTransaction> ledgerTransactions, BankMatchingThresholds? thresholds = null)
    {
        thresholds ??= new BankMatchingThresholds();
        var results = new List<LedgerTransactionMatch>();
        var usedLedger = new HashSet<Guid>();

        foreach (var bank in bankTransactions.Where(x => !x.IsIgnored))
        {
            // The check scans every bank transaction, ignored ones included, and flags both
            // members of a pair because each finds the other; a flagged transaction is never
            // offered a ledger match.
            if (bankTransactions.Any(x => x.Id != bank.Id && x.TransactionDate.Date == bank.TransactionDate.Date && Normalize(x.Description) == Normalize(bank.Description) && Math.Abs(x.Amount) == Math.Abs(bank.Amount)))
            {
                results.Add(new LedgerTransactionMatch
                {
                    BankTransactionId = bank.Id,
                    LedgerTransactionId = null,
                    ConfidenceScore = 0,
                    ConfidenceLabel = "Duplicate",
                    Reason = "Possible duplicate bank transaction",
                    IsSuggested = true,
                    IsDuplicate = true,
                    RequiresReview = true
                });
                continue;
            }

            // Candidates differ only by score and date, so ties on score go to the nearest date; a
            // bank amount of 40 matches ledger amounts of 40 or -40.
            var match = ledgerTransactions
                .Where(x => !usedLedger.Contains(x.Id))
                .Where(x => Math.Abs(x.Amount) == Math.Abs(bank.Amount))
                .Select(x => BuildMatch(bank, x, thresholds))
                .OrderByDescending(x => x.ConfidenceScore)
                .ThenBy(x => x.DateDistanceDays)
                .FirstOrDefault();

            if (match is null)
            {
                results.Add(new LedgerTransactionMatch
                {
                    BankTransactionId = bank.Id,
                    LedgerTransactionId = null,
                    ConfidenceScore = 0,
                    ConfidenceLabel = "None",
                    Reason = "Missing ledger entry",
                    IsSuggested = true,
                    IsDuplicate = false,
                    RequiresReview = true
                });
                continue;
            }

            // Reserving the entry here stops later bank transactions in the loop from being
            // matched to it.
            if (match.LedgerTransactionId.HasValue) usedLedger.Add(match.LedgerTransactionId.Value);
            results.Add(match);
        }

        return results;
    }

    private static LedgerTransactionMatch BuildMatch(BankTransaction bank, LedgerBookTransaction ledger, BankMatchingThresholds thresholds)
    {
        var dateDistance = Math.Abs((bank.TransactionDate.Date - ledger.TransactionDate.Date).Days);
        var descriptionSimilarity = DescriptionSimilarity(bank.Description, ledger.Description);
        decimal baseScore;
        string confidence;
        string reason;

        // Tiers need both conditions: a 3-day gap with similarity 0.9 fails the first test but
        // passes the second, giving 0.75.
        if (dateDistance <= 2 && descriptionSimilarity >= 0.65m)
        {
            baseScore = 0.95m;
            confidence = "High";
            reason = "Exact amount and close date with similar description";
        }
        else if (dateDistance <= 5 && descriptionSimilarity >= 0.45m)
        {
            baseScore = 0.75m;
            confidence = "Medium";
            reason = "Amount match and similar description";
        }
        else
        {
            baseScore = 0.55m;
            confidence = "Low";
            reason = "Amount match only";
        }

        var percent = baseScore * 100;
        // The label is recomputed from the thresholds; with the defaults 95, 75 and 55 land on
        // High, Medium and Low, matching the tier labels, but changed thresholds can relabel a
        // tier.
        if (percent >= thresholds.HighConfidencePercent) confidence = "High";
        else if (percent >= thresholds.MediumConfidencePercent) confidence = "Medium";
        else confidence = "Low";

        // With the default auto-clear of 88, only the 0.95 tier can escape review, and even then
        // only if the dates are within 14 days and similarity is at least 0.35.
        var requiresReview = dateDistance > thresholds.SuspiciousDateDistanceDays || (descriptionSimilarity * 100m) < thresholds.SuspiciousDescriptionSimilarityPercent;

        return new LedgerTransactionMatch
        {
            BankTransactionId = bank.Id,
            LedgerTransactionId = ledger.Id,
            ConfidenceScore = baseScore,
            ConfidenceLabel = confidence,
            Reason = reason,
            IsSuggested = true,
            IsDuplicate = false,
            RequiresReview = requiresReview || percent < thresholds.AutoClearThresholdPercent,
            DateDistanceDays = dateDistance
        };
    }

    /// <summary>
    /// Jaccard overlap of distinct words, from 0 to 1 and rounded to four places; "RENT PAYMENT"
    /// against "RENT PAYMENT MAIN" gives 2 shared of 3 total, 0.6667.
    /// </summary>
    private static decimal DescriptionSimilarity(string left, string right)
    {
        var a = Normalize(left);
        var b = Normalize(right);
        // Empty or punctuation-only text on either side scores 0 rather than matching.
        if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b)) return 0m;
        if (a == b) return 1m;
        var leftTokens = a.Split(' ', StringSplitOptions.RemoveEmptyEntries).Distinct().ToHashSet();
        var rightTokens = b.Split(' ', StringSplitOptions.RemoveEmptyEntries).Distinct().ToHashSet();
        var intersection = leftTokens.Count(rightTokens.Contains);
        var union = leftTokens.Union(rightTokens).Count();
        return union == 0 ? 0m : Math.Round((decimal)intersection / union, 4, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Trims, uppercases invariantly, turns anything other than letters, digits and whitespace into
    /// spaces, then collapses runs of spaces; "  Rent-Payment #12 " becomes "RENT PAYMENT 12".
    /// </summary>
    internal static string Normalize(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return string.Empty;
        var upper = value.Trim().ToUpperInvariant();
        var cleaned = new string(upper.Select(x => char.IsLetterOrDigit(x) || char.IsWhiteSpace(x) ? x : ' ').ToArray());
        return string.Join(' ', cleaned.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }
}

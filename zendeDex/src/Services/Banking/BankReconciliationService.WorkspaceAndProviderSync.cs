/*
 * Builds a reconciliation view for one imported bank statement, and pulls a bank feed from a
 * configured provider endpoint. The workspace path loads the statement and its entries read-only.
 * It then fetches ledger transactions for the statement's period, asks the matching engine for
 * suggestions, and separates what is still unmatched before building exceptions and a summary. The
 * sync path first saves an in-progress run, then posts to the provider with an authorization
 * header chosen by the profile's mode, and hands the response to a shared processor. If that
 * fails, both the run and the profile are marked failed.
 */
using System.Linq.Expressions;
using zendeDex.Database;
using zendeDex.Models.Banking;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Banking;

public sealed partial class BankReconciliationService
{
    public async Task<BankReconciliationWorkspace> GetWorkspaceAsync(
        Guid companyId,
        Guid statementId,
        BankMatchingThresholds? thresholds = null,
        CancellationToken ct = default)
    {
        // Null thresholds fall back to a default instance, so the matching engine and the
        // exception builder always receive a value.
        thresholds ??= new BankMatchingThresholds();
        await using CompanyDbContext db = _dbFactory.CreateDbContext(companyId);
        BankStatementImport? import = await db.BankStatementImports.AsNoTracking()
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == statementId, ct);

        // A missing statement, or one owned by another company, yields an empty workspace instead
        // of an exception.
        if (import == null)
        {
            return new BankReconciliationWorkspace();
        }

        // Entries are ordered by date, then description, and the whole statement is loaded with no
        // paging.
        List<BankTransactionEntry> transactionEntities = await db.BankTransactionEntries.AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.StatementId == statementId)
            .OrderBy(x => x.TransactionDate)
            .ThenBy(x => x.Description)
            .ToListAsync(ct);
        var bankTransactions = transactionEntities.Select(ToDto).ToList();
        // Ledger transactions are selected only by the import's period bounds, so every ledger
        // entry in that window is a matching candidate.
        var ledgerTransactions = await _generalLedgerService.GetTransactionsAsync(
            companyId,
            import.PeriodStart,
            import.PeriodEnd,
            ct);
        var suggestedMatches = _matchingEngine.SuggestMatches(bankTransactions, ledgerTransactions, thresholds);
        // Only cleared entries claim a ledger transaction; an entry that has a match but is not
        // yet cleared leaves that ledger transaction in the unmatched list.
        var matchedLedgerIds = bankTransactions
            .Where(x => x.MatchedLedgerTransactionId.HasValue && x.ReviewStatus == BankTransactionReviewStatus.Cleared)
            .Select(x => x.MatchedLedgerTransactionId!.Value)
            .ToHashSet();
        // Ignored entries drop out of the unmatched list, but they still appear in the full bank
        // list passed to the exception and summary builders.
        var unmatchedBankTransactions = bankTransactions
            .Where(x => x.ReviewStatus != BankTransactionReviewStatus.Cleared && !x.IsIgnored)
            .ToList();
        var unmatchedLedgerTransactions = ledgerTransactions
            .Where(x => !matchedLedgerIds.Contains(x.Id))
            .ToList();
        var exceptions = BuildExceptions(bankTransactions, unmatchedBankTransactions, unmatchedLedgerTransactions, suggestedMatches, thresholds);
        var summary = BuildSummary(import, bankTransactions, unmatchedLedgerTransactions, unmatchedBankTransactions.Count);

        return new BankReconciliationWorkspace
        {
            Summary = summary,
            BankTransactions = bankTransactions,
            LedgerTransactions = ledgerTransactions,
            SuggestedMatches = suggestedMatches,
            UnmatchedBankTransactions = unmatchedBankTransactions,
            UnmatchedLedgerTransactions = unmatchedLedgerTransactions,
            Exceptions = exceptions
        };
    }

    public async Task<BankFeedSyncRunDto> SyncBankFeedAsync(
        Guid companyId,
        Guid connectionProfileId,
        string? triggeredBy = null,
        CancellationToken ct = default)
    {
        await using CompanyDbContext db = _dbFactory.CreateDbContext(companyId);
        BankFeedConnectionProfile? profile = await db.BankFeedConnectionProfiles
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == connectionProfileId, ct);
        if (profile == null || !profile.IsActive)
        {
            throw new InvalidOperationException("Cấu hình nguồn dữ liệu ngân hàng không khả dụng.");
        }

        // The run is saved before any network call, so it exists and shows as in progress even if
        // the request hangs or fails.
        var syncRun = new BankFeedSyncRun
        {
            CompanyId = companyId,
            ConnectionProfileId = profile.Id,
            ProviderName = profile.ProviderName,
            AccountName = profile.AccountName,
            TriggeredBy = triggeredBy ?? "System",
            Status = BankFeedSyncStatus.InProgress,
            StartedAtUtc = DateTime.UtcNow
        };
        db.BankFeedSyncRuns.Add(syncRun);
        await db.SaveChangesAsync(ct);

        try
        {
            using var client = _httpClientFactory.CreateClient();
            using var request = new HttpRequestMessage(HttpMethod.Post, $"{profile.FeedEndpointUrl.TrimEnd('/')}/feed/sync")
            {
                Content = new StringContent("{}", System.Text.Encoding.UTF8, "application/json")
            };
            // The branch order matters: ApiKey with a token sends it as Bearer, and OAuth fetches
            // a token. ApiKey without a token falls through to the throw. Any other mode sends no
            // Authorization header.
            if (AuthenticationModeOf(profile) == BankFeedAuthenticationMode.ApiKey && !string.IsNullOrWhiteSpace(profile.ApiToken))
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                    "Bearer",
                    profile.ApiToken);
            }
            else if (AuthenticationModeOf(profile) == BankFeedAuthenticationMode.OAuthClientCredentials)
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(
                    "Bearer",
                    await GetOAuthAccessTokenAsync(profile, ct));
            }
            else if (AuthenticationModeOf(profile) == BankFeedAuthenticationMode.ApiKey)
            {
                throw new InvalidOperationException("Chưa cấu hình API key an toàn cho nguồn dữ liệu ngân hàng.");
            }

            using HttpResponseMessage response = await client.SendAsync(request, ct);
            // The body is read whatever the status code, so the processor can record the
            // provider's error details.
            string? responseBody = await response.Content.ReadAsStringAsync(ct);

            var httpResult = await ProcessHttpFeedSyncResponseAsync(
                db,
                profile,
                syncRun,
                response.IsSuccessStatusCode,
                (int)response.StatusCode,
                responseBody,
                ct);
            return ToDto(httpResult);
        }
        catch (Exception ex)
        {
            // Any exception inside the try, including from the token fetch or the response
            // processor, is stored here and a failed run is returned. A missing or inactive
            // profile throws before the try and still propagates to the caller.
            syncRun.Status = BankFeedSyncStatus.Failed;
            syncRun.ErrorMessage = ex.Message;
            syncRun.CompletedAtUtc = DateTime.UtcNow;
            profile.LastSyncStatus = BankFeedSyncStatus.Failed;
            profile.LastSyncAtUtc = syncRun.CompletedAtUtc;
            profile.UpdatedAtUtc = DateTime.UtcNow;
            await db.SaveChangesAsync(ct);
            return ToDto(syncRun);
        }
    }
}

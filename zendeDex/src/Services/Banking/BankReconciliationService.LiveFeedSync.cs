/*
 * Pulls bank transactions from a connection profile's feed endpoint and imports them as a bank
 * statement, logging each attempt as a sync run. The run row is saved as Running before the HTTP
 * call, then updated to Success or Failed in the same context, along with the profile's last-sync
 * fields. Errors after the run exists are caught and recorded, so callers get a DTO and must check
 * its status. Only a missing profile or endpoint throws out of the method.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using zendeDex.Database;
using zendeDex.Models.Banking;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Banking;

public sealed partial class BankReconciliationService
{
    public async Task<BankFeedSyncRunDto?> RunLiveFeedSyncAsync(
        Guid companyId,
        Guid connectionProfileId,
        string triggeredBy = "System",
        CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);

        var profile = await db.BankFeedConnectionProfiles
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == connectionProfileId, ct);

        // These checks run before any run row exists, so these errors leave no sync history.
        if (profile is null)
            throw new InvalidOperationException("Feed connection profile not found.");

        if (string.IsNullOrWhiteSpace(profile.FeedEndpointUrl))
            throw new InvalidOperationException("Feed endpoint URL is required for live sync.");

        var run = new BankFeedSyncRun
        {
            CompanyId = companyId,
            ConnectionProfileId = profile.Id,
            ProviderName = profile.ProviderName,
            AccountName = profile.AccountName,
            StartedAtUtc = DateTime.UtcNow,
            Status = "Running"
        };
        run.TriggeredBy = string.IsNullOrWhiteSpace(triggeredBy) ? "System" : triggeredBy.Trim();

        // Saving here gives the run an identity and makes the Running record visible while the
        // fetch is in progress.
        db.BankFeedSyncRuns.Add(run);
        await db.SaveChangesAsync(ct);

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, profile.FeedEndpointUrl);
            // The bearer header is sent only when a token is stored; otherwise the request goes
            // out unauthenticated.
            if (!string.IsNullOrWhiteSpace(profile.ApiToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", profile.ApiToken);

            using var response = await FeedHttpClient.SendAsync(request, ct);
            response.EnsureSuccessStatusCode();
            var payload = await response.Content.ReadAsStringAsync(ct);

            // The payload goes through the same parser as file imports, using a default column
            // mapping.
            var txs = ParseTransactions(payload, new BankImportColumnMapping());
            // An empty feed counts as a failure and is recorded as a Failed run, not an empty
            // statement.
            if (txs.Count == 0)
                throw new InvalidOperationException("Live feed returned no transactions.");

            var today = DateTime.Today;
            // The period runs from the first of the current local month to today. Because the
            // beginning balance is zero, the ending balance is the net of the amounts: 100 and -40
            // give 60.
            var statementId = await ImportStatementAsync(companyId, new BankStatementImportRequest
            {
                StatementName = $"{profile.ProviderName} Live Sync {today:yyyy-MM-dd}",
                BankAccountName = profile.AccountName,
                StatementDate = today,
                PeriodStart = new DateTime(today.Year, today.Month, 1),
                PeriodEnd = today,
                BeginningBalance = 0m,
                EndingBalance = txs.Sum(x => x.Amount),
                SourceFileName = $"LiveFeed_{profile.ProviderName}_{DateTime.UtcNow:yyyyMMddHHmmss}.csv",
                Transactions = txs
            }, ct);

            run.Status = "Success";
            run.CompletedAtUtc = DateTime.UtcNow;
            run.ImportedStatementId = statementId;
            run.ImportedTransactionCount = txs.Count;
            run.ErrorMessage = string.Empty;

            profile.LastSyncAtUtc = run.CompletedAtUtc;
            profile.LastSyncStatus = "Success";
            profile.UpdatedAtUtc = DateTime.UtcNow;

            await db.SaveChangesAsync(ct);
            return ToSyncRunDto(run);
        }
        catch (Exception ex)
        {
            // Any exception from the fetch, parse or import lands here. Its message is stored on
            // the run, and the method returns normally rather than rethrowing.
            run.Status = "Failed";
            run.CompletedAtUtc = DateTime.UtcNow;
            run.ErrorMessage = ex.Message;
            profile.LastSyncAtUtc = run.CompletedAtUtc;
            profile.LastSyncStatus = "Failed";
            profile.UpdatedAtUtc = DateTime.UtcNow;

            await db.SaveChangesAsync(ct);
            return ToSyncRunDto(run);
        }
    }
}

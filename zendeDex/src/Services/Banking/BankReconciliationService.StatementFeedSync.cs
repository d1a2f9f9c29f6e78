/*
 * Records a bank feed sync as a run row, imports the statement, then marks the run and its
 * connection profile as succeeded or failed. The run is saved through its own context before the
 * import starts. Completion and failure are each written through a fresh context that reloads the
 * run and profile by company and id. Exceptions from the import or completion steps become a
 * Failed run result instead of reaching the caller.
 */
using zendeDex.Database;
using zendeDex.Models.Banking;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Banking;

public sealed partial class BankReconciliationService
{
    public async Task<BankFeedSyncRunDto> SyncBankFeedAsync(
        Guid companyId,
        Guid connectionProfileId,
        BankStatementImportRequest request,
        string triggeredBy,
        CancellationToken ct = default)
    {
        // Declared outside the using block so its Id stays available after that context is
        // disposed.
        BankFeedSyncRun run;
        await using (var db = _dbFactory.CreateDbContext(companyId))
        {
            var profile = await db.BankFeedConnectionProfiles.FirstOrDefaultAsync(
                x => x.CompanyId == companyId && x.Id == connectionProfileId,
                ct);
            // This throw happens before the try, so no run is recorded and the caller gets the
            // exception.
            if (profile == null)
                throw new InvalidOperationException("Feed connection profile not found.");

            run = new BankFeedSyncRun
            {
                CompanyId = companyId,
                ConnectionProfileId = profile.Id,
                ProviderName = profile.ProviderName,
                AccountName = profile.AccountName,
                StartedAtUtc = DateTime.UtcNow,
                Status = "Running",
                TriggeredBy = string.IsNullOrWhiteSpace(triggeredBy) ? "System" : triggeredBy.Trim()
            };

            db.BankFeedSyncRuns.Add(run);
            await db.SaveChangesAsync(ct);
        }

        try
        {
            var importedStatementId = await ImportStatementAsync(companyId, request, ct);
            await using var completionDb = _dbFactory.CreateDbContext(companyId);
            // FirstOrDefaultAsync means a missing profile leaves only the run updated.
            var completionProfile = await completionDb.BankFeedConnectionProfiles.FirstOrDefaultAsync(
                x => x.CompanyId == companyId && x.Id == connectionProfileId,
                ct);
            // FirstAsync throws when the run row is absent, which sends control to the catch
            // below.
            var completionRun = await completionDb.BankFeedSyncRuns.FirstAsync(x => x.CompanyId == companyId && x.Id == run.Id, ct);
            completionRun.Status = "Success";
            completionRun.CompletedAtUtc = DateTime.UtcNow;
            completionRun.ImportedStatementId = importedStatementId;
            // The count is taken from the request, not from what the import stored.
            completionRun.ImportedTransactionCount = request.Transactions.Count;
            completionRun.ErrorMessage = string.Empty;
            if (completionProfile != null)
            {
                // The profile gets the run's exact completion time, while UpdatedAtUtc reads the
                // clock again.
                completionProfile.LastSyncAtUtc = completionRun.CompletedAtUtc;
                completionProfile.LastSyncStatus = "Success";
                completionProfile.UpdatedAtUtc = DateTime.UtcNow;
            }
            await completionDb.SaveChangesAsync(ct);
            return ToSyncRunDto(completionRun);
        }
        catch (Exception ex)
        {
            await using var failureDb = _dbFactory.CreateDbContext(companyId);
            var failureProfile = await failureDb.BankFeedConnectionProfiles.FirstOrDefaultAsync(
                x => x.CompanyId == companyId && x.Id == connectionProfileId,
                ct);
            var failureRun = await failureDb.BankFeedSyncRuns.FirstAsync(x => x.CompanyId == companyId && x.Id == run.Id, ct);
            failureRun.Status = "Failed";
            failureRun.CompletedAtUtc = DateTime.UtcNow;
            // Only the exception message is stored, not its type or stack trace.
            failureRun.ErrorMessage = ex.Message;
            if (failureProfile != null)
            {
                failureProfile.LastSyncAtUtc = failureRun.CompletedAtUtc;
                failureProfile.LastSyncStatus = "Failed";
                failureProfile.UpdatedAtUtc = DateTime.UtcNow;
            }
            await failureDb.SaveChangesAsync(ct);
            return ToSyncRunDto(failureRun);
        }
    }
}

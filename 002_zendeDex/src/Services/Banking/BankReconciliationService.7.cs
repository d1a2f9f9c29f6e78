using zendeDex.Database;
using zendeDex.Models.Banking;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Banking;

public sealed partial class BankReconciliationService
{
    public async Task<IReadOnlyList<BankFeedSyncRunDto>> GetRecentBankFeedRunsCoreAsync(Guid companyId, int take, CancellationToken ct)
    {
        // Keeps the page size between 1 and 200, so zero or negative requests still return the
        // newest run.
        take = Math.Clamp(take, 1, 200);
        await using var db = _dbFactory.CreateDbContext(companyId);

        var rows = await db.BankFeedSyncRuns
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.StartedAtUtc)
            .Take(take)
            .ToListAsync(ct);

        // Runs are loaded first and then mapped in memory, newest first.
        return rows
            .Select(x => new BankFeedSyncRunDto
            {
                Id = x.Id,
                ConnectionProfileId = x.ConnectionProfileId,
                ProviderName = x.ProviderName,
                AccountName = x.AccountName,
                StartedAtUtc = x.StartedAtUtc,
                CompletedAtUtc = x.CompletedAtUtc,
                Status = x.Status,
                ImportedStatementId = x.ImportedStatementId,
                ImportedTransactionCount = x.ImportedTransactionCount,
                ErrorMessage = x.ErrorMessage,
                TriggeredBy = x.TriggeredBy
            })
            .ToList();
    }

    public async Task<IReadOnlyList<BankStatementOption>> GetStatementOptionsCoreAsync(Guid companyId, CancellationToken ct)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);

        var statements = await db.BankStatementImports
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.PeriodEnd)
            .ToListAsync(ct);

        return statements
            .Select(x => new BankStatementOption
            {
                StatementId = x.Id,
                Label = $"{x.StatementName} ({x.PeriodStart:yyyy-MM-dd} to {x.PeriodEnd:yyyy-MM-dd})",
                PeriodStart = x.PeriodStart.Date,
                PeriodEnd = x.PeriodEnd.Date,
                BeginningBalance = Round2(x.BeginningBalance),
                EndingBalance = Round2(x.EndingBalance)
            })
            .ToList();
    }

    public async Task<IReadOnlyList<string>> GetThresholdProfileKeysAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);
        var keys = await db.BankMatchingThresholdProfiles
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderBy(x => x.ProfileKey)
            .Select(x => x.ProfileKey)
            .ToListAsync(ct);

        // "Default" is always offered, even before it has a stored row. Distinct then removes any
        // stored key that differs from it only by case.
        if (!keys.Contains("Default", StringComparer.OrdinalIgnoreCase))
            keys.Insert(0, "Default");

        return keys.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    public async Task<BankMatchingThresholds> GetThresholdsAsync(Guid companyId, string? profileKey, CancellationToken ct = default)
    {
        profileKey = NormalizeProfileKey(profileKey);
        await using var db = _dbFactory.CreateDbContext(companyId);
        var row = await db.BankMatchingThresholdProfiles
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.ProfileKey == profileKey, ct);

        // A profile with no stored row falls back to the default thresholds.
        if (row is null)
            return new BankMatchingThresholds();

        return SanitizeThresholds(new BankMatchingThresholds
        {
            HighConfidencePercent = row.HighConfidencePercent,
            MediumConfidencePercent = row.MediumConfidencePercent,
            AutoClearThresholdPercent = row.AutoClearThresholdPercent,
            SuspiciousDateDistanceDays = row.SuspiciousDateDistanceDays,
            SuspiciousDescriptionSimilarityPercent = row.SuspiciousDescriptionSimilarityPercent
        });
    }

    /// <summary>
    /// Builds the reconciliation view for one statement: bank rows in date order with running
    /// balances, beside the linked ledger account's journal lines for the same period. Throws when
    /// the statement is not found for this company.
    /// </summary>
    public async Task<BankReconciliationWorkspace> GetWorkspaceAsync(
        Guid companyId,
        Guid statementId,
        BankMatchingThresholds thresholds,
        CancellationToken ct = default)
    {
        // Thresholds supplied by the caller are sanitized as well, not only those loaded from
        // storage.
        thresholds = SanitizeThresholds(thresholds);

        await using var db = _dbFactory.CreateDbContext(companyId);

        var statement = await db.BankStatementImports
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == statementId, ct)
            ?? throw new InvalidOperationException("Selected source statement was not found.");

        var bankEntries = await db.BankTransactionEntries
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId
                        && x.StatementImportId == statementId
                        && x.TransactionDate >= statement.PeriodStart.Date
                        && x.TransactionDate <= statement.PeriodEnd.Date)
            .OrderBy(x => x.TransactionDate)
            .ThenBy(x => x.CreatedUtc)
            .ToListAsync(ct);

        var startingBalance = Round2(statement.BeginningBalance);
        var runningBalance = startingBalance;
        var orderedBankRows = new List<BankTransaction>(bankEntries.Count);
        foreach (var row in bankEntries)
        {
            var amount = Round2(row.Amount);
            // Debits lower the balance and every other direction raises it, so a direction value
            // other than "Debit" is counted as a credit. Example: beginning 1000.00, debit 250.00,
            // then credit 40.10 gives running balances of 750.00 and 790.10.
            var signed = string.Equals(row.Direction, "Debit", StringComparison.OrdinalIgnoreCase) ? -amount : amount;
            // Rounding after each step keeps every running balance at two decimals, so the last
            // row's balance equals the ending balance passed to the workspace.
            runningBalance = Round2(runningBalance + signed);
            orderedBankRows.Add(new BankTransaction(
                row.Id,
                AlreadyClearedBank: false,
                row.TransactionDate.Date,
                string.IsNullOrWhiteSpace(row.Reference) ? row.ExternalTransactionId : row.Reference,
                BuildLayoutNarrative(row.Merchant, row.Description),
                Round2(row.Amount),
                row.Direction,
                BuildLayoutCode(row.Direction),
                runningBalance));
        }

        // The ending balance is computed from the rows, not read from the statement, so it differs
        // from the imported EndingBalance when rows are missing or fall outside the period.
        var endingBalance = runningBalance;

        // With no LinkedLedgerCode the filter matches no account and the ledger side is empty. The
        // code is compared without regard to case.
        var ledgerTransactions = await db.ChartOfAccounts
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId
                        && x.IsBankAccount
                        && x.AllowPosting
                        && x.IsActive
                        && !string.IsNullOrWhiteSpace(statement.LinkedLedgerCode)
                        && x.AccountCode.ToLower() == statement.LinkedLedgerCode!.ToLower())
            .SelectMany(account => account.JournalLines
                .Where(line => line.TransactionDate.Date >= statement.PeriodStart.Date
                                && line.TransactionDate.Date <= statement.PeriodEnd.Date)
                .Select(line => new LedgerBookTransaction(
                    line.Id,
                    line.TransactionDate.Date,
                    line.IsDebit ? Round2(line.Amount) : 0m,
                    line.IsDebit ? 0m : Round2(line.Amount),
                    line.Narrative,
                    line.Reference,
                    account.AccountCode,
                    account.AccountName)))
            .ToListAsync(ct);

        return BuildWorkspace(statement, startingBalance, endingBalance, orderedBankRows, ledgerTransactions, thresholds);
    }
}

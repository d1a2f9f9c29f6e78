using System.Globalization;
using System.Text.Json;
using zendeDex.Database;
using zendeDex.Models.Banking;
using zendeDex.Services.Security;

namespace zendeDex.Services.Banking;

/// <summary>
/// Shared helpers of the reconciliation pieces: rounding, profile keys, threshold limits, CSV
/// parsing and the feed HTTP client.
/// </summary>
public sealed partial class BankReconciliationService
{
    private static readonly AppAuthorizationService AuthorizationService = new();
    private static readonly HttpClient FeedHttpClient = new() { Timeout = TimeSpan.FromSeconds(60) };
    private readonly FeedClientFactory _httpClientFactory = new();

    /// <summary>
    /// Hands out a client per sync request; the caller disposes it.
    /// </summary>
    private sealed class FeedClientFactory
    {
        public HttpClient CreateClient() => new() { Timeout = TimeSpan.FromSeconds(60) };
    }

    /// <summary>
    /// A profile with an API token sends it as a bearer key; one without sends no credentials.
    /// </summary>
    private static BankFeedAuthenticationMode AuthenticationModeOf(BankFeedConnectionProfile profile) =>
        string.IsNullOrWhiteSpace(profile.ApiToken) ? BankFeedAuthenticationMode.None : BankFeedAuthenticationMode.ApiKey;

    /// <summary>
    /// Client-credentials grant against {feed}/oauth/token: the external account id is the client id
    /// and the API token the client secret. Throws when the provider gives no access token.
    /// </summary>
    private async Task<string> GetOAuthAccessTokenAsync(BankFeedConnectionProfile profile, CancellationToken ct)
    {
        using var client = _httpClientFactory.CreateClient();
        using var response = await client.PostAsync(
            $"{profile.FeedEndpointUrl.TrimEnd('/')}/oauth/token",
            new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "client_credentials",
                ["client_id"] = profile.ExternalAccountId,
                ["client_secret"] = profile.ApiToken
            }),
            ct);
        var body = await response.Content.ReadAsStringAsync(ct);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"Token request failed ({(int)response.StatusCode}).");

        using var doc = JsonDocument.Parse(body);
        return doc.RootElement.TryGetProperty("access_token", out var token) && !string.IsNullOrWhiteSpace(token.GetString())
            ? token.GetString()!
            : throw new InvalidOperationException("Token response holds no access_token.");
    }

    /// <summary>
    /// Completes a sync run from the provider's answer. An error status fails the run with the
    /// status code; a success body is read as a CSV statement (Date, Description, Amount, Type) and
    /// imported for the month to date, like a live feed.
    /// </summary>
    private async Task<BankFeedSyncRun> ProcessHttpFeedSyncResponseAsync(
        CompanyDbContext db,
        BankFeedConnectionProfile profile,
        BankFeedSyncRun syncRun,
        bool isSuccessStatusCode,
        int statusCode,
        string? responseBody,
        CancellationToken ct)
    {
        if (!isSuccessStatusCode)
            throw new InvalidOperationException($"Bank feed sync returned HTTP {statusCode}.");

        var txs = ParseTransactions(responseBody ?? string.Empty, new BankImportColumnMapping());
        if (txs.Count == 0)
            throw new InvalidOperationException("Bank feed sync returned no transactions.");

        var today = DateTime.Today;
        var statementId = await ImportStatementAsync(profile.CompanyId, new BankStatementImportRequest
        {
            StatementName = $"{profile.ProviderName} Sync {today:yyyy-MM-dd}",
            BankAccountName = profile.AccountName,
            StatementDate = today,
            PeriodStart = new DateTime(today.Year, today.Month, 1),
            PeriodEnd = today,
            BeginningBalance = 0m,
            EndingBalance = txs.Sum(x => x.Amount),
            SourceFileName = $"FeedSync_{profile.ProviderName}_{DateTime.UtcNow:yyyyMMddHHmmss}.csv",
            Transactions = txs
        }, ct);

        syncRun.Status = BankFeedSyncStatus.Success;
        syncRun.CompletedAtUtc = DateTime.UtcNow;
        syncRun.ImportedStatementId = statementId;
        syncRun.ImportedTransactionCount = txs.Count;
        syncRun.ErrorMessage = string.Empty;
        profile.LastSyncAtUtc = syncRun.CompletedAtUtc;
        profile.LastSyncStatus = BankFeedSyncStatus.Success;
        profile.UpdatedAtUtc = DateTime.UtcNow;
        await db.SaveChangesAsync(ct);
        return syncRun;
    }

    private static BankFeedSyncRunDto ToDto(BankFeedSyncRun run) => ToSyncRunDto(run);

    private static decimal Round2(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Trimmed key; blank means the "Default" profile.
    /// </summary>
    private static string NormalizeProfileKey(string? profileKey) =>
        string.IsNullOrWhiteSpace(profileKey) ? "Default" : profileKey.Trim();

    /// <summary>
    /// Percentages are held to 0..100 and the day window to 0..365; medium never exceeds high.
    /// A null argument gives the defaults.
    /// </summary>
    private static BankMatchingThresholds SanitizeThresholds(BankMatchingThresholds? thresholds)
    {
        thresholds ??= new BankMatchingThresholds();
        var high = Math.Clamp(thresholds.HighConfidencePercent, 0m, 100m);
        return new BankMatchingThresholds
        {
            HighConfidencePercent = high,
            MediumConfidencePercent = Math.Min(Math.Clamp(thresholds.MediumConfidencePercent, 0m, 100m), high),
            AutoClearThresholdPercent = Math.Clamp(thresholds.AutoClearThresholdPercent, 0m, 100m),
            SuspiciousDateDistanceDays = Math.Clamp(thresholds.SuspiciousDateDistanceDays, 0, 365),
            SuspiciousDescriptionSimilarityPercent = Math.Clamp(thresholds.SuspiciousDescriptionSimilarityPercent, 0m, 100m)
        };
    }

    private static string NormalizeDescription(string description) => BankMatchingEngine.Normalize(description);

    private static BankFeedSyncRunDto ToSyncRunDto(BankFeedSyncRun run) => new()
    {
        Id = run.Id,
        ConnectionProfileId = run.ConnectionProfileId,
        ProviderName = run.ProviderName,
        AccountName = run.AccountName,
        StartedAtUtc = run.StartedAtUtc,
        CompletedAtUtc = run.CompletedAtUtc,
        Status = run.Status,
        ErrorMessage = run.ErrorMessage,
        TriggeredBy = run.TriggeredBy,
        ImportedStatementId = run.ImportedStatementId,
        ImportedTransactionCount = run.ImportedTransactionCount
    };

    /// <summary>
    /// Splits one CSV line; quoted fields may hold commas and doubled quotes.
    /// </summary>
    private static List<string> ParseCsvLine(string line)
    {
        var fields = new List<string>();
        var current = new System.Text.StringBuilder();
        var inQuotes = false;
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (inQuotes)
            {
                if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { current.Append('"'); i++; }
                else if (c == '"') inQuotes = false;
                else current.Append(c);
            }
            else if (c == '"') inQuotes = true;
            else if (c == ',') { fields.Add(current.ToString()); current.Clear(); }
            else current.Append(c);
        }

        fields.Add(current.ToString());
        return fields;
    }

    private static readonly string[] DateFormats = ["yyyy-MM-dd", "MM/dd/yyyy", "M/d/yyyy", "MM/dd/yy", "M/d/yy", "yyyy/MM/dd", "dd-MMM-yyyy"];

    private static bool TryParseDate(string value, out DateTime date) =>
        DateTime.TryParseExact(value.Trim(), DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
        || DateTime.TryParse(value.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.None, out date);

    /// <summary>
    /// Accepts currency signs, thousands separators and accounting negatives: "(1,250.00)" is
    /// -1250.00.
    /// </summary>
    private static bool TryParseDecimal(string value, out decimal amount)
    {
        var text = value.Trim().Replace("$", string.Empty).Replace(",", string.Empty).Replace(" ", string.Empty);
        var negative = text.StartsWith('(') && text.EndsWith(')');
        if (negative) text = text[1..^1];
        var ok = decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount);
        if (ok && negative) amount = -Math.Abs(amount);
        return ok;
    }

    /// <summary>
    /// A debit-type row is always an outflow and a credit-type row always an inflow, whatever sign
    /// the file used; other types keep the file's sign.
    /// </summary>
    private static decimal NormalizeAmount(decimal amount, string type)
    {
        var t = (type ?? string.Empty).Trim().ToLowerInvariant();
        if (t is "debit" or "dr" or "withdrawal" or "check" or "fee" or "payment") return -Math.Abs(amount);
        if (t is "credit" or "cr" or "deposit") return Math.Abs(amount);
        return amount;
    }

    private static string GuessType(decimal amount) => amount < 0m ? "Debit" : "Credit";
}

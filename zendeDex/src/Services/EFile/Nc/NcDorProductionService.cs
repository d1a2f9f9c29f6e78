/*
 * Loads NC DOR credentials from the credential vault, checks that they are complete, picks the
 * submit endpoint for the current e-file environment, and supplies an OAuth access token.
 * RetrieveOrRefreshTokenAsync returns the vault's cached token while it has more than two minutes
 * left. Otherwise it sends a client-credentials request to the environment's token endpoint,
 * encrypts and saves the new token and its expiry back to the vault, and logs the refresh. The
 * result classes at the end carry validation errors, token data and the parsed token response.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using System.Text.Json;
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Services.EFile.Compliance;
using zendeDex.Services.Security;

namespace zendeDex.Services.EFile.Nc;

public sealed class NcDorProductionService
{
    private readonly CredentialVaultService _vaultService;
    private readonly ISettingsService _settingsService;
    private readonly EFileComplianceLogger _complianceLogger;
    private readonly HttpClient _httpClient;

    public NcDorProductionService(
        CredentialVaultService vaultService,
        ISettingsService settingsService,
        EFileComplianceLogger complianceLogger,
        HttpClient? httpClient = null)
    {
        _vaultService = vaultService;
        _settingsService = settingsService;
        _complianceLogger = complianceLogger;
        // When no client is injected, a private one with a 45-second timeout is created and reused
        // for every token request this service makes.
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(45) };
    }

    public async Task<NcCredentialValidationResult> ValidateCredentialsAsync(Guid? companyId = null, CancellationToken cancellationToken = default)
    {
        // A company id selects that company's credentials, and without one the vault's default
        // overload is used. The same choice decides where a refreshed token is saved later.
        var creds = companyId.HasValue
            ? await _vaultService.LoadNcDorCredentialsAsync(companyId.Value, cancellationToken)
            : await _vaultService.LoadNcDorCredentialsAsync(cancellationToken);
        var errors = new List<string>();

        // Errors accumulate rather than returning early, so the caller sees every missing field at
        // once. A null credential set yields the single "not configured" error.
        if (creds == null)
        {
            errors.Add("NC DOR credentials are not configured.");
        }
        else
        {
            if (string.IsNullOrWhiteSpace(creds.ApiKey))
            {
                errors.Add("NC ApiKey is required.");
            }
            if (string.IsNullOrWhiteSpace(creds.ClientId))
            {
                errors.Add("NC ClientId is required.");
            }
            if (string.IsNullOrWhiteSpace(creds.ClientSecretEncrypted))
            {
                errors.Add("NC ClientSecret is required.");
            }
        }

        // The outcome is logged whether or not validation passed. The detail is "Valid", or the
        // errors joined with "; ".
        await _complianceLogger.LogCredentialAccessAsync(
            "NC",
            "Validate",
            errors.Count == 0,
            errors.Count == 0 ? "Valid" : string.Join("; ", errors),
            cancellationToken);

        return new NcCredentialValidationResult
        {
            IsValid = errors.Count == 0,
            Errors = errors
        };
    }

    public async Task<string> GetProductionEndpointAsync(CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken);
        // Any environment other than Production resolves to the test endpoint.
        return settings.CurrentEFileEnvironment == EFileEnvironment.Production
            ? settings.NcProductionEndpoint
            : settings.NcTestEndpoint;
    }

    public async Task<NcTokenResult> RetrieveOrRefreshTokenAsync(Guid? companyId = null, CancellationToken cancellationToken = default)
    {
        var creds = companyId.HasValue
            ? await _vaultService.LoadNcDorCredentialsAsync(companyId.Value, cancellationToken)
            : await _vaultService.LoadNcDorCredentialsAsync(cancellationToken);
        if (creds == null)
        {
            throw new InvalidOperationException("NC credentials are not configured.");
        }

        var now = DateTime.UtcNow;
        var existingToken = _vaultService.DecryptSecret(creds.OAuthTokenEncrypted);
        // The cached token is reused only if it decrypts to non-blank text and its stored expiry
        // is more than two minutes ahead. For example, an expiry of 10:05 checked at 10:02 is
        // reused, but checked at 10:04 it is refreshed.
        if (!string.IsNullOrWhiteSpace(existingToken) &&
            creds.TokenExpirationUtc.HasValue &&
            creds.TokenExpirationUtc.Value > now.AddMinutes(2))
        {
            return new NcTokenResult
            {
                AccessToken = existingToken,
                ExpiresUtc = creds.TokenExpirationUtc.Value,
                Refreshed = false
            };
        }

        var settings = await _settingsService.LoadAsync(cancellationToken);
        // The token endpoint follows the same environment rule as GetProductionEndpointAsync, and
        // a blank value stops here before any secret is decrypted.
        var tokenEndpoint = settings.CurrentEFileEnvironment == EFileEnvironment.Production
            ? settings.NcProductionTokenEndpoint
            : settings.NcTestTokenEndpoint;
        if (string.IsNullOrWhiteSpace(tokenEndpoint))
        {
            throw new InvalidOperationException("NC OAuth token endpoint is not configured.");
        }

        var clientSecret = _vaultService.DecryptSecret(creds.ClientSecretEncrypted);
        if (string.IsNullOrWhiteSpace(clientSecret))
        {
            throw new InvalidOperationException("NC ClientSecret is required.");
        }

        // The form body always carries grant_type=client_credentials. A scope is added, trimmed,
        // only when one is configured.
        var formBodyPairs = new List<KeyValuePair<string, string>>
        {
            new("grant_type", "client_credentials")
        };
        if (!string.IsNullOrWhiteSpace(settings.NcOAuthScope))
        {
            formBodyPairs.Add(new("scope", settings.NcOAuthScope.Trim()));
        }

        using var request = new HttpRequestMessage(HttpMethod.Post, tokenEndpoint)
        {
            Content = new FormUrlEncodedContent(formBodyPairs)
        };

        // Client id and decrypted secret go into a Basic header as Base64 of the UTF-8 text
        // "id:secret". The API key, when present, is sent trimmed as x-api-key.
        var basicAuth = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{creds.ClientId}:{clientSecret}"));
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", basicAuth);
        if (!string.IsNullOrWhiteSpace(creds.ApiKey))
        {
            request.Headers.Add("x-api-key", creds.ApiKey.Trim());
        }

        using var response = await _httpClient.SendAsync(request, cancellationToken);
        // The body is read before the status check so that a failure message carries both the
        // numeric status and the server's response text.
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"NC token request failed ({(int)response.StatusCode}): {text}");
        }

        // The JsonPropertyName attributes map access_token and expires_in. A literal JSON null
        // yields the parse error.
        var token = JsonSerializer.Deserialize<NcOAuthTokenResponse>(text, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        }) ?? throw new InvalidOperationException("NC token response could not be parsed.");

        if (string.IsNullOrWhiteSpace(token.AccessToken))
        {
            throw new InvalidOperationException("NC token response did not include access_token.");
        }

        // A missing or non-positive expires_in is treated as one hour. The stored expiry is cut by
        // 60 seconds, with a floor of 60: expires_in 3600 gives now plus 3540 seconds, and
        // expires_in 90 gives now plus 60 seconds.
        var expiresInSeconds = token.ExpiresIn > 0 ? token.ExpiresIn : 3600;
        var refreshedToken = token.AccessToken;
        // The loaded credential object is updated in place and saved back through the same
        // company-or-default choice used to load it, so the next call can reuse the token.
        creds.OAuthTokenEncrypted = _vaultService.EncryptSecret(refreshedToken);
        creds.TokenExpirationUtc = now.AddSeconds(Math.Max(60, expiresInSeconds - 60));

        if (companyId.HasValue)
        {
            await _vaultService.SaveNcDorCredentialsAsync(companyId.Value, creds, cancellationToken);
        }
        else
        {
            await _vaultService.SaveNcDorCredentialsAsync(creds, cancellationToken);
        }

        // Only a successful refresh is logged here. Every failure above throws before reaching
        // this point.
        await _complianceLogger.LogSubmissionAttemptAsync(
            "NC",
            settings.CurrentEFileEnvironment,
            succeeded: true,
            details: $"OAuth token refreshed via endpoint {tokenEndpoint}.",
            cancellationToken: cancellationToken);

        return new NcTokenResult
        {
            AccessToken = refreshedToken,
            ExpiresUtc = creds.TokenExpirationUtc.Value,
            Refreshed = true
        };
    }
}

/// <summary>
/// Shape of the token endpoint's JSON reply. ExpiresIn stays 0 when the field is absent, which
/// RetrieveOrRefreshTokenAsync replaces with 3600.
/// </summary>
public sealed class NcOAuthTokenResponse
{
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; } = string.Empty;

    [JsonPropertyName("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonPropertyName("token_type")]
    public string TokenType { get; set; } = string.Empty;

    [JsonPropertyName("scope")]
    public string Scope { get; set; } = string.Empty;
}

public sealed class NcCredentialValidationResult
{
    public bool IsValid { get; set; }

    public List<string> Errors { get; set; } = [];
}

/// <summary>
/// Refreshed is false when the cached vault token was returned, and true after a new token request.
/// </summary>
public sealed class NcTokenResult
{
    public string AccessToken { get; set; } = string.Empty;

    public DateTime ExpiresUtc { get; set; }

    public bool Refreshed { get; set; }
}

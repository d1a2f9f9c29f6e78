using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using zendeDex.Models.EFile;
using zendeDex.Models.Provider;
using zendeDex.Services.Security;

namespace zendeDex.Services.ACH;

/// <summary>
/// Dwolla API client: an OAuth client-credentials token from the stored key and secret, then
/// <c>POST /transfers</c> between two funding sources. The transfer id is the last segment of the
/// returned Location.
/// </summary>
public sealed class DwollaAchClient : IDwollaAchClient
{
    private readonly ProviderPlatformOptions _options;
    private readonly CredentialVaultService _credentialVault;
    /// <summary>
    /// Each client owns one HttpClient with a 60-second timeout, shared by every token and transfer
    /// request it makes.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(60) };

    public DwollaAchClient(ProviderPlatformOptions options, CredentialVaultService credentialVault)
    {
        _options = options;
        _credentialVault = credentialVault;
    }

    /// <summary>
    /// Only the provider kind and base URL are checked here. The key and secret are checked in
    /// ConnectAsync, which throws when they are missing.
    /// </summary>
    public bool IsConfigured => _options.AchProvider == AchProviderKind.Dwolla && !string.IsNullOrWhiteSpace(_options.DwollaApiBaseUrl);

    public async Task<string> CreateTransferAsync(DwollaTransferRequest request, CancellationToken cancellationToken = default)
    {
        // A fresh token is requested for every transfer. Tokens are never cached.
        var api = await DwollaApi.ConnectAsync(_httpClient, _options, _credentialVault, request.CompanyId, cancellationToken).ConfigureAwait(false);
        // The body is a dictionary so that correlationId can be left out when blank. The amount is
        // sent with two decimals and a dot in any culture, so 1234.5 becomes "1234.50".
        var body = new Dictionary<string, object>
        {
            ["_links"] = new
            {
                source = new { href = api.Url($"funding-sources/{request.SourceFundingSourceId}") },
                destination = new { href = api.Url($"funding-sources/{request.DestinationFundingSourceId}") }
            },
            ["amount"] = new { currency = "USD", value = request.Amount.ToString("0.00", CultureInfo.InvariantCulture) }
        };
        if (!string.IsNullOrWhiteSpace(request.CorrelationId))
        {
            body["correlationId"] = request.CorrelationId;
        }

        return await api.PostAsync("transfers", body, cancellationToken).ConfigureAwait(false);
    }
}

/// <summary>ACH client used when no credential vault is available: it creates nothing at a provider and returns local stub transfer ids.</summary>
public sealed class StubDwollaAchClient : IDwollaAchClient
{
    /// <summary>
    /// Always false, so AchProviderService never sends through this client and records stub
    /// transfers instead.
    /// </summary>
    public bool IsConfigured => false;

    public Task<string> CreateTransferAsync(DwollaTransferRequest request, CancellationToken cancellationToken = default)
        => Task.FromResult($"stub-{Guid.NewGuid():N}");
}

/// <summary>One authorized Dwolla API session (base address and bearer token).</summary>
internal sealed class DwollaApi
{
    private readonly HttpClient _httpClient;
    private readonly string _baseUrl;
    private readonly string _token;

    private DwollaApi(HttpClient httpClient, string baseUrl, string token)
    {
        _httpClient = httpClient;
        _baseUrl = baseUrl;
        _token = token;
    }

    /// <summary>Company credentials first, then the workspace ones.</summary>
    public static async Task<ProviderPlatformCredentials?> LoadCredentialsAsync(
        CredentialVaultService vault,
        Guid companyId,
        CancellationToken cancellationToken)
        => await vault.LoadProviderPlatformCredentialsAsync(companyId, cancellationToken).ConfigureAwait(false)
            ?? await vault.LoadProviderPlatformCredentialsAsync(cancellationToken).ConfigureAwait(false);

    public static async Task<DwollaApi> ConnectAsync(
        HttpClient httpClient,
        ProviderPlatformOptions options,
        CredentialVaultService vault,
        Guid companyId,
        CancellationToken cancellationToken)
    {
        var credentials = await LoadCredentialsAsync(vault, companyId, cancellationToken).ConfigureAwait(false);
        var key = credentials?.DwollaKey?.Trim();
        var secret = string.IsNullOrWhiteSpace(credentials?.DwollaSecretEncrypted)
            ? string.Empty
            : vault.DecryptSecret(credentials.DwollaSecretEncrypted);
        // Fails before any network call when no key or no secret is saved.
        if (!options.IsDwollaConfigured(key, secret))
        {
            throw new InvalidOperationException("Dwolla API key/secret are not saved in Provider Admin credentials.");
        }

        // Trailing slashes are removed so that Url joins with exactly one slash. A base ending in
        // '/' would otherwise give '//token'.
        var baseUrl = options.DwollaApiBaseUrl.Trim().TrimEnd('/');
        using var request = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}/token")
        {
            Content = new FormUrlEncodedContent([new KeyValuePair<string, string>("grant_type", "client_credentials")])
        };
        // Client credentials go as HTTP Basic: the base64 of the UTF-8 text "key:secret".
        request.Headers.Authorization = new AuthenticationHeaderValue(
            "Basic",
            Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{key}:{secret}")));
        using var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        var payload = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            // The response body is put into the exception message.
            throw new InvalidOperationException($"Dwolla token request failed ({(int)response.StatusCode}): {payload}");
        }

        using var doc = JsonDocument.Parse(payload);
        // GetProperty throws if access_token is absent. The ?? only covers a JSON null.
        var token = doc.RootElement.GetProperty("access_token").GetString()
            ?? throw new InvalidOperationException("Dwolla token response has no access_token.");
        return new DwollaApi(httpClient, baseUrl, token);
    }

    /// <summary>
    /// Paths are relative and take no leading slash.
    /// </summary>
    public string Url(string path) => $"{_baseUrl}/{path}";

    /// <summary>Posts a HAL+JSON body and returns the id at the end of the created resource's Location.</summary>
    public async Task<string> PostAsync(string path, object body, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, Url(path)) { Content = JsonContent.Create(body) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/vnd.dwolla.v1.hal+json"));
        using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // A success status without a Location header is treated as a failure, since the id comes
        // from that header.
        if (!response.IsSuccessStatusCode || response.Headers.Location is null)
        {
            var payload = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            throw new InvalidOperationException($"Dwolla {path} request failed ({(int)response.StatusCode}): {payload}");
        }

        // A Location ending in "/transfers/abc/" gives "abc".
        return response.Headers.Location.OriginalString.TrimEnd('/').Split('/')[^1];
    }
}

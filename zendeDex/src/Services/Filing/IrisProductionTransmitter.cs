using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using zendeDex.Models.Provider;
using zendeDex.Services.Forms1099;
using zendeDex.Services.Security;

namespace zendeDex.Services.Filing;

/// <summary>
/// IRIS A2A transmission for one company: an OAuth client-credentials token from the stored IRIS
/// A2A client, the envelope posted to the intake endpoint, and the acknowledgment read from the
/// status/ack endpoint. Only used when the options name a real (non-placeholder) IRIS endpoint.
/// </summary>
public sealed class IrisProductionTransmitter
{
    private readonly ProviderPlatformOptions _options;
    private readonly CredentialVaultService _credentialVault;
    private readonly Guid _companyId;
    private readonly HttpClient _httpClient;

    public IrisProductionTransmitter(
        ProviderPlatformOptions options,
        CredentialVaultService credentialVault,
        Guid companyId,
        HttpClient httpClient)
    {
        _options = options;
        _credentialVault = credentialVault;
        _companyId = companyId;
        _httpClient = httpClient;
    }

    /// <summary>
    /// SubmitAsync and PollAcknowledgmentAsync do not check this flag themselves, so the caller has
    /// to check it before sending.
    /// </summary>
    public bool CanTransmit => !_options.IsMockIrisEndpoint;

    public async Task<Forms1099SubmissionReceipt> SubmitAsync(string envelopeXml, CancellationToken cancellationToken = default)
    {
        // A new token is requested on every submit and every poll; nothing is cached between
        // calls.
        var token = await GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
        using var request = new HttpRequestMessage(HttpMethod.Post, _options.IrisApiEndpoint)
        {
            Content = new StringContent(envelopeXml, Encoding.UTF8, "application/xml")
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The body is read before the status check so a failed request can report the server's
        // response text in the exception.
        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"IRIS intake rejected the transmission ({(int)response.StatusCode}): {body}");
        }

        // Matching on LocalName finds the element whatever namespace the response uses, and the
        // first match in document order wins. A success body that is not XML makes XDocument.Parse
        // throw.
        var receiptId = XDocument.Parse(body).Descendants().FirstOrDefault(x => x.Name.LocalName == "ReceiptId")?.Value;
        if (string.IsNullOrWhiteSpace(receiptId))
        {
            throw new InvalidOperationException("IRIS intake response has no receipt ID.");
        }

        // The polling URL is the status endpoint without a trailing slash plus the escaped receipt
        // ID. For example, an endpoint ending "/ack/" and receipt "R 1" give
        // ".../ack?receiptId=R%201".
        return new Forms1099SubmissionReceipt
        {
            ReceiptId = receiptId,
            PollingUrl = $"{_options.IrisStatusOrAckEndpoint.TrimEnd('/')}?receiptId={Uri.EscapeDataString(receiptId)}",
            Status = Forms1099AckStatus.Pending
        };
    }

    public async Task<Forms1099Acknowledgment> PollAcknowledgmentAsync(Forms1099SubmissionReceipt receipt, CancellationToken cancellationToken = default)
    {
        var token = await GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
        // The URL stored on the receipt is used as is, so a poll goes to the endpoint that was
        // configured when the receipt was made.
        using var request = new HttpRequestMessage(HttpMethod.Get, receipt.PollingUrl);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        var xml = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"IRIS status request failed ({(int)response.StatusCode}): {xml}");
        }

        var root = XDocument.Parse(xml).Root ?? throw new InvalidOperationException("IRIS acknowledgment XML missing root.");
        // Any other status text, or no Status element at all, maps to Pending, so an unknown value
        // reads as not yet decided.
        var status = root.Descendants().FirstOrDefault(x => x.Name.LocalName == "Status")?.Value switch
        {
            "Accepted" => Forms1099AckStatus.Accepted,
            "Rejected" => Forms1099AckStatus.Rejected,
            "PartiallyAccepted" => Forms1099AckStatus.PartiallyAccepted,
            _ => Forms1099AckStatus.Pending
        };
        // Codes and messages are collected into two separate lists in document order. Nothing here
        // pairs them, and the lists can differ in length.
        return new Forms1099Acknowledgment
        {
            Status = status,
            ErrorCodes = root.Descendants().Where(x => x.Name.LocalName == "ErrorCode").Select(x => x.Value).ToList(),
            ErrorMessages = root.Descendants().Where(x => x.Name.LocalName == "ErrorMessage").Select(x => x.Value).ToList(),
            RawContent = xml
        };
    }

    /// <summary>Company IRIS A2A client first, then the workspace one.</summary>
    private async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken)
    {
        // The workspace credentials are used only when the company lookup returns null. A company
        // record with blank fields does not fall back and fails the check below.
        var credentials = await _credentialVault.LoadProviderPlatformCredentialsAsync(_companyId, cancellationToken).ConfigureAwait(false)
            ?? await _credentialVault.LoadProviderPlatformCredentialsAsync(cancellationToken).ConfigureAwait(false);
        var clientId = credentials?.IrisA2aClientId?.Trim();
        // Decryption runs only for a non-blank stored secret. A blank one leaves an empty string,
        // which trips the required-value check.
        var secret = string.IsNullOrWhiteSpace(credentials?.IrisA2aClientSecretEncrypted)
            ? string.Empty
            : _credentialVault.DecryptSecret(credentials.IrisA2aClientSecretEncrypted);
        if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(secret))
        {
            throw new InvalidOperationException("IRIS A2A client ID/secret are required for live transmission.");
        }

        // The client ID and secret go in the form body rather than in a Basic authorization
        // header.
        using var content = new FormUrlEncodedContent(
        [
            new KeyValuePair<string, string>("grant_type", "client_credentials"),
            new KeyValuePair<string, string>("client_id", clientId),
            new KeyValuePair<string, string>("client_secret", secret)
        ]);
        using var response = await _httpClient.PostAsync(_options.IrisOAuthTokenEndpoint, content, cancellationToken).ConfigureAwait(false);
        var payload = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"IRIS token request failed ({(int)response.StatusCode}): {payload}");
        }

        using var doc = JsonDocument.Parse(payload);
        // GetProperty throws KeyNotFoundException when access_token is absent; the ?? only covers
        // a JSON null value.
        return doc.RootElement.GetProperty("access_token").GetString()
            ?? throw new InvalidOperationException("IRIS token response has no access_token.");
    }
}

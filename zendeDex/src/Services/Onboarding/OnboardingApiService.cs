using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using zendeDex.Models.Onboarding;

namespace zendeDex.Services.Onboarding;

/// <summary>
/// HTTP client of the account server (sign-in, OTP, devices, stores, subscription status, reminders).
/// The server address comes from the POS API environment variables, else from the saved
/// <see cref="Models.AppSettings.AskAiPosApiBaseUrl"/>. A non-success answer throws
/// <see cref="OnboardingApiException"/> carrying the status and body.
/// </summary>
public sealed class OnboardingApiService : IOnboardingApiService
{
    /// <summary>
    /// One client is shared by every instance. The 30-second timeout covers every call and surfaces
    /// as a TaskCanceledException, not as OnboardingApiException.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Web defaults: camelCase names when writing, case-insensitive names when reading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly ISettingsService _settingsService;

    /// <summary>
    /// Without injection, this builds its own SettingsService to read the fallback address.
    /// </summary>
    public OnboardingApiService()
        : this(new SettingsService())
    {
    }

    public OnboardingApiService(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public Task<string> RegisterAccountAsync(AccountRegistrationRequest request, CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "api/accounts/register", request, null, cancellationToken);

    public Task<string> LoginAccountAsync(AccountLoginRequest request, CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "api/accounts/login", request, null, cancellationToken);

    public Task<string> ValidateOtpLoginAsync(AccountLoginRequest request, CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "api/accounts/login/otp", request, null, cancellationToken);

    public Task<string> RequestActivationOtpAsync(ActivationOtpRequest request, CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "api/accounts/activation/otp", request, null, cancellationToken);

    public Task<string> VerifyActivationOtpAsync(ActivationOtpVerifyRequest request, CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "api/accounts/activation/verify", request, null, cancellationToken);

    /// <summary>
    /// A blank response body yields an empty response object, not null.
    /// </summary>
    public async Task<PosLoginOtpResponse> RequestPosLoginOtpAsync(PosLoginOtpRequest request, CancellationToken cancellationToken = default)
        => Parse<PosLoginOtpResponse>(await SendAsync(HttpMethod.Post, "api/pos-login/otp", request, null, cancellationToken).ConfigureAwait(false));

    public async Task<PosLoginOtpResponse> LookupPosLoginAccountsAsync(PosLoginOtpRequest request, CancellationToken cancellationToken = default)
        => Parse<PosLoginOtpResponse>(await SendAsync(HttpMethod.Post, "api/pos-login/accounts", request, null, cancellationToken).ConfigureAwait(false));

    public Task<string> VerifyPosLoginOtpAsync(PosLoginOtpVerifyRequest request, CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "api/pos-login/verify", request, null, cancellationToken);

    /// <summary>
    /// Sent as a JSON object with a single "passcode" property.
    /// </summary>
    public Task<string> SetPasscodeAsync(string authToken, string newPasscode, CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "api/accounts/passcode", new { passcode = newPasscode }, authToken, cancellationToken);

    public Task<string> RegisterDeviceAsync(DeviceRegistrationRequest request, string authToken, CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "api/devices/register", request, authToken, cancellationToken);

    public Task<string> CreateStoreAsync(StoreSetupRequest request, string authToken, CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "api/stores", request, authToken, cancellationToken);

    /// <summary>
    /// The body nests the two requests under "store" and "device". The response text is discarded.
    /// </summary>
    public Task AddStationAsync(StoreSetupRequest request, DeviceRegistrationRequest device, string authToken, CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "api/stores/stations", new { store = request, device }, authToken, cancellationToken);

    public Task<string> ActivateSubscriptionAsync(SubscriptionProfile subscription, string authToken, CancellationToken cancellationToken = default)
        => SendAsync(HttpMethod.Post, "api/subscriptions/activate", subscription, authToken, cancellationToken);

    public async Task<bool> VerifySubscriptionAsync(string subscriptionId, string authToken, CancellationToken cancellationToken = default)
    {
        // A non-JSON body makes JsonDocument.Parse throw JsonException.
        var body = await SendAsync(HttpMethod.Get, $"api/subscriptions/{Uri.EscapeDataString(subscriptionId)}/verify", null, authToken, cancellationToken).ConfigureAwait(false);
        using var doc = JsonDocument.Parse(body);
        // Only a JSON true counts. A missing property, a string "true" or any other value means
        // not verified.
        return doc.RootElement.TryGetProperty("verified", out var verified) && verified.ValueKind == JsonValueKind.True;
    }

    public Task<string> GetSubscriptionStatusAsync(string storeId, string authToken, string productType = "payroll", CancellationToken cancellationToken = default)
        => SendAsync(
            HttpMethod.Get,
            $"api/subscriptions/status?storeId={Uri.EscapeDataString(storeId)}&productType={Uri.EscapeDataString(productType)}",
            null,
            authToken,
            cancellationToken);

    public async Task<DeviceListResponse> GetDevicesAsync(string authToken, string thisDeviceId, CancellationToken cancellationToken = default)
        => Parse<DeviceListResponse>(await SendAsync(HttpMethod.Get, $"api/devices?thisDeviceId={Uri.EscapeDataString(thisDeviceId ?? string.Empty)}", null, authToken, cancellationToken).ConfigureAwait(false));

    public Task<DeviceMutationResponse> DeactivateDeviceAsync(string authToken, string deviceId, CancellationToken cancellationToken = default)
        => MutateDeviceAsync(HttpMethod.Post, deviceId, "/deactivate", null, authToken, cancellationToken);

    public Task<DeviceMutationResponse> BlockDeviceAsync(string authToken, string deviceId, CancellationToken cancellationToken = default)
        => MutateDeviceAsync(HttpMethod.Post, deviceId, "/block", null, authToken, cancellationToken);

    public Task<DeviceMutationResponse> ReactivateDeviceAsync(string authToken, string deviceId, CancellationToken cancellationToken = default)
        => MutateDeviceAsync(HttpMethod.Post, deviceId, "/reactivate", null, authToken, cancellationToken);

    /// <summary>
    /// An empty action leaves the path as the bare device resource.
    /// </summary>
    public Task<DeviceMutationResponse> DeleteDeviceAsync(string authToken, string deviceId, CancellationToken cancellationToken = default)
        => MutateDeviceAsync(HttpMethod.Delete, deviceId, string.Empty, null, authToken, cancellationToken);

    public Task<DeviceMutationResponse> RenameDeviceAsync(string authToken, string deviceId, string newName, CancellationToken cancellationToken = default)
        => MutateDeviceAsync(HttpMethod.Post, deviceId, "/rename", new { name = newName }, authToken, cancellationToken);

    public async Task<DeviceHeartbeatResponse> SendDeviceHeartbeatAsync(string authToken, string deviceId, CancellationToken cancellationToken = default)
        => Parse<DeviceHeartbeatResponse>(await SendAsync(HttpMethod.Post, $"api/devices/{Uri.EscapeDataString(deviceId)}/heartbeat", null, authToken, cancellationToken).ConfigureAwait(false));

    public async Task<LiabilityReminderResult> SendLiabilityReminderAsync(string authToken, LiabilityReminderRequest request, CancellationToken cancellationToken = default)
        => Parse<LiabilityReminderResult>(await SendAsync(HttpMethod.Post, "api/reminders/liability", request, authToken, cancellationToken).ConfigureAwait(false));

    public async Task<SmsCreditStatus> GetSmsCreditStatusAsync(string authToken, CancellationToken cancellationToken = default)
        => Parse<SmsCreditStatus>(await SendAsync(HttpMethod.Get, "api/sms/credits", null, authToken, cancellationToken).ConfigureAwait(false));

    private async Task<DeviceMutationResponse> MutateDeviceAsync(
        HttpMethod method,
        string deviceId,
        string action,
        object? body,
        string authToken,
        CancellationToken cancellationToken)
        => Parse<DeviceMutationResponse>(await SendAsync(method, $"api/devices/{Uri.EscapeDataString(deviceId)}{action}", body, authToken, cancellationToken).ConfigureAwait(false));

    private async Task<string> SendAsync(HttpMethod method, string relativePath, object? body, string? authToken, CancellationToken cancellationToken)
    {
        var baseUrl = await ResolveBaseUrlAsync(cancellationToken).ConfigureAwait(false);
        // A missing address throws the same exception type as network failures, before any request
        // is sent.
        if (string.IsNullOrWhiteSpace(baseUrl))
            throw new HttpRequestException("The account server address is not configured.");

        // Trailing slashes on the base are stripped, so a base ending in "/" and "api/stores" join
        // with exactly one slash. Relative paths must not begin with "/".
        using var request = new HttpRequestMessage(method, baseUrl.TrimEnd('/') + "/" + relativePath);
        // A null or blank token sends the request unauthenticated, as the register, login and OTP
        // calls do.
        if (!string.IsNullOrWhiteSpace(authToken))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
        // Calls without a body, including every GET, send no content or content type.
        if (body is not null)
            request.Content = new StringContent(JsonSerializer.Serialize(body, JsonOptions), Encoding.UTF8, "application/json");

        using var response = await Http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The body is read before the status check, so a failure can carry the server's text.
        var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        // The log holds method, path with query, and status code only; bodies and headers are not
        // written.
        OnboardingApiLog.Write($"{method} {relativePath} -> {(int)response.StatusCode}");
        if (!response.IsSuccessStatusCode)
        {
            // Path, status and raw body are kept, so callers can react to specific server errors.
            throw new OnboardingApiException(
                relativePath,
                response.StatusCode,
                text,
                $"{method} {relativePath} failed with {(int)response.StatusCode} {response.ReasonPhrase}.");
        }

        return text;
    }

    private async Task<string?> ResolveBaseUrlAsync(CancellationToken cancellationToken)
    {
        // The same POS API variables the AI relay reads (OpenAiChatAssistantService).
        foreach (var name in new[] { "NAILSUPPLY_POS_API_BASE_URL", "BackendApi__BaseUrl", "ZENDEDEX_POS_API_BASE_URL" })
        {
            // The first non-blank variable wins, in this order, trimmed; settings are read only
            // when none is set.
            var value = Environment.GetEnvironmentVariable(name);
            if (!string.IsNullOrWhiteSpace(value))
                return value.Trim();
        }

        // Settings are loaded on every call, so a changed address applies to the next request.
        var settings = await _settingsService.LoadAsync(cancellationToken).ConfigureAwait(false);
        return settings.AskAiPosApiBaseUrl?.Trim();
    }

    private static T Parse<T>(string body) where T : new()
        => string.IsNullOrWhiteSpace(body) ? new T() : JsonSerializer.Deserialize<T>(body, JsonOptions) ?? new T();
}

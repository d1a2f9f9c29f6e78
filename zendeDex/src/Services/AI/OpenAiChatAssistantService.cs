/*
 * Answers a chat prompt about the payroll app by one of two routes. When a POS API base URL can be
 * found, the prompt, recent history and a payroll system prompt are posted to that server's
 * api/ai/chat route. Otherwise a chat completions request is sent directly with an API key.
 * GenerateReplyAsync is the only public entry point: it filters prompts with a keyword check,
 * picks the route, and turns every outcome into a string. Each setting is read afresh on every
 * call, from environment variables first, then the settings service, then the bundled appsettings
 * file.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Net.Http.Json;

namespace zendeDex.Services.AI;

/// <summary>
/// AskAI for payroll: relays to a POS API <c>POST /api/ai/chat</c> route when configured,
/// otherwise calls the OpenAI chat completions API directly with an API key.
/// </summary>
public sealed class OpenAiChatAssistantService
{
    /// <summary>
    /// The three POS base-URL variables are checked in declaration order by ReadPosApiBase, and the
    /// first one that is not blank wins.
    /// </summary>
    public const string EnvPosApiBaseUrl = "NAILSUPPLY_POS_API_BASE_URL";
    public const string EnvBackendApiBaseUrl = "BackendApi__BaseUrl";
    public const string EnvPayrollPosApiBaseUrl = "ZENDEDEX_POS_API_BASE_URL";

    /// <summary>
    /// One client is shared by both routes and all instances; a request running past 45 seconds
    /// throws, and GenerateReplyAsync returns that exception's message.
    /// </summary>
    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(45) };
    /// <summary>
    /// Web defaults give camelCase names for the relay body, so the anonymous property names go out
    /// as written.
    /// </summary>
    private static readonly JsonSerializerOptions PosChatJson = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Used only by the typed second pass in TryExtractReplyFromJson, so "Reply", "reply" and
    /// "REPLY" all bind to PosAiChatEnvelope.Reply.
    /// </summary>
    private static readonly JsonSerializerOptions ReplyParseOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    private readonly ISettingsService _settingsService;

    public OpenAiChatAssistantService(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// Each of these checks runs the full lookup again, including a settings load and a file read.
    /// </summary>
    public bool IsPosRelayConfigured => !string.IsNullOrWhiteSpace(ReadPosApiBase());

    public bool IsOpenAiDirectConfigured => !string.IsNullOrWhiteSpace(ReadApiKey());

    /// <summary>
    /// True when either route can be used; the relay takes priority when both are available.
    /// </summary>
    public bool IsConfigured => IsPosRelayConfigured || IsOpenAiDirectConfigured;

    /// <summary>Returns empty when out of scope, not configured or the HTTP call fails; returns the exception message when a request throws.</summary>
    public async Task<string> GenerateReplyAsync(
        string companyName,
        string userPrompt,
        IReadOnlyList<AskAiChatTurn> history,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(userPrompt))
        {
            return string.Empty;
        }

        // The scope check runs before any configuration lookup, so a prompt that fails it never
        // causes a network call.
        if (!LooksLikeAppDomainPrompt(userPrompt))
        {
            return string.Empty;
        }

        // Once a relay base URL is found, the direct route is never tried, even when the relay
        // returns nothing or throws.
        var posBase = ReadPosApiBase();
        if (!string.IsNullOrWhiteSpace(posBase))
        {
            try
            {
                // A non-success status or a body without a usable reply gives null here, which
                // becomes an empty string.
                var reply = await GenerateViaPosRelayAsync(posBase.Trim(), companyName, userPrompt, history, ct).ConfigureAwait(false);
                return string.IsNullOrWhiteSpace(reply) ? string.Empty : reply.Trim();
            }
            catch (Exception ex)
            {
                // A bad base URL, a timeout or a network error ends up here, and its message is
                // returned to the caller as if it were a reply.
                return ex.Message;
            }
        }

        var apiKey = ReadApiKey();
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            return string.Empty;
        }

        try
        {
            // The URL and the model are resolved only after the key check succeeds, so the
            // settings are loaded again on this route.
            using var request = new HttpRequestMessage(HttpMethod.Post, await ReadApiUrlAsync(ct).ConfigureAwait(false));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);

            var model = await ReadModelAsync(ct).ConfigureAwait(false);
            var messages = BuildMessages(companyName, userPrompt, history);
            // The temperature is a decimal so that it serializes as exactly 0.2.
            var body = new
            {
                model,
                temperature = 0.2m,
                messages
            };

            request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            using var response = await HttpClient.SendAsync(request, ct).ConfigureAwait(false);
            var payload = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            // The body is read before the status check, but an error body is discarded and the
            // caller gets an empty string.
            if (!response.IsSuccessStatusCode)
            {
                return string.Empty;
            }

            // The first choice's message content is read; a missing property or an empty choices
            // array throws, and the exception message is returned.
            using var doc = JsonDocument.Parse(payload);
            var content = doc.RootElement
                .GetProperty("choices")[0]
                .GetProperty("message")
                .GetProperty("content")
                .GetString();

            return string.IsNullOrWhiteSpace(content) ? string.Empty : content.Trim();
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    /// <summary>
    /// Builds the direct-route message list: two system messages (the scope rules, then the company
    /// name), up to ten prior turns, and the new prompt last.
    /// </summary>
    private static object[] BuildMessages(string companyName, string userPrompt, IReadOnlyList<AskAiChatTurn> history)
    {
        var messages = new List<object>
        {
            new
            {
                role = "system",
                content =
                    "You are AskAI inside zendeDex. Only answer questions related to this payroll app: payroll operations, " +
                    "tax/compliance workflows, accounting flows, reporting, e-file, bank reconciliation, and in-app navigation. " +
                    "If the request is out of scope, politely decline and ask for an in-app payroll/compliance question. " +
                    "Keep answers practical, concise, and step-by-step when needed. Never claim to perform actions you cannot perform."
            },
            new { role = "system", content = $"Current company context: {companyName}." }
        };

        // The last ten turns are taken before blank ones are dropped, so fewer than ten may be
        // sent; with 15 turns where turn 12 is blank, turns 6 to 11 and 13 to 15 go out.
        foreach (var turn in history.TakeLast(10))
        {
            if (string.IsNullOrWhiteSpace(turn.Content))
            {
                continue;
            }

            // Any role other than "assistant", compared without regard to case, is sent as "user".
            messages.Add(new
            {
                role = turn.Role.Equals("assistant", StringComparison.OrdinalIgnoreCase) ? "assistant" : "user",
                content = turn.Content
            });
        }

        messages.Add(new { role = "user", content = userPrompt });
        return messages.ToArray();
    }

    /// <summary>
    /// Holds the same rules as the two system messages in BuildMessages, joined into one string for
    /// the relay's systemPrompt field.
    /// </summary>
    private static string BuildPayrollSystemPrompt(string companyName) =>
        "You are AskAI inside zendeDex. Only answer questions related to this payroll app: payroll operations, " +
        "tax/compliance workflows, accounting flows, reporting, e-file, bank reconciliation, and in-app navigation. " +
        "If the request is out of scope, politely decline and ask for an in-app payroll/compliance question. " +
        "Keep answers practical, concise, and step-by-step when needed. Never claim to perform actions you cannot perform. " +
        $"Current company context: {companyName}.";

    private static async Task<string?> GenerateViaPosRelayAsync(
        string posApiBaseUrl,
        string companyName,
        string message,
        IReadOnlyList<AskAiChatTurn> history,
        CancellationToken cancellationToken)
    {
        // The relay is told "vi" only when the current UI culture's language is Vietnamese; every
        // other culture is sent as "en".
        var lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("vi", StringComparison.OrdinalIgnoreCase) ? "vi" : "en";
        var system = BuildPayrollSystemPrompt(companyName);
        // Unlike the direct route, blank turns are kept here, and a null content becomes an empty
        // string.
        var prior = history
            .TakeLast(10)
            .Select(h => new
            {
                role = h.Role.Equals("assistant", StringComparison.OrdinalIgnoreCase) ? "assistant" : "user",
                content = h.Content ?? string.Empty
            })
            .ToList();

        var body = new
        {
            message,
            language = lang,
            systemPrompt = system,
            tenant = new { tenantKey = "zendeDex", tenantDisplayName = companyName },
            priorMessages = prior
        };

        var uri = new Uri(new Uri(posApiBaseUrl.TrimEnd('/') + "/", UriKind.Absolute), "api/ai/chat");
        using var res = await HttpClient.PostAsJsonAsync(uri, body, PosChatJson, cancellationToken).ConfigureAwait(false);
        var payload = await res.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        return res.IsSuccessStatusCode ? TryExtractReplyFromJson(payload) : null;
    }

    /// <summary>
    /// Tries two passes. The first scans the root object for a string property named "reply",
    /// ignoring case. The second deserializes into PosAiChatEnvelope. Null means neither pass found
    /// a reply.
    /// </summary>
    private static string? TryExtractReplyFromJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            using var doc = JsonDocument.Parse(json);
            // A root that is not an object makes EnumerateObject throw, which is caught and sends
            // control to the second pass.
            foreach (var prop in doc.RootElement.EnumerateObject())
            {
                if (!prop.Name.Equals("reply", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (prop.Value.ValueKind == JsonValueKind.String)
                {
                    return prop.Value.GetString();
                }
            }
        }
        catch
        {
            // try model fallback
        }

        // This pass returns only a non-blank reply, whereas the first pass can return a blank
        // string, which the caller then turns into an empty result.
        try
        {
            var r = JsonSerializer.Deserialize<PosAiChatEnvelope>(json, ReplyParseOptions);
            if (!string.IsNullOrWhiteSpace(r?.Reply))
            {
                return r!.Reply;
            }
        }
        catch
        {
            // ignore
        }

        return null;
    }

    private string? ReadPosApiBase()
    {
        // Trims each candidate and returns the first that is not blank, so a variable set to
        // spaces is skipped.
        static string? FirstNonEmpty(params string?[] values)
        {
            foreach (var v in values)
            {
                var t = v?.Trim();
                if (!string.IsNullOrWhiteSpace(t))
                {
                    return t;
                }
            }

            return null;
        }

        var fromEnv = FirstNonEmpty(
            Environment.GetEnvironmentVariable(EnvPosApiBaseUrl),
            Environment.GetEnvironmentVariable(EnvBackendApiBaseUrl),
            Environment.GetEnvironmentVariable(EnvPayrollPosApiBaseUrl));
        if (!string.IsNullOrWhiteSpace(fromEnv))
        {
            return fromEnv;
        }

        try
        {
            // Blocks on the async load because this method is synchronous and also runs from the
            // IsConfigured properties.
            var loaded = _settingsService.LoadAsync().GetAwaiter().GetResult();
            if (!string.IsNullOrWhiteSpace(loaded.AskAiPosApiBaseUrl))
            {
                return loaded.AskAiPosApiBaseUrl.Trim();
            }
        }
        catch
        {
            // ignore
        }

        // Reached when no environment variable or saved setting supplies a base URL.
        return ReadBundledPosApiBaseUrl();
    }

    private string? ReadApiKey()
    {
        // The key is looked up in the same order as the base URL: environment variable, saved
        // settings, then the OpenAI:ApiKey entry of the bundled file.
        var fromEnv = Environment.GetEnvironmentVariable("OPENAI_API_KEY");
        if (!string.IsNullOrWhiteSpace(fromEnv))
        {
            return fromEnv.Trim();
        }

        try
        {
            var loaded = _settingsService.LoadAsync().GetAwaiter().GetResult();
            if (!string.IsNullOrWhiteSpace(loaded.OpenAiApiKey))
            {
                return loaded.OpenAiApiKey.Trim();
            }
        }
        catch
        {
            // ignore and fall back to bundled appsettings.json
        }

        return ReadBundledOpenAiProperty("ApiKey");
    }

    private async Task<string> ReadApiUrlAsync(CancellationToken ct)
    {
        var fromEnv = Environment.GetEnvironmentVariable("OPENAI_API_URL")?.Trim();
        if (!string.IsNullOrWhiteSpace(fromEnv))
        {
            return fromEnv;
        }

        try
        {
            var loaded = await _settingsService.LoadAsync(ct).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(loaded.OpenAiApiUrl))
            {
                return loaded.OpenAiApiUrl.Trim();
            }
        }
        catch
        {
            // ignore and fall back to bundled/appsettings
        }

        var fromBundled = ReadBundledOpenAiProperty("ApiUrl");
        // When no source gives a URL, the public OpenAI chat completions endpoint is used.
        return string.IsNullOrWhiteSpace(fromBundled)
            ? "https://api.openai.com/v1/chat/completions"
            : fromBundled!;
    }

    private async Task<string> ReadModelAsync(CancellationToken ct)
    {
        var fromEnv = Environment.GetEnvironmentVariable("OPENAI_MODEL")?.Trim();
        if (!string.IsNullOrWhiteSpace(fromEnv))
        {
            return fromEnv;
        }

        try
        {
            var loaded = await _settingsService.LoadAsync(ct).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(loaded.OpenAiModel))
            {
                return loaded.OpenAiModel.Trim();
            }
        }
        catch
        {
            // ignore and fall back to bundled/appsettings
        }

        var fromBundled = ReadBundledOpenAiProperty("Model");
        // When no source names a model, the built-in model name is used.
        return string.IsNullOrWhiteSpace(fromBundled) ? "gpt-4.1-mini" : fromBundled!;
    }

    /// <summary>
    /// Reads OpenAI:&lt;pascalName&gt; from the bundled appsettings file. A missing file, section
    /// or property gives null, and so does any parse error or a value that is not a string.
    /// </summary>
    private static string? ReadBundledOpenAiProperty(string pascalName)
    {
        try
        {
            var path = BundledResourcePathResolver.ResolveAppSettingsPath();
            if (!File.Exists(path))
            {
                return null;
            }

            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            if (!doc.RootElement.TryGetProperty("OpenAI", out var openAi))
            {
                return null;
            }

            if (!openAi.TryGetProperty(pascalName, out var value))
            {
                return null;
            }

            return value.GetString();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Looks for AskAI:PosApiBaseUrl first and then ChatbotAI:PosApiBaseUrl, trimming each; a blank
    /// value in the first moves the search on to the second.
    /// </summary>
    private static string? ReadBundledPosApiBaseUrl()
    {
        try
        {
            var path = BundledResourcePathResolver.ResolveAppSettingsPath();
            if (!File.Exists(path))
            {
                return null;
            }

            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            if (doc.RootElement.TryGetProperty("AskAI", out var ai)
                && ai.TryGetProperty("PosApiBaseUrl", out var posVal))
            {
                var s = posVal.GetString()?.Trim();
                if (!string.IsNullOrWhiteSpace(s))
                {
                    return s;
                }
            }

            if (doc.RootElement.TryGetProperty("ChatbotAI", out var legacy)
                && legacy.TryGetProperty("PosApiBaseUrl", out var legacyPos))
            {
                var s = legacyPos.GetString()?.Trim();
                if (!string.IsNullOrWhiteSpace(s))
                {
                    return s;
                }
            }

            return null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Scope gate for GenerateReplyAsync. An exact greeting ("hi", "hello", "help", any case,
    /// surrounding spaces trimmed) passes; otherwise the prompt must contain at least one keyword.
    /// </summary>
    private static bool LooksLikeAppDomainPrompt(string prompt)
    {
        var lowered = prompt.Trim().ToLowerInvariant();
        if (lowered is "hi" or "hello" or "help")
        {
            return true;
        }

        // Matching is by substring, so short keywords also match inside longer words; for example
        // "start" passes because it contains "ar".
        return DomainKeywords.Any(lowered.Contains);
    }

    /// <summary>
    /// Keywords are lowercase so that they match the lowered prompt.
    /// </summary>
    private static readonly string[] DomainKeywords =
    [
        "payroll", "employee", "employees", "timesheet", "overtime", "tips",
        "tax", "taxes", "liability", "withholding", "bank", "reconciliation",
        "report", "reports", "efile", "compliance", "w2", "1099", "941", "940", "nc",
        "accounting", "income", "expense", "bills", "ar", "ap", "journal", "close",
        "audit", "copilot", "run payroll"
    ];

    /// <summary>
    /// Target type for the typed reply parse; only the Reply property is read.
    /// </summary>
    private sealed class PosAiChatEnvelope
    {
        public string? Reply { get; set; }
    }
}

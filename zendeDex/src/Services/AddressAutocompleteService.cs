/*
 * Fetches US address suggestions from the public Nominatim search API for free-text input. It
 * returns an empty list for short input, non-success responses, empty bodies or a non-array root.
 * Otherwise it collects distinct display_name values in response order.
 */
using System.Net.Http;
using System.Text.Json;

namespace zendeDex.Services;

public sealed class AddressAutocompleteService : IAddressAutocompleteService
{
    /// <summary>
    /// One static client is shared by every instance and call, which avoids creating a socket per
    /// request.
    /// </summary>
    private static readonly HttpClient _httpClient = CreateClient();

    public async Task<IReadOnlyList<string>> GetSuggestionsAsync(string query, int maxResults = 8, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(query))
            return Array.Empty<string>();

        var normalized = query.Trim();
        // Queries shorter than four characters after trimming are never sent. For example, "  12 "
        // trims to "12" and returns empty.
        if (normalized.Length < 4)
            return Array.Empty<string>();

        var q = Uri.EscapeDataString(normalized);
        // The limit is clamped to the range 1 through 12, so 0 becomes 1 and 20 becomes 12.
        var url = $"https://nominatim.openstreetmap.org/search?format=jsonv2&addressdetails=0&countrycodes=us&limit={Math.Max(1, Math.Min(12, maxResults))}&q={q}";

        using var response = await _httpClient.GetAsync(url, cancellationToken);
        if (!response.IsSuccessStatusCode)
            return Array.Empty<string>();

        var json = await response.Content.ReadAsStringAsync(cancellationToken);
        if (string.IsNullOrWhiteSpace(json))
            return Array.Empty<string>();

        // Malformed JSON makes Parse throw, and timeouts or network failures from GetAsync also
        // propagate to the caller.
        using var doc = JsonDocument.Parse(json);
        if (doc.RootElement.ValueKind != JsonValueKind.Array)
            return Array.Empty<string>();

        var suggestions = new List<string>();
        foreach (var row in doc.RootElement.EnumerateArray())
        {
            if (!row.TryGetProperty("display_name", out var nameEl))
                continue;
            var value = nameEl.GetString();
            if (string.IsNullOrWhiteSpace(value))
                continue;
            // Duplicates are compared ignoring case, and the first spelling seen is kept.
            if (suggestions.Contains(value, StringComparer.OrdinalIgnoreCase))
                continue;
            suggestions.Add(value);
        }

        return suggestions;
    }
    private static HttpClient CreateClient()
    {
        // Any request lasting longer than eight seconds is cancelled with an exception.
        var client = new HttpClient { Timeout = TimeSpan.FromSeconds(8) };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("zendeDex/1.0 (address-autocomplete)");
        return client;
    }
}

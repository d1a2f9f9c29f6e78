/*
 * Returns address suggestions for a query, capped at eight results by default.
 */
namespace zendeDex.Services;

public interface IAddressAutocompleteService
{
    Task<IReadOnlyList<string>> GetSuggestionsAsync(string query, int maxResults = 8, CancellationToken cancellationToken = default);
}

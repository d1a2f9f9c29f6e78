/*
 * Carries the four resolved endpoint URLs, the environment they were chosen for, and whether
 * settings and the vault were updated; init-only properties fix it once built.
 */
using zendeDex.Models.EFile;

namespace zendeDex.Services.Provider;

public sealed class ProviderEndpointMappingResult
{
    public string MeFSubmitEndpoint { get; init; } = string.Empty;
    public string IrisIntakeEndpoint { get; init; } = string.Empty;
    public string IrisStatusOrAckEndpoint { get; init; } = string.Empty;
    public string IrisOAuthTokenEndpoint { get; init; } = string.Empty;
    public EFileEnvironment Environment { get; init; }
    public bool SettingsUpdated { get; init; }
    public bool VaultUpdated { get; init; }
}

using zendeDex.Services.ACH;
using zendeDex.Services.Provider;

namespace zendeDex.Models.Provider;

/// <summary>
/// Settings the provider platform modules are built with: the ACH provider and its API address, the
/// MeF and IRIS endpoints, and the tax-payment and multi-state switches. Loaded by
/// <see cref="ProviderPlatformOptionsLoader"/> and resolved against saved settings by
/// <see cref="ProviderEndpointMappingService"/>.
/// </summary>
public sealed record ProviderPlatformOptions
{
    public AchProviderKind AchProvider { get; init; } = AchProviderKind.Dwolla;
    public string DwollaApiBaseUrl { get; init; } = "https://api-sandbox.dwolla.com";
    public string MefProductionEndpoint { get; init; } = "https://prod-irs-mef.example/submit";
    public string IrisApiEndpoint { get; init; } = "https://mock-iris.example/intake";
    public string IrisStatusOrAckEndpoint { get; init; } = "https://mock-iris.example/status";
    public string IrisOAuthTokenEndpoint { get; init; } = "https://mock-iris.example/token";
    public bool EnableAutomatedTaxPayments { get; init; }
    public bool SymmetryMultiStateEnabled { get; init; }

    public bool IsMockIrisEndpoint => IrsProductionEndpointCatalog.IsPlaceholderEndpoint(IrisApiEndpoint);

    /// <summary>Dwolla is usable when it is the chosen provider, has an API address, and both key and secret are given.</summary>
    public bool IsDwollaConfigured(string? key, string? secret) =>
        AchProvider == AchProviderKind.Dwolla &&
        !string.IsNullOrWhiteSpace(DwollaApiBaseUrl) &&
        !string.IsNullOrWhiteSpace(key) &&
        !string.IsNullOrWhiteSpace(secret);
}

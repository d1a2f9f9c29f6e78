/*
 * Holds the module graph returned by ProviderPlatformHost.Register. The required members are fixed
 * at construction, while Options stays settable so hosts can swap it later.
 */
using zendeDex.Models.Provider;
using zendeDex.Modules.MoneyMovement;
using zendeDex.Modules.ProviderCompliance;
using zendeDex.Modules.ProviderFiling;
using zendeDex.Modules.ProviderLiability;
using zendeDex.Modules.ProviderOnboarding;
using zendeDex.Services.Audit;
using zendeDex.Services.Compliance;
using zendeDex.Services.EFile;
using zendeDex.Services.Filing;
using zendeDex.Services.Filing.States;
using zendeDex.Services.ACH;
using zendeDex.Services.Liability;
using zendeDex.Services.Payments;
using zendeDex.Services.Provider;
using zendeDex.Services.Security;
using zendeDex.Services.Tax;

namespace zendeDex.Modules;

/// <summary>Composed provider-platform modules exposed to host shells and tests.</summary>
public sealed class ProviderPlatformServices
{
    public required ProviderOnboardingModule Onboarding { get; init; }
    public required ProviderFilingModule Filing { get; init; }
    public required MoneyMovementModule MoneyMovement { get; init; }
    public required ProviderLiabilityModule Liability { get; init; }
    public required IProviderPlatformRepository Repository { get; init; }
    public required ProviderReadinessService Readiness { get; init; }
    public required ProviderEndpointMappingService EndpointMapping { get; init; }
    public required DwollaSandboxProvisioningService DwollaProvisioning { get; init; }
    /// <summary>
    /// Defaults to a new options object, so an instance built without setting Options never returns
    /// null here.
    /// </summary>
    public ProviderPlatformOptions Options { get; set; } = new();

    /// <summary>
    /// Replaces only this reference and passes the new options to none of the modules or services
    /// built at registration.
    /// </summary>
    public void RefreshOptions(ProviderPlatformOptions options)
    {
        Options = options;
    }
}

using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Models.EFile.Credentials;
using zendeDex.Models.Provider;
using zendeDex.Services.Security;

namespace zendeDex.Services.Provider;

/// <summary>
/// Maps the official IRS MeF and IRIS endpoints (<see cref="IrsProductionEndpointCatalog"/>) into
/// saved settings, resolves the live provider options from those settings, and keeps the IRS
/// identity (EFIN, software ID) in the credential vault.
/// </summary>
public sealed class ProviderEndpointMappingService
{
    /// <summary>Writes the official MeF production and ATS addresses into settings; the caller saves them.</summary>
    public ProviderEndpointMappingResult ApplyOfficialEndpoints(AppSettings settings, EFileEnvironment environment)
    {
        var production = IrsProductionEndpointCatalog.ResolveMeF(EFileEnvironment.Production).SubmitEndpoint;
        var ats = IrsProductionEndpointCatalog.ResolveMeF(EFileEnvironment.Test).SubmitEndpoint;
        var updated = settings.IrsProductionEndpoint != production || settings.IrsTestEndpoint != ats;
        settings.IrsProductionEndpoint = production;
        settings.IrsTestEndpoint = ats;

        var iris = IrsProductionEndpointCatalog.ResolveIris(environment);
        return new ProviderEndpointMappingResult
        {
            MeFSubmitEndpoint = IrsProductionEndpointCatalog.ResolveMeF(environment).SubmitEndpoint,
            IrisIntakeEndpoint = iris.IntakeEndpoint,
            IrisStatusOrAckEndpoint = iris.StatusOrAckEndpoint,
            IrisOAuthTokenEndpoint = iris.OAuthTokenEndpoint,
            Environment = environment,
            SettingsUpdated = updated
        };
    }

    /// <summary>
    /// The MeF address of the current e-file environment replaces the options' one unless it is a
    /// placeholder; when it is the official catalog address, the IRIS endpoints of that environment
    /// follow it. Everything else is kept from <paramref name="options"/>.
    /// </summary>
    public ProviderPlatformOptions ResolveLiveOptions(AppSettings settings, ProviderPlatformOptions options)
    {
        var environment = settings.CurrentEFileEnvironment;
        var mef = environment == EFileEnvironment.Production ? settings.IrsProductionEndpoint : settings.IrsTestEndpoint;
        if (IrsProductionEndpointCatalog.IsPlaceholderEndpoint(mef))
        {
            return options;
        }

        var resolved = options with { MefProductionEndpoint = mef.Trim() };
        if (!string.Equals(mef.Trim(), IrsProductionEndpointCatalog.ResolveMeF(environment).SubmitEndpoint, StringComparison.OrdinalIgnoreCase))
        {
            return resolved;
        }

        var iris = IrsProductionEndpointCatalog.ResolveIris(environment);
        return resolved with
        {
            IrisApiEndpoint = iris.IntakeEndpoint,
            IrisStatusOrAckEndpoint = iris.StatusOrAckEndpoint,
            IrisOAuthTokenEndpoint = iris.OAuthTokenEndpoint
        };
    }

    /// <summary>Company-scoped IRS credentials first, then the workspace ones.</summary>
    public async Task<(string? Efin, string? SoftwareId)> LoadIrsIdentityAsync(
        CredentialVaultService vault,
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        var credentials = await vault.LoadIrsCredentialsAsync(companyId, cancellationToken).ConfigureAwait(false)
            ?? await vault.LoadIrsCredentialsAsync(cancellationToken).ConfigureAwait(false);
        return (credentials?.EFIN, credentials?.SoftwareId);
    }

    /// <summary>
    /// Stores the EFIN and software ID on the company's IRS credentials, starting from the stored
    /// ones so the MeF user and certificate are kept; a blank value keeps the stored one.
    /// </summary>
    public async Task<ProviderEndpointMappingResult> MergeIrsIdentityAsync(
        CredentialVaultService vault,
        Guid companyId,
        string? efin,
        string? softwareId,
        CancellationToken cancellationToken = default)
    {
        var credentials = await vault.LoadIrsCredentialsAsync(companyId, cancellationToken).ConfigureAwait(false)
            ?? await vault.LoadIrsCredentialsAsync(cancellationToken).ConfigureAwait(false)
            ?? new IrsCredentials();
        if (!string.IsNullOrWhiteSpace(efin))
        {
            credentials.EFIN = efin.Trim();
        }

        if (!string.IsNullOrWhiteSpace(softwareId))
        {
            credentials.SoftwareId = softwareId.Trim();
        }

        await vault.SaveIrsCredentialsAsync(companyId, credentials, cancellationToken).ConfigureAwait(false);
        return new ProviderEndpointMappingResult { VaultUpdated = true };
    }
}

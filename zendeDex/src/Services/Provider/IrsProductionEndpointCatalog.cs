/*
 * Maps an e-file environment to fixed MeF and IRIS endpoint addresses, and flags configured URLs
 * that are empty or look like mock values. Both resolvers return the production set only for
 * EFileEnvironment.Production; every other value, including an undefined enum value, gets the Ats
 * set.
 */
using zendeDex.Models.EFile;

namespace zendeDex.Services.Provider;

public static class IrsProductionEndpointCatalog
{
    public const string MeFProductionSendSubmissions = "https://la.www4.irs.gov/a2a/mef/mime/SendSubmissions";
    public const string MeFAtsSendSubmissions = "https://la.alt.www4.irs.gov/a2a/mef/mime/SendSubmissions";

    public const string IrisProductionIntake = "https://api.www4.irs.gov/IRIntakeAcceptanceA2A/1.0/irisa2a/v1/intake-acceptance";
    public const string IrisAtsIntake = "https://api.alt.www4.irs.gov/IRIntakeAcceptanceA2A/1.0/irisa2a/v1/intake-acceptance";

    public const string IrisProductionStatusOrAck = "https://api.www4.irs.gov/IRIntakeAcceptanceA2A/1.0/iris/transstatusorack";
    public const string IrisAtsStatusOrAck = "https://api.alt.www4.irs.gov/IRIntakeAcceptanceA2A/1.0/iris/transstatusorack";

    public const string IrisProductionOAuthToken = "https://api.www4.irs.gov/auth/oauth/v2/token";
    public const string IrisAtsOAuthToken = "https://api.alt.www4.irs.gov/auth/oauth/v2/token";

    public static MeFEndpoints ResolveMeF(EFileEnvironment environment)
    {
        if (environment != EFileEnvironment.Production)
        {
            // Both MeFEndpoints arguments are the same Ats send-submissions address, so neither
            // field differs from the other.
            return new MeFEndpoints(MeFAtsSendSubmissions, MeFAtsSendSubmissions);
        }

        return new MeFEndpoints(MeFProductionSendSubmissions, MeFProductionSendSubmissions);
    }

    public static IrisEndpoints ResolveIris(EFileEnvironment environment)
    {
        if (environment != EFileEnvironment.Production)
        {
            return new IrisEndpoints(IrisAtsIntake, IrisAtsStatusOrAck, IrisAtsOAuthToken);
        }

        return new IrisEndpoints(IrisProductionIntake, IrisProductionStatusOrAck, IrisProductionOAuthToken);
    }

    /// <summary>
    /// Returns true for null, empty or whitespace input, so unset settings count as placeholders
    /// too.
    /// </summary>
    public static bool IsPlaceholderEndpoint(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return true;
        }

        var value = url.Trim().ToLowerInvariant();
        return value.Contains(".example")
            || value.Contains("mock-")
            || value.Contains("prod-irs-mef.example")
            || value.Contains("mock-iris");
    }
}

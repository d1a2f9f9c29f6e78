/*
 * Exposes the provider-administration screen's text, covering the ACH batch preview and
 * submission, funding-source provisioning, and IRS/IRIS filing identity and endpoint settings, as
 * static read-only properties. Each property passes its own name to Get as the lookup key. One
 * ResourceManager, created once per type initialization and private to the partial class, backs
 * every part of AppResources.
 */
using System.Reflection;
using System.Resources;

namespace zendeDex.Resources.Strings;

// Expose translated strings for xaml and code, fallback is invariant language file.
public static partial class AppResources
{
    /// <summary>
    /// The base name must match the manifest name of the embedded AppResources resources in this
    /// assembly; otherwise lookups throw MissingManifestResourceException at runtime rather than
    /// failing at build time.
    /// </summary>
    private static readonly ResourceManager ResourceManager =
        new("zendeDex.Resources.Strings.AppResources", typeof(AppResources).Assembly);

    /// <summary>
    /// Each property is a computed getter with nothing cached here. Because nameof ties the key to
    /// the property name, renaming a property also changes the key it asks for, so the entry in the
    /// resource files must be renamed with it.
    /// </summary>
    public static string ProviderAdmin_SubmitSandboxAch => Get(nameof(ProviderAdmin_SubmitSandboxAch));
    public static string ProviderAdmin_ColEmployee => Get(nameof(ProviderAdmin_ColEmployee));
    public static string ProviderAdmin_ColFundingSource => Get(nameof(ProviderAdmin_ColFundingSource));
    public static string ProviderAdmin_ColIssue => Get(nameof(ProviderAdmin_ColIssue));
    public static string ProviderAdmin_BatchListFailed => Get(nameof(ProviderAdmin_BatchListFailed));
    public static string ProviderAdmin_BatchAchAlreadySubmitted => Get(nameof(ProviderAdmin_BatchAchAlreadySubmitted));
    /// <summary>
    /// Properties ending in Format hold composite-format templates whose placeholders are defined
    /// only in the resource files.
    /// </summary>
    public static string ProviderAdmin_BatchAchPreviewFormat => Get(nameof(ProviderAdmin_BatchAchPreviewFormat));
    public static string ProviderAdmin_BatchAchReady => Get(nameof(ProviderAdmin_BatchAchReady));
    public static string ProviderAdmin_BatchAchNotReady => Get(nameof(ProviderAdmin_BatchAchNotReady));
    public static string ProviderAdmin_BatchAchPreviewLoaded => Get(nameof(ProviderAdmin_BatchAchPreviewLoaded));
    public static string ProviderAdmin_BatchAchPreviewFailed => Get(nameof(ProviderAdmin_BatchAchPreviewFailed));
    public static string ProviderAdmin_BatchAchSubmittedFormat => Get(nameof(ProviderAdmin_BatchAchSubmittedFormat));
    public static string ProviderAdmin_BatchAchSubmitFailed => Get(nameof(ProviderAdmin_BatchAchSubmitFailed));
    public static string ProviderAdmin_ProvisionFundingSources => Get(nameof(ProviderAdmin_ProvisionFundingSources));
    public static string ProviderAdmin_ProvisionedFundingSourcesFormat => Get(nameof(ProviderAdmin_ProvisionedFundingSourcesFormat));
    public static string ProviderAdmin_ProvisionFundingSourcesFailed => Get(nameof(ProviderAdmin_ProvisionFundingSourcesFailed));
    public static string ProviderAdmin_ProductionFilingHeader => Get(nameof(ProviderAdmin_ProductionFilingHeader));
    public static string ProviderAdmin_IrsEfin => Get(nameof(ProviderAdmin_IrsEfin));
    public static string ProviderAdmin_IrsSoftwareId => Get(nameof(ProviderAdmin_IrsSoftwareId));
    public static string ProviderAdmin_IrisClientId => Get(nameof(ProviderAdmin_IrisClientId));
    public static string ProviderAdmin_IrisClientSecret => Get(nameof(ProviderAdmin_IrisClientSecret));
    public static string ProviderAdmin_SaveIrsIdentity => Get(nameof(ProviderAdmin_SaveIrsIdentity));
    public static string ProviderAdmin_SaveIrisCredentials => Get(nameof(ProviderAdmin_SaveIrisCredentials));
    public static string ProviderAdmin_ApplyOfficialEndpoints => Get(nameof(ProviderAdmin_ApplyOfficialEndpoints));
    public static string ProviderAdmin_IrsIdentitySaved => Get(nameof(ProviderAdmin_IrsIdentitySaved));
    public static string ProviderAdmin_IrsIdentitySaveFailed => Get(nameof(ProviderAdmin_IrsIdentitySaveFailed));
    public static string ProviderAdmin_IrisCredentialsSaved => Get(nameof(ProviderAdmin_IrisCredentialsSaved));
    public static string ProviderAdmin_IrisCredentialsSaveFailed => Get(nameof(ProviderAdmin_IrisCredentialsSaveFailed));
    public static string ProviderAdmin_EndpointsAppliedFormat => Get(nameof(ProviderAdmin_EndpointsAppliedFormat));
    public static string ProviderAdmin_EndpointsApplyFailed => Get(nameof(ProviderAdmin_EndpointsApplyFailed));
    public static string ProviderAdmin_FilingEndpointsSummaryFormat => Get(nameof(ProviderAdmin_FilingEndpointsSummaryFormat));
}

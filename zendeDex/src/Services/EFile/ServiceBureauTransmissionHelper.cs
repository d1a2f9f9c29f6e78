/*
 * Fills transmission metadata with service bureau identifiers. ERO name and id come from app
 * settings when set. The software id is taken from settings first, then from the IRS software id
 * in the credential vault, then from whatever the metadata already held. Callers fetch the vault
 * id with GetIrsSoftwareIdFromVaultAsync and pass it to ApplyFromAppSettings; UsesPlaceholderEro
 * then reports whether the ERO values are still blank or placeholder text.
 */
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Models.EFile.Credentials;
using zendeDex.Services.Security;
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace zendeDex.Services.EFile;

/// <summary>
/// Applies transmission identifiers from settings/vault to transmission metadata.
/// </summary>
public static class ServiceBureauTransmissionHelper
{
    /// <summary>Software version for EFILE headers taken from the executing assembly version.</summary>
    public static string ResolveSoftwareVersion()
    {
        return Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0";
    }

    /// <summary>
    /// Copies service bureau settings and IRS vault software id into transmission metadata.
    /// </summary>
    public static void ApplyFromAppSettings(AppSettings settings, TransmissionMetadata meta, string? irsSoftwareIdFromVault = null)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(meta);

        // Blank settings leave the existing metadata values in place; values that are set get
        // trimmed.
        if (!string.IsNullOrWhiteSpace(settings.ServiceBureauEroLegalName))
        {
            meta.EroName = settings.ServiceBureauEroLegalName.Trim();
        }

        if (!string.IsNullOrWhiteSpace(settings.ServiceBureauEroId))
        {
            meta.EroId = settings.ServiceBureauEroId.Trim();
        }

        meta.SoftwareId = ResolveTransmissionSoftwareId(settings, meta.SoftwareId, irsSoftwareIdFromVault);
    }

    /// <summary>Loads IRS <see cref="IrsCredentials.SoftwareId"/> (company IRS tab preferred, then root fallback).</summary>
    public static async Task<string?> GetIrsSoftwareIdFromVaultAsync(CredentialVaultService vault, Guid companyId, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(vault);

        // The company's credentials take priority; the root credentials are loaded only when the
        // company entry has no usable software id, and null means neither has one.
        IrsCredentials? fromCompany = await vault.LoadIrsCredentialsAsync(companyId, cancellationToken).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(fromCompany?.SoftwareId))
        {
            return fromCompany.SoftwareId.Trim();
        }

        IrsCredentials? fromRoot = await vault.LoadIrsCredentialsAsync(cancellationToken).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(fromRoot?.SoftwareId))
        {
            return fromRoot.SoftwareId.Trim();
        }

        return null;
    }

    private static string ResolveTransmissionSoftwareId(AppSettings settings, string? reportBuilderDefault, string? vaultSoftwareId)
    {
        if (!string.IsNullOrWhiteSpace(settings.ServiceBureauTransmissionSoftwareId))
        {
            return settings.ServiceBureauTransmissionSoftwareId.Trim();
        }

        if (!string.IsNullOrWhiteSpace(vaultSoftwareId))
        {
            return vaultSoftwareId.Trim();
        }

        // With neither override set, the metadata's current software id is returned unchanged.
        return reportBuilderDefault!;
    }

    /// <summary>True when metadata still carries placeholder ERO values from default <see cref="TransmissionMetadata"/>.</summary>
    public static bool UsesPlaceholderEro(TransmissionMetadata meta)
    {
        // True if either the ERO name or the id is blank or contains PLACEHOLDER in any letter
        // case, so a name like Placeholder ERO counts.
        return string.IsNullOrWhiteSpace(meta.EroName) || meta.EroName.Contains("PLACEHOLDER", StringComparison.OrdinalIgnoreCase)
               || string.IsNullOrWhiteSpace(meta.EroId) || meta.EroId.Contains("PLACEHOLDER", StringComparison.OrdinalIgnoreCase);
    }
}

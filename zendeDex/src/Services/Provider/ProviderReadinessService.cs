/*
 * Builds a readiness report for a company's provider setup by running a fixed sequence of checks.
 * Each check appends an item with a category, a Pass, Warning or Fail status, and a message. The
 * vault's company-scoped credentials are tried first, and the global set is used when that call
 * returns null. Platform options drive the endpoint and tax-payment checks and decide whether IRIS
 * OAuth is checked at all. An optional employer check supplied by the caller runs last, and the
 * report counts as ready only when no item is Fail.
 */
using zendeDex.Models.Provider;
using zendeDex.Services.Compliance;
using zendeDex.Services.Security;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Provider;

public sealed class ProviderReadinessService
{
    private readonly CredentialVaultService _credentialVault;
    private readonly ProviderPlatformOptions _options;

    public ProviderReadinessService(
        CredentialVaultService credentialVault,
        ProviderPlatformOptions options)
    {
        _credentialVault = credentialVault;
        _options = options;
    }

    public async Task<ProviderReadinessReport> EvaluateAsync(
        Guid companyId,
        Func<Task<EmployerComplianceEvaluation>>? runEmployerCheck = null,
        CancellationToken cancellationToken = default)
    {
        var items = new List<ProviderReadinessItem>();

        // Company-specific IRS credentials take priority; the overload without a company ID is
        // awaited only when the first call returns null.
        var irsCreds = await _credentialVault.LoadIrsCredentialsAsync(companyId, cancellationToken) ??
            await _credentialVault.LoadIrsCredentialsAsync(cancellationToken);
        items.Add(new ProviderReadinessItem
        {
            Category = "IRS MeF",
            Status = HasIrsCredentials(irsCreds) ? ProviderReadinessStatus.Pass : ProviderReadinessStatus.Fail,
            Message = HasIrsCredentials(irsCreds)
                ? $"IRS MeF credentials stored (EFIN: {Mask(irsCreds!.EFIN)}, Software ID: {Mask(irsCreds.SoftwareId)})."
                : "IRS MeF credentials are missing (EFIN, MeF user, certificate)."
        });

        // A placeholder MeF endpoint yields only a Warning, so on its own it never makes the
        // report not ready.
        var mefEndpointPlaceholder = IrsProductionEndpointCatalog.IsPlaceholderEndpoint(_options.MefProductionEndpoint);
        items.Add(new ProviderReadinessItem
        {
            Category = "MeF Endpoint",
            Status = mefEndpointPlaceholder ? ProviderReadinessStatus.Warning : ProviderReadinessStatus.Pass,
            Message = mefEndpointPlaceholder
                ? "MeF endpoint not mapped — apply official endpoints in Provider Admin."
                : $"MeF submit endpoint: {_options.MefProductionEndpoint}"
        });

        items.Add(new ProviderReadinessItem
        {
            Category = "IRIS",
            Status = _options.IsMockIrisEndpoint ? ProviderReadinessStatus.Warning : ProviderReadinessStatus.Pass,
            Message = _options.IsMockIrisEndpoint
                ? $"IRIS endpoint is not configured for production ({_options.IrisApiEndpoint}). Apply official endpoints in Provider Admin."
                : $"IRIS endpoint: {_options.IrisApiEndpoint}"
        });

        // Uses the same fallback as the IRS credentials: the company record first, then the global
        // one when that is null.
        var stored = await _credentialVault.LoadProviderPlatformCredentialsAsync(companyId, cancellationToken) ??
            await _credentialVault.LoadProviderPlatformCredentialsAsync(cancellationToken);

        // Client credentials are checked only against a live IRIS endpoint; when the mock endpoint
        // is configured, no IRIS OAuth item is added.
        if (!_options.IsMockIrisEndpoint)
        {
            // Decrypt returns an empty string for a missing secret, so the whitespace test below
            // treats absent and blank secrets alike.
            var irisSecret = Decrypt(stored?.IrisA2aClientSecretEncrypted);
            var irisOk = !string.IsNullOrWhiteSpace(stored?.IrisA2aClientId) &&
                         !string.IsNullOrWhiteSpace(irisSecret);
            items.Add(new ProviderReadinessItem
            {
                Category = "IRIS OAuth",
                Status = irisOk ? ProviderReadinessStatus.Pass : ProviderReadinessStatus.Fail,
                Message = irisOk
                    ? "IRIS A2A client credentials are stored."
                    : "IRIS A2A client ID/secret required for live transmission (from IRS API application)."
            });
        }

        var dwollaSecret = Decrypt(stored?.DwollaSecretEncrypted);
        // Missing ACH keys produce a Warning rather than a Fail, matching the message that
        // transfers fall back to stub IDs.
        var dwollaOk = _options.IsDwollaConfigured(stored?.DwollaKey, dwollaSecret);
        items.Add(new ProviderReadinessItem
        {
            Category = "Dwolla ACH",
            Status = dwollaOk ? ProviderReadinessStatus.Pass : ProviderReadinessStatus.Warning,
            Message = dwollaOk
                ? $"Dwolla key configured ({_options.DwollaApiBaseUrl})."
                : "Dwolla API key/secret not saved. ACH will use stub transfer IDs until configured."
        });

        // An ACH Funding item is added only when ACH is configured; without ACH keys the report
        // has no funding item at all.
        if (dwollaOk && string.IsNullOrWhiteSpace(stored?.EmployerFundingSourceId))
        {
            items.Add(new ProviderReadinessItem
            {
                Category = "ACH Funding",
                Status = ProviderReadinessStatus.Fail,
                Message = "Employer funding source ID is required for live ACH debits."
            });
        }
        else if (dwollaOk)
        {
            items.Add(new ProviderReadinessItem
            {
                Category = "ACH Funding",
                Status = ProviderReadinessStatus.Pass,
                Message = "Employer funding source ID is configured."
            });
        }

        // Enabled automated tax payments produce a Warning that calls for manual verification,
        // while disabled payments pass.
        items.Add(new ProviderReadinessItem
        {
            Category = "Tax Payments",
            Status = _options.EnableAutomatedTaxPayments ? ProviderReadinessStatus.Warning : ProviderReadinessStatus.Pass,
            Message = _options.EnableAutomatedTaxPayments
                ? "Automated tax payments enabled — verify EFTPS enrollment and 8655 authorization."
                : "Automated tax payments disabled (guided EFTPS/state portal mode)."
        });

        if (runEmployerCheck is not null)
        {
            // The delegate is awaited without the cancellation token, and the Fail message counts
            // only alerts with Blocking severity.
            var employer = await runEmployerCheck();
            items.Add(new ProviderReadinessItem
            {
                Category = "Employer Compliance",
                Status = employer.IsReady ? ProviderReadinessStatus.Pass : ProviderReadinessStatus.Fail,
                Message = employer.IsReady
                    ? "Employer onboarding checklist passed."
                    : $"Employer compliance blocked ({employer.Alerts.Count(x => x.Severity == ProviderComplianceSeverity.Blocking)} blocking alerts)."
            });
        }

        // Warnings are ignored here, so a single Fail item is enough to make IsReady false.
        var isReady = items.All(x => x.Status != ProviderReadinessStatus.Fail);

        return new ProviderReadinessReport
        {
            IsReady = isReady,
            Items = items
        };
    }

    /// <summary>
    /// Credentials count only when EFIN and MeF user ID are non-blank and the TDS certificate has
    /// at least one byte; the software ID is not required.
    /// </summary>
    private static bool HasIrsCredentials(Models.EFile.Credentials.IrsCredentials? creds)
    {
        if (creds is null)
        {
            return false;
        }

        return !string.IsNullOrWhiteSpace(creds.EFIN) &&
               !string.IsNullOrWhiteSpace(creds.MeFUserId) &&
               creds.TdsCertificate.Length > 0;
    }

    /// <summary>
    /// Trims the value and keeps only its last four characters, so "12345678" becomes "***5678".
    /// Values of four or fewer characters are shown whole, and blank ones are shown as a dash.
    /// </summary>
    private static string Mask(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "—";
        }

        var trimmed = value.Trim();
        return trimmed.Length <= 4 ? trimmed : $"***{trimmed[^4..]}";
    }

    /// <summary>
    /// Skips the vault for null or whitespace input, so an absent secret reads as empty and is
    /// never passed to DecryptSecret.
    /// </summary>
    private string Decrypt(string? encrypted)
    {
        return string.IsNullOrWhiteSpace(encrypted)
            ? string.Empty
            : _credentialVault.DecryptSecret(encrypted);
    }
}

/// <summary>
/// EvaluateAsync sets IsReady to true only when no entry in Items has Fail status.
/// </summary>
public sealed class ProviderReadinessReport
{
    public bool IsReady { get; init; }
    public IReadOnlyList<ProviderReadinessItem> Items { get; init; } = [];
}

public sealed class ProviderReadinessItem
{
    public string Category { get; init; } = string.Empty;
    public ProviderReadinessStatus Status { get; init; }
    public string Message { get; init; } = string.Empty;
}

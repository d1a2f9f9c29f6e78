/*
 * Builds, validates, transmits and tracks one IRIS filing for a company. The transmitter identity
 * (EFIN and software ID) is read from the credential vault and placed into a new build request.
 * The XML builder then produces the payload and envelope. An invalid build is stored and audited
 * without being sent. A valid one goes to the production transmitter when it reports it can
 * transmit, and otherwise to the fallback `Forms1099.Iris` service. It is stored as Submitted,
 * then the acknowledgment is polled, mapped to a status, updated and audited.
 */
using System.Text.Json;
using zendeDex.Models;
using zendeDex.Models.Provider;
using zendeDex.Services.Audit;
using zendeDex.Services.Forms1099;
using zendeDex.Services.Provider;
using zendeDex.Services.Security;

namespace zendeDex.Services.Filing;

public sealed class IrisSubmissionService
{
    private readonly IrisXmlBuilder _xmlBuilder;
    /// <summary>
    /// Fully qualified because that type shares this class's simple name, so an unqualified
    /// reference would resolve to this class instead.
    /// </summary>
    private readonly Forms1099.Iris.IrisSubmissionService _legacyIrisTransmitter;
    private readonly IProviderPlatformRepository _repository;
    private readonly ProviderAuditService _auditService;
    /// <summary>
    /// Base options that endpoint mapping overlays with current settings on each transmit and poll;
    /// a plain default instance is used when none is injected.
    /// </summary>
    private readonly ProviderPlatformOptions _options;
    private readonly ISettingsService _settingsService;
    private readonly CredentialVaultService _credentialVault;
    private readonly ProviderEndpointMappingService _endpointMapping;
    /// <summary>
    /// Shared by every per-call production transmitter; the default client has a 90-second timeout.
    /// </summary>
    private readonly HttpClient _httpClient;

    public IrisSubmissionService(
        IrisXmlBuilder xmlBuilder,
        Forms1099.Iris.IrisSubmissionService legacyIrisTransmitter,
        IProviderPlatformRepository repository,
        ProviderAuditService auditService,
        ISettingsService settingsService,
        CredentialVaultService credentialVault,
        ProviderEndpointMappingService endpointMapping,
        ProviderPlatformOptions? options = null,
        HttpClient? httpClient = null)
    {
        _xmlBuilder = xmlBuilder;
        _legacyIrisTransmitter = legacyIrisTransmitter;
        _repository = repository;
        _auditService = auditService;
        _settingsService = settingsService;
        _credentialVault = credentialVault;
        _endpointMapping = endpointMapping;
        _options = options ?? new ProviderPlatformOptions();
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(90) };
    }

    /// <summary>
    /// Any EFIN or software ID the caller sets on the request is discarded in favour of the vault
    /// values. A thrown transmit or poll propagates to the caller rather than being turned into a
    /// result.
    /// </summary>
    public async Task<IrisProviderSubmissionResult> GenerateValidateAndSubmitAsync(
        IrisXmlBuildRequest buildRequest,
        CancellationToken cancellationToken = default)
    {
        var identity = await LoadIrsIdentityAsync(buildRequest.CompanyId, cancellationToken).ConfigureAwait(false);
        // The properties are init-only, so the identity can only be applied by copying the
        // request. If neither vault lookup finds credentials, both identity fields become null and
        // the build proceeds with them.
        buildRequest = new IrisXmlBuildRequest
        {
            CompanyId = buildRequest.CompanyId,
            TaxYear = buildRequest.TaxYear,
            FormKind = buildRequest.FormKind,
            TestMode = buildRequest.TestMode,
            TransmitterEfin = identity.Efin,
            SoftwareId = identity.SoftwareId
        };

        var built = await _xmlBuilder.BuildAsync(buildRequest, cancellationToken).ConfigureAwait(false);
        // Period is the tax year as text, so 2024 becomes "2024". ValidationErrorsJson is written
        // on both paths; an empty error list serializes as "[]".
        var submission = new ProviderFilingSubmission
        {
            Id = Guid.NewGuid(),
            CompanyId = buildRequest.CompanyId,
            FormType = MapFormType(buildRequest.FormKind),
            TaxYear = buildRequest.TaxYear,
            Period = buildRequest.TaxYear.ToString(),
            Status = built.IsValid ? ProviderSubmissionStatus.Validated : ProviderSubmissionStatus.FormattedError,
            PayloadXml = built.PayloadXml,
            PackagePath = built.PackagePath,
            ValidationErrorsJson = JsonSerializer.Serialize(built.ValidationErrors)
        };

        // An invalid build is saved once with FormattedError status and never transmitted, so the
        // returned result keeps its empty ReceiptId.
        if (!built.IsValid)
        {
            await _repository.SaveFilingSubmissionAsync(buildRequest.CompanyId, submission, cancellationToken).ConfigureAwait(false);
            await _auditService.RecordFilingAsync(buildRequest.CompanyId, submission, "ValidationFailed", cancellationToken).ConfigureAwait(false);
            return new IrisProviderSubmissionResult
            {
                SubmissionId = submission.Id,
                Status = submission.Status,
                Errors = built.ValidationErrors
            };
        }

        // The valid submission has not been saved yet, so if transmission throws, no record of it
        // is persisted.
        var receipt = await TransmitAsync(buildRequest.CompanyId, built.EnvelopeXml, cancellationToken).ConfigureAwait(false);
        submission.Status = ProviderSubmissionStatus.Submitted;
        submission.TransmissionReceiptId = receipt.ReceiptId;
        submission.SubmittedAtUtc = DateTime.UtcNow;
        // Saved before polling so that a Submitted record holding the receipt ID exists even if
        // polling then throws; the later write is an update of this same record.
        await _repository.SaveFilingSubmissionAsync(buildRequest.CompanyId, submission, cancellationToken).ConfigureAwait(false);

        var ack = await PollAcknowledgmentAsync(buildRequest.CompanyId, receipt, cancellationToken).ConfigureAwait(false);
        submission.AcknowledgmentXml = ack.RawContent;
        submission.AcknowledgedAtUtc = DateTime.UtcNow;
        // Only Accepted and Rejected are final here; PartiallyAccepted and any other ack status
        // become PendingAck, though AcknowledgedAtUtc is still stamped.
        submission.Status = ack.Status switch
        {
            Forms1099AckStatus.Accepted => ProviderSubmissionStatus.Accepted,
            Forms1099AckStatus.Rejected => ProviderSubmissionStatus.Rejected,
            Forms1099AckStatus.PartiallyAccepted => ProviderSubmissionStatus.PendingAck,
            _ => ProviderSubmissionStatus.PendingAck
        };
        await _repository.UpdateFilingSubmissionAsync(buildRequest.CompanyId, submission, cancellationToken).ConfigureAwait(false);
        await _auditService.RecordFilingAsync(buildRequest.CompanyId, submission, "Acknowledged", cancellationToken).ConfigureAwait(false);

        return new IrisProviderSubmissionResult
        {
            SubmissionId = submission.Id,
            Status = submission.Status,
            ReceiptId = receipt.ReceiptId,
            AcknowledgmentXml = ack.RawContent
        };
    }

    /// <summary>
    /// Pass-through lookup scoped to the company as well as the submission ID.
    /// </summary>
    public async Task<ProviderFilingSubmission?> GetSubmissionAsync(
        Guid companyId,
        Guid submissionId,
        CancellationToken cancellationToken = default)
        => await _repository.GetFilingSubmissionAsync(companyId, submissionId, cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Options are re-resolved and a new production transmitter is built per call. The fallback
    /// path does not receive the company ID.
    /// </summary>
    private async Task<Forms1099SubmissionReceipt> TransmitAsync(
        Guid companyId,
        string envelopeXml,
        CancellationToken cancellationToken)
    {
        var liveOptions = await ResolveLiveOptionsAsync(cancellationToken).ConfigureAwait(false);
        var transmitter = new IrisProductionTransmitter(liveOptions, _credentialVault, companyId, _httpClient);
        if (transmitter.CanTransmit)
        {
            return await transmitter.SubmitAsync(envelopeXml, cancellationToken).ConfigureAwait(false);
        }

        return await _legacyIrisTransmitter.SubmitAsync(envelopeXml, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The production-or-fallback choice is made again here from freshly loaded settings. If
    /// settings change between submit and poll, the poll can go through a different transmitter
    /// than the one that submitted.
    /// </summary>
    private async Task<Forms1099Acknowledgment> PollAcknowledgmentAsync(
        Guid companyId,
        Forms1099SubmissionReceipt receipt,
        CancellationToken cancellationToken)
    {
        var liveOptions = await ResolveLiveOptionsAsync(cancellationToken).ConfigureAwait(false);
        var transmitter = new IrisProductionTransmitter(liveOptions, _credentialVault, companyId, _httpClient);
        if (transmitter.CanTransmit)
        {
            return await transmitter.PollAcknowledgmentAsync(receipt, cancellationToken).ConfigureAwait(false);
        }

        return await _legacyIrisTransmitter.PollAcknowledgmentAsync(receipt, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Settings are loaded on every call, so endpoint changes take effect without rebuilding the
    /// service.
    /// </summary>
    private async Task<ProviderPlatformOptions> ResolveLiveOptionsAsync(CancellationToken cancellationToken)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken).ConfigureAwait(false);
        return _endpointMapping.ResolveLiveOptions(settings, _options);
    }

    /// <summary>
    /// Company-scoped credentials win whenever a record exists, even one whose EFIN or software ID
    /// is null; workspace-wide credentials are consulted only when no scoped record is found.
    /// </summary>
    private async Task<(string? Efin, string? SoftwareId)> LoadIrsIdentityAsync(Guid companyId, CancellationToken cancellationToken)
    {
        var scopedCredentials = await _credentialVault.LoadIrsCredentialsAsync(companyId, cancellationToken).ConfigureAwait(false);
        if (scopedCredentials is not null)
        {
            return (scopedCredentials.EFIN, scopedCredentials.SoftwareId);
        }

        var workspaceCredentials = await _credentialVault.LoadIrsCredentialsAsync(cancellationToken).ConfigureAwait(false);
        return workspaceCredentials is null
            ? (null, null)
            : (workspaceCredentials.EFIN, workspaceCredentials.SoftwareId);
    }

    /// <summary>
    /// W2, W3 and 1099-NEC map one-to-one; any other kind is recorded as Form1099Nec.
    /// </summary>
    private static ProviderFilingFormType MapFormType(IrisProviderFormKind kind)
        => kind switch
        {
            IrisProviderFormKind.W2 => ProviderFilingFormType.W2,
            IrisProviderFormKind.W3 => ProviderFilingFormType.W3,
            IrisProviderFormKind.Form1099Nec => ProviderFilingFormType.Form1099Nec,
            _ => ProviderFilingFormType.Form1099Nec
        };
}

/// <summary>
/// Input to the XML builder; the two identity fields are filled by the service from the vault.
/// </summary>
public sealed class IrisXmlBuildRequest
{
    public Guid CompanyId { get; init; }
    public int TaxYear { get; init; }
    public IrisProviderFormKind FormKind { get; init; }
    public bool TestMode { get; init; }
    public string? TransmitterEfin { get; init; }
    public string? SoftwareId { get; init; }
}

/// <summary>
/// IsValid decides whether anything is sent. PayloadXml is stored on the submission, while
/// EnvelopeXml is what gets transmitted.
/// </summary>
public sealed class IrisXmlBuildResult
{
    public bool IsValid { get; init; }
    public string PayloadXml { get; init; } = string.Empty;
    public string EnvelopeXml { get; init; } = string.Empty;
    public string? PackagePath { get; init; }
    public IReadOnlyList<string> ValidationErrors { get; init; } = [];
}

/// <summary>
/// After a validation failure this carries the errors, with ReceiptId left empty. After an
/// acknowledgment it carries the receipt and raw ack XML, with Errors left empty.
/// </summary>
public sealed class IrisProviderSubmissionResult
{
    public Guid SubmissionId { get; init; }
    public string ReceiptId { get; init; } = string.Empty;
    public ProviderSubmissionStatus Status { get; init; }
    public string? AcknowledgmentXml { get; init; }
    public IReadOnlyList<string> Errors { get; init; } = [];
}

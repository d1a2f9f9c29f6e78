/*
 * Sends one IRS production filing and tracks its acknowledgment. A submit first passes a chain of
 * refusals: environment, jurisdiction, an existing production submission for the package, the
 * optional reconciliation gate, and credentials. It then reads the package from disk, has the
 * envelope builder wrap and sign it, posts it, parses the receipt, stores a new submission record,
 * logs it, and polls once for the acknowledgment. The stored receipt text is the state shared
 * between a submit and later polls: polling derives its URL from it, and each acknowledgment
 * overwrites the record's status and error lists. Retry re-enters the same submit path from a
 * Rejected or Failed record.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using zendeDex.EFile.Models.EFile;
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Models.EFile.Credentials;
using zendeDex.Services.EFile.Compliance;
using zendeDex.Services.Compliance;
using zendeDex.Services.Security;

namespace zendeDex.Services.EFile.MeF;

public sealed class MeFProductionSubmissionService
{
    private readonly IEFileSubmissionRepository _submissionRepository;
    private readonly EFilePackagingService _packagingService;
    private readonly ISettingsService _settingsService;
    private readonly CredentialVaultService _vaultService;
    private readonly MeFSecurityEnvelopeBuilder _envelopeBuilder;
    private readonly EFileErrorMapper _errorMapper;
    private readonly EFileComplianceLogger _complianceLogger;
    /// <summary>
    /// Optional; when null, the reconciliation gate step is skipped and no gate entry is written to
    /// the audit trail.
    /// </summary>
    private readonly FilingReconciliationGateService? _reconciliationGate;
    /// <summary>
    /// The same client serves the submit POST and every acknowledgment GET.
    /// </summary>
    private readonly HttpClient _httpClient;

    public MeFProductionSubmissionService(
        IEFileSubmissionRepository submissionRepository,
        EFilePackagingService packagingService,
        ISettingsService settingsService,
        CredentialVaultService vaultService,
        MeFSecurityEnvelopeBuilder envelopeBuilder,
        EFileErrorMapper errorMapper,
        EFileComplianceLogger complianceLogger,
        FilingReconciliationGateService? reconciliationGate = null,
        HttpClient? httpClient = null)
    {
        _submissionRepository = submissionRepository;
        _packagingService = packagingService;
        _settingsService = settingsService;
        _vaultService = vaultService;
        _envelopeBuilder = envelopeBuilder;
        _errorMapper = errorMapper;
        _complianceLogger = complianceLogger;
        _reconciliationGate = reconciliationGate;
        // Without an injected client, a private one is created with a 60-second timeout, which
        // bounds the POST and each poll.
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
    }

    /// <summary>
    /// Loads the company's credentials when an id is given and the default set otherwise. Each
    /// required field is checked independently so every gap is reported at once; for example, a
    /// missing EFIN and private key yield two messages and IsValid false. A null credential set
    /// stops at the single "not configured" message.
    /// </summary>
    public async Task<(bool IsValid, List<string> Errors)> ValidateCredentialsAsync(Guid? companyId = null, CancellationToken cancellationToken = default)
    {
        var errors = new List<string>();
        var credentials = companyId.HasValue
            ? await _vaultService.LoadIrsCredentialsAsync(companyId.Value, cancellationToken)
            : await _vaultService.LoadIrsCredentialsAsync(cancellationToken);
        if (credentials is null)
        {
            errors.Add("IRS credentials are not configured.");
            return (false, errors);
        }

        if (string.IsNullOrWhiteSpace(credentials.EFIN)) errors.Add("EFIN is required.");
        if (string.IsNullOrWhiteSpace(credentials.SoftwareId)) errors.Add("Software ID is required.");
        if (string.IsNullOrWhiteSpace(credentials.MeFUserId)) errors.Add("MeF User ID is required.");
        if (string.IsNullOrWhiteSpace(credentials.MeFPasswordEncrypted)) errors.Add("MeF password is required.");
        // The certificate and key count as missing only when null or zero-length; their contents
        // are not parsed here, so a malformed key passes this check and fails later when signing.
        if (credentials.TdsCertificate is null || credentials.TdsCertificate.Length == 0) errors.Add("TDS certificate is required.");
        if (credentials.TdsPrivateKey is null || credentials.TdsPrivateKey.Length == 0) errors.Add("TDS private key is required.");

        return (errors.Count == 0, errors);
    }

    /// <summary>
    /// Collects every problem rather than stopping at the first: the environment setting, the
    /// endpoint, then all credential messages. IsReady is true only when the combined list is
    /// empty.
    /// </summary>
    public async Task<(bool IsReady, List<string> Errors)> ValidateProductionReadinessAsync(Guid? companyId = null, CancellationToken cancellationToken = default)
    {
        var errors = new List<string>();
        var settings = await _settingsService.LoadAsync(cancellationToken);

        if (settings.CurrentEFileEnvironment != EFileEnvironment.Production)
            errors.Add("Environment must be set to Production.");

        // The placeholder test runs only for a non-blank endpoint, so a blank one yields just the
        // "required" message.
        if (string.IsNullOrWhiteSpace(settings.IrsProductionEndpoint))
            errors.Add("IRS production endpoint is required.");
        else if (IsLikelyPlaceholderEndpoint(settings.IrsProductionEndpoint))
            errors.Add("IRS production endpoint still appears to be placeholder/mock.");

        var (credentialsValid, credentialErrors) = await ValidateCredentialsAsync(companyId, cancellationToken);
        errors.AddRange(credentialErrors);
        return (errors.Count == 0, errors);
    }

    /// <summary>
    /// Every check before the network call throws InvalidOperationException, so nothing is sent or
    /// stored unless all of them pass. The cheap settings checks come before the repository, gate
    /// and vault calls.
    /// </summary>
    public async Task<EFileSubmissionRecord> SubmitTransmissionRecordAsync(
        EFileTransmissionRecord transmissionRecord,
        string submittedByUser,
        string submittedFromIp,
        Guid? companyId = null,
        CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken);
        if (settings.CurrentEFileEnvironment != EFileEnvironment.Production)
            throw new InvalidOperationException("Production submissions are only allowed in Production mode.");

        if (!string.Equals(transmissionRecord.Jurisdiction, "IRS", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Selected transmission is not an IRS package.");

        // Refuses a package the repository already holds a production submission for.
        if (await _submissionRepository.HasProductionSubmissionForPackageAsync(transmissionRecord.PackageId, cancellationToken))
            throw new InvalidOperationException("A production submission already exists for this package.");

        FilingReconciliationGateResult? gate = null;
        if (_reconciliationGate is not null)
        {
            gate = await _reconciliationGate.ValidateTransmissionAsync(transmissionRecord, cancellationToken);
            // A failing gate aborts with its errors joined by spaces; a passing result is kept so
            // its figures go into the audit trail.
            if (!gate.IsPass)
                throw new InvalidOperationException("Filing reconciliation gate failed: " + string.Join(" ", gate.Errors));
        }

        var (credentialsValid, credentialErrors) = await ValidateCredentialsAsync(companyId, cancellationToken);
        if (!credentialsValid)
            throw new InvalidOperationException(string.Join(Environment.NewLine, credentialErrors));

        // Credentials are loaded again for use after validation, and the null check covers a vault
        // that returns nothing on this second load.
        var credentials = (companyId.HasValue
                ? await _vaultService.LoadIrsCredentialsAsync(companyId.Value, cancellationToken)
                : await _vaultService.LoadIrsCredentialsAsync(cancellationToken))
            ?? throw new InvalidOperationException("IRS credentials are not configured.");
        // The package is read from the stored path, so the file contents on disk are what get
        // signed and recorded.
        var package = _packagingService.ReadPackageFromDisk(transmissionRecord.PackagePath);
        var soapEnvelope = _envelopeBuilder.BuildSecurityEnvelope(package, credentials);

        var endpoint = settings.IrsProductionEndpoint;
        // A non-success HTTP status throws here, before any receipt is parsed or record written.
        var receiptXml = await SubmitSoapEnvelopeAsync(endpoint, credentials, soapEnvelope, cancellationToken);
        // Throws when the response carries no receipt id; the parsed receipt id goes into the
        // compliance log entry.
        var receipt = ParseReceipt(receiptXml, endpoint);

        // The attempt number counts existing submissions for the package plus one; with two
        // already stored, the new record gets 3.
        var attempt = await _submissionRepository.GetAttemptCountAsync(package.PackageId, cancellationToken) + 1;
        // Identity fields come from the first return only. The envelope builder has already
        // rejected a package with no returns, so First cannot fail here.
        var first = package.Envelope.Returns.First();

        // Status starts as Submitted, with empty JSON arrays for the error lists and empty
        // acknowledgment text; the poll at the end replaces these.
        var record = new EFileSubmissionRecord
        {
            Id = Guid.NewGuid(),
            PackageId = package.PackageId,
            EnvelopeId = package.Envelope.EnvelopeId,
            ReturnId = first.ReturnId,
            AttemptNumber = attempt,
            FormType = first.FormType.ToString(),
            Period = first.Period,
            EmployerName = first.EmployerName,
            EmployerEIN = first.EmployerEIN,
            Jurisdiction = "IRS",
            SubmittedUtc = DateTime.UtcNow,
            Status = "Submitted",
            ErrorCodesJson = "[]",
            ErrorMessagesJson = "[]",
            ErrorFieldsJson = "[]",
            SubmissionReceiptXml = receiptXml,
            AcknowledgmentXml = string.Empty,
            AuditTrailJson = BuildInitialAudit(submittedByUser, submittedFromIp, endpoint, gate),
            PackagePath = transmissionRecord.PackagePath,
            IsProduction = true,
            ProductionEndpointUrl = endpoint,
            ProductionSubmissionReceiptXml = receiptXml,
            ProductionAcknowledgmentXml = string.Empty,
            SubmittedByUser = submittedByUser,
            SubmittedFromIp = submittedFromIp
        };

        // The record is stored before logging and polling so that PollAcknowledgmentAsync can load
        // it by id.
        await _submissionRepository.AddAsync(record, cancellationToken);
        await _complianceLogger.LogProductionSubmissionAsync(
            "IRS",
            record.FormType,
            record.EmployerName,
            endpoint,
            submittedFromIp,
            true,
            $"ReceiptId={receipt.ReceiptId};User={submittedByUser}",
            cancellationToken);

        // Makes one immediate poll. If the acknowledgment is still Pending, the returned record
        // says so, and later calls to PollAcknowledgmentAsync update it again.
        return await PollAcknowledgmentAsync(record.Id, cancellationToken);
    }

    /// <summary>
    /// Reloads the record so each poll works from stored data, and refuses anything that is not an
    /// IRS production record.
    /// </summary>
    public async Task<EFileSubmissionRecord> PollAcknowledgmentAsync(Guid submissionId, CancellationToken cancellationToken = default)
    {
        var record = await _submissionRepository.GetByIdAsync(submissionId, cancellationToken) ?? throw new InvalidOperationException("Submission record not found.");
        if (!record.IsProduction || !string.Equals(record.Jurisdiction, "IRS", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Submission is not an IRS production submission.");

        // The polling URL is read from the stored receipt's PollingUrl element; when that is absent,
        // including for a JSON receipt, it is derived from the receipt id and the production endpoint.
        var pollingUrl = ExtractPollingUrl(record.ProductionSubmissionReceiptXml);
        if (string.IsNullOrWhiteSpace(pollingUrl))
            pollingUrl = ParseReceipt(record.ProductionSubmissionReceiptXml, record.ProductionEndpointUrl ?? string.Empty).PollingUrl;
        // When both sources are empty, no URL can be built, so the poll stops here.
        if (string.IsNullOrWhiteSpace(pollingUrl))
            throw new InvalidOperationException("PollingUrl is missing from production receipt.");

        // GetStringAsync throws on a non-success status, which leaves the stored record unchanged.
        var ackXml = await _httpClient.GetStringAsync(pollingUrl, cancellationToken);
        var ack = ParseAck(ackXml);

        // Every field is overwritten on each poll, so the record reflects only the latest
        // acknowledgment. AcknowledgedUtc stays null while Pending and otherwise takes the local
        // parse time, not a time read from the acknowledgment.
        record.Status = ack.Status.ToString();
        record.AcknowledgedUtc = ack.Status == EFileSubmissionStatus.Pending ? null : ack.TimestampUtc;
        record.ErrorCodesJson = JsonSerializer.Serialize(ack.ErrorCodes);
        record.ErrorMessagesJson = JsonSerializer.Serialize(ack.ErrorMessages);
        record.ErrorFieldsJson = JsonSerializer.Serialize(ack.ErrorFields);
        record.AcknowledgmentXml = ackXml;
        record.ProductionAcknowledgmentXml = ackXml;
        await _submissionRepository.UpdateAsync(record, cancellationToken);
        return record;
    }

    /// <summary>
    /// Only Rejected or Failed records may be retried, compared case-insensitively against the enum
    /// names. A new transmission record is rebuilt from the stored fields and sent through
    /// SubmitTransmissionRecordAsync, so all of its checks run again and a new record gets the next
    /// attempt number.
    /// </summary>
    public async Task<EFileSubmissionRecord> RetrySubmissionAsync(
        Guid submissionId,
        string submittedByUser,
        string submittedFromIp,
        Guid? companyId = null,
        CancellationToken cancellationToken = default)
    {
        var source = await _submissionRepository.GetByIdAsync(submissionId, cancellationToken)
            ?? throw new InvalidOperationException("Submission record not found.");
        if (!string.Equals(source.Status, EFileSubmissionStatus.Rejected.ToString(), StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(source.Status, EFileSubmissionStatus.Failed.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Retry is only allowed for Rejected or Failed records.");
        }

        var transmission = new EFileTransmissionRecord
        {
            Id = Guid.NewGuid(),
            PackageId = source.PackageId,
            FormType = source.FormType,
            Period = source.Period,
            EmployerName = source.EmployerName,
            EmployerEIN = source.EmployerEIN,
            Jurisdiction = "IRS",
            CreatedUtc = DateTime.UtcNow,
            PackagePath = source.PackagePath
        };

        return await SubmitTransmissionRecordAsync(transmission, submittedByUser, submittedFromIp, companyId, cancellationToken);
    }

    private async Task<string> SubmitSoapEnvelopeAsync(
        string endpoint,
        IrsCredentials credentials,
        string soapEnvelopeXml,
        CancellationToken cancellationToken)
    {
        // Posts the envelope as UTF-8 text/xml with a SOAPAction header of Submit.
        using var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
        request.Content = new StringContent(soapEnvelopeXml, Encoding.UTF8, "text/xml");
        request.Headers.Add("SOAPAction", "Submit");

        // The password is decrypted per request, and when it comes back blank no Authorization
        // header is sent. For user U and password P, the header value is the Base64 of the UTF-8
        // text U:P.
        var password = _vaultService.DecryptSecret(credentials.MeFPasswordEncrypted);
        if (!string.IsNullOrWhiteSpace(password))
        {
            var basicBytes = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{credentials.MeFUserId}:{password}"));
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", basicBytes);
        }

        using var response = await _httpClient.SendAsync(request, cancellationToken);
        // The body is read before the status check so a failure message can include the server's
        // response text.
        var content = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"IRS submission failed ({(int)response.StatusCode}): {content}");

        return content;
    }

    /// <summary>
    /// Tries XML first and JSON second, swallowing exceptions from each parser so the other can be
    /// tried; only the final throw reports failure. XML lookups use unqualified names directly
    /// under the root, so a namespaced ReceiptId is not found. Without a PollingUrl, the endpoint
    /// loses any trailing slash and gets /ack/ plus the id appended, so a base ending in a slash
    /// with receipt R1 becomes base/ack/R1.
    /// </summary>
    private static EFileSubmissionReceipt ParseReceipt(string responseText, string endpoint)
    {
        try
        {
            var xml = XDocument.Parse(responseText).Root;
            var receiptId = xml?.Element("ReceiptId")?.Value;
            var pollingUrl = xml?.Element("PollingUrl")?.Value;
            if (!string.IsNullOrWhiteSpace(receiptId))
            {
                return new EFileSubmissionReceipt
                {
                    ReceiptId = receiptId,
                    Status = EFileSubmissionStatus.Submitted,
                    PollingUrl = string.IsNullOrWhiteSpace(pollingUrl) ? $"{endpoint.TrimEnd('/')}/ack/{receiptId}" : pollingUrl
                };
            }
        }
        catch
        {
        }

        try
        {
            // System.Text.Json matches property names case-sensitively by default, so the JSON
            // keys must be exactly ReceiptId and PollingUrl.
            var dto = JsonSerializer.Deserialize<ReceiptDto>(responseText);
            if (dto is not null && !string.IsNullOrWhiteSpace(dto.ReceiptId))
            {
                return new EFileSubmissionReceipt
                {
                    ReceiptId = dto.ReceiptId,
                    Status = EFileSubmissionStatus.Submitted,
                    PollingUrl = string.IsNullOrWhiteSpace(dto.PollingUrl) ? $"{endpoint.TrimEnd('/')}/ack/{dto.ReceiptId}" : dto.PollingUrl
                };
            }
        }
        catch
        {
        }

        throw new InvalidOperationException("Unable to parse IRS submission receipt.");
    }

    /// <summary>
    /// Maps the root Status text exactly, case included. A missing Status counts as Pending, and
    /// any unlisted text, such as lower-case accepted, becomes Failed.
    /// </summary>
    private EFileAcknowledgmentResult ParseAck(string xml)
    {
        var root = XDocument.Parse(xml).Root ?? throw new InvalidOperationException("IRS acknowledgment XML is invalid.");
        var statusText = root.Element("Status")?.Value?.Trim() ?? "Pending";
        var parsedStatus = statusText switch
        {
            "Accepted" => EFileSubmissionStatus.Accepted,
            "Rejected" => EFileSubmissionStatus.Rejected,
            "PartiallyAccepted" => EFileSubmissionStatus.PartiallyAccepted,
            "Pending" => EFileSubmissionStatus.Pending,
            _ => EFileSubmissionStatus.Failed
        };

        // Codes, messages and fields are collected as separate lists from direct children of
        // Errors. Blank entries are dropped, so the three lists need not line up by index.
        var errorCodes = root.Element("Errors")?.Elements("ErrorCode").Select(x => x.Value.Trim()).Where(x => x.Length > 0).ToList() ?? new List<string>();
        var errorMessages = root.Element("Errors")?.Elements("ErrorMessage").Select(x => x.Value.Trim()).Where(x => x.Length > 0).ToList() ?? new List<string>();
        var errorFields = root.Element("Errors")?.Elements("ErrorField").Select(x => x.Value.Trim()).Where(x => x.Length > 0).ToList() ?? new List<string>();

        // When only codes are present, the error mapper turns each one into a message, giving one
        // message per code in the same order.
        if (errorCodes.Count > 0 && errorMessages.Count == 0)
            errorMessages = errorCodes.Select(_errorMapper.MapCode).ToList();

        return new EFileAcknowledgmentResult
        {
            Status = parsedStatus,
            ErrorCodes = errorCodes,
            ErrorMessages = errorMessages,
            ErrorFields = errorFields,
            TimestampUtc = DateTime.UtcNow,
            AcknowledgmentXml = xml
        };
    }

    /// <summary>
    /// Returns empty for text that is not XML, such as a JSON receipt, or that lacks a PollingUrl
    /// child under the root; that empty result sends the caller on to ParseReceipt.
    /// </summary>
    private static string ExtractPollingUrl(string receiptXml)
    {
        try
        {
            var xml = XDocument.Parse(receiptXml).Root;
            return xml?.Element("PollingUrl")?.Value ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Produces a JSON array with one entry, or two when a gate ran. The gate entry's details is
    /// itself a serialized JSON string, so readers must parse it a second time. Its property names
    /// keep their PascalCase form, while the outer entries use the lower-case names written here.
    /// </summary>
    private static string BuildInitialAudit(string submittedByUser, string submittedFromIp, string endpoint, FilingReconciliationGateResult? gate)
    {
        var entries = new List<object>
        {
            new
            {
                timestampUtc = DateTime.UtcNow,
                action = "ProductionSubmitted",
                details = $"User={submittedByUser};IP={submittedFromIp};Endpoint={endpoint}"
            }
        };

        if (gate is not null)
        {
            entries.Add(new
            {
                timestampUtc = DateTime.UtcNow,
                action = "FilingGateCertificate",
                details = JsonSerializer.Serialize(new
                {
                    gate.IsPass,
                    gate.Errors,
                    gate.Warnings,
                    gate.DeclaredFederal,
                    gate.ReplayFederal,
                    gate.DeclaredState,
                    gate.ReplayState,
                    gate.SnapshotCount
                })
            });
        }

        return JsonSerializer.Serialize(entries);
    }

    /// <summary>
    /// Trims and lower-cases before matching, so an endpoint containing .EXAMPLE or Mock- also
    /// counts as a placeholder.
    /// </summary>
    private static bool IsLikelyPlaceholderEndpoint(string url)
    {
        var value = url.Trim().ToLowerInvariant();
        return value.Contains(".example") || value.Contains("mock-");
    }

    /// <summary>
    /// Target for the JSON receipt form; both properties default to empty, so a missing key reads
    /// as blank and fails the ReceiptId check.
    /// </summary>
    private sealed class ReceiptDto
    {
        public string ReceiptId { get; set; } = string.Empty;
        public string PollingUrl { get; set; } = string.Empty;
    }
}

/*
 * Sends an NC e-file package to the production endpoint, records the submission and polls for its
 * acknowledgment. A submission first passes environment, jurisdiction, duplicate,
 * reconciliation-gate and credential checks. It then gets a token and endpoint from
 * NcDorProductionService, posts the package's first payload and parses the reply into a receipt.
 * Next it stores a new submission record with an audit trail, logs it, and immediately polls once.
 * Polling finds the acknowledgment URL from the stored receipt, parses the acknowledgment XML and
 * updates the same record. Retry rebuilds a transmission from a stored record and runs the whole
 * submit path again.
 */
using System.Text;
using System.Net.Http.Headers;
using System.Text.Json;
using zendeDex.EFile.Models.EFile;
using zendeDex.Models;
using zendeDex.Services.Compliance;
using System.Xml.Linq;
using EFileSubmissionStatus = zendeDex.EFile.Models.EFile.EFileSubmissionStatus;
using EFileEnvironment = zendeDex.Models.EFile.EFileEnvironment;

namespace zendeDex.Services.EFile.Nc;

public sealed class NcDorProductionSubmissionService
{
    private readonly IEFileSubmissionRepository _submissionRepository;
    private readonly EFilePackagingService _packagingService;
    private readonly ISettingsService _settingsService;
    private readonly NcDorProductionService _ncProductionService;
    private readonly zendeDex.Services.EFile.Compliance.EFileComplianceLogger _complianceLogger;
    /// <summary>
    /// Optional. When null, the reconciliation gate is skipped and no gate entry is written to the
    /// audit trail.
    /// </summary>
    private readonly FilingReconciliationGateService? _reconciliationGate;
    private readonly HttpClient _httpClient;

    public NcDorProductionSubmissionService(
        IEFileSubmissionRepository submissionRepository,
        EFilePackagingService packagingService,
        ISettingsService settingsService,
        NcDorProductionService ncProductionService,
        zendeDex.Services.EFile.Compliance.EFileComplianceLogger complianceLogger,
        FilingReconciliationGateService? reconciliationGate = null,
        HttpClient? httpClient = null)
    {
        _submissionRepository = submissionRepository;
        _packagingService = packagingService;
        _settingsService = settingsService;
        _ncProductionService = ncProductionService;
        _complianceLogger = complianceLogger;
        _reconciliationGate = reconciliationGate;
        // The 60-second default client is shared by payload posts and acknowledgment polls.
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
    }

    /// <summary>
    /// Checks run in a fixed order before anything is sent: Production environment, NC
    /// jurisdiction, no existing production submission for the package, the reconciliation gate,
    /// then credentials. Each failure throws InvalidOperationException, so nothing is posted or
    /// recorded until all of them pass.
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
        {
            throw new InvalidOperationException("Production submissions are only allowed in Production mode.");
        }

        if (!string.Equals(transmissionRecord.Jurisdiction, "NC", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Selected transmission is not an NC package.");
        }

        if (await _submissionRepository.HasProductionSubmissionForPackageAsync(transmissionRecord.PackageId, cancellationToken))
        {
            throw new InvalidOperationException("A production submission already exists for this package.");
        }

        FilingReconciliationGateResult? gate = null;
        if (_reconciliationGate is not null)
        {
            gate = await _reconciliationGate.ValidateTransmissionAsync(transmissionRecord, cancellationToken);
            if (!gate.IsPass)
            {
                throw new InvalidOperationException(
                    "Filing reconciliation gate failed: " + string.Join(" ", gate.Errors));
            }
        }

        // Credentials are validated before the token call so that missing fields surface as a list
        // of messages, one per line, rather than as a single token error.
        var creds = await _ncProductionService.ValidateCredentialsAsync(companyId, cancellationToken);
        if (!creds.IsValid)
        {
            throw new InvalidOperationException(string.Join(Environment.NewLine, creds.Errors));
        }

        var token = await _ncProductionService.RetrieveOrRefreshTokenAsync(companyId, cancellationToken);
        var endpoint = await _ncProductionService.GetProductionEndpointAsync(cancellationToken);
        var package = _packagingService.ReadPackageFromDisk(transmissionRecord.PackagePath);
        // Only the first raw payload is sent. A package with none stops here, before any HTTP
        // call.
        var payload = package.RawPayloads.FirstOrDefault() ?? throw new InvalidOperationException("NC package does not contain a payload.");

        var receiptXml = await SubmitPayloadAsync(endpoint, token.AccessToken, payload, package, cancellationToken);
        // ParseReceipt throws when neither XML nor JSON yields a ReceiptId, and in that case no
        // record is added.
        var receipt = ParseReceipt(receiptXml, endpoint);

        // The attempt number is the stored count for this package plus one, so two earlier records
        // give attempt 3.
        var attemptNumber = await _submissionRepository.GetAttemptCountAsync(package.PackageId, cancellationToken) + 1;

        // Return-level fields on the record come from the envelope's first return only.
        var ret = package.Envelope.Returns.First();
        // Status starts as "Submitted", with empty JSON error arrays and empty acknowledgment XML.
        // The receipt is stored in both receipt fields, and PollAcknowledgmentAsync later reads
        // ProductionSubmissionReceiptXml to find the polling URL.
        var record = new EFileSubmissionRecord
        {
            Id = Guid.NewGuid(),
            PackageId = package.PackageId,
            EnvelopeId = package.Envelope.EnvelopeId,
            ReturnId = ret.ReturnId,
            AttemptNumber = attemptNumber,
            FormType = ret.FormType.ToString(),
            Period = ret.Period,
            EmployerName = ret.EmployerName,
            EmployerEIN = ret.EmployerEIN,
            Jurisdiction = "NC",
            SubmittedUtc = DateTime.UtcNow,
            Status = "Submitted",
            ErrorCodesJson = "[]",
            ErrorMessagesJson = "[]",
            ErrorFieldsJson = "[]",
            SubmissionReceiptXml = receiptXml,
            AcknowledgmentXml = string.Empty,
            AuditTrailJson = BuildInitialAudit(submittedByUser, submittedFromIp, endpoint, token.Refreshed, gate),
            PackagePath = transmissionRecord.PackagePath,
            IsProduction = true,
            ProductionEndpointUrl = endpoint,
            ProductionSubmissionReceiptXml = receiptXml,
            ProductionAcknowledgmentXml = string.Empty,
            SubmittedByUser = submittedByUser,
            SubmittedFromIp = submittedFromIp
        };

        // The record is persisted before polling because PollAcknowledgmentAsync reloads it by id.
        await _submissionRepository.AddAsync(record, cancellationToken);

        await _complianceLogger.LogProductionSubmissionAsync(
            "NC",
            record.FormType,
            record.EmployerName,
            endpoint,
            submittedFromIp,
            succeeded: true,
            details: $"ReceiptId={receipt.ReceiptId};User={submittedByUser}",
            cancellationToken: cancellationToken);

        // This is one immediate poll. If the acknowledgment is still pending, the returned record
        // has status Pending and a null AcknowledgedUtc, and a later call to
        // PollAcknowledgmentAsync updates it.
        return await PollAcknowledgmentAsync(record.Id, cancellationToken);
    }

    /// <summary>
    /// Unlike SubmitTransmissionRecordAsync, this collects every problem instead of throwing on the
    /// first one. Ready means the list is empty.
    /// </summary>
    public async Task<(bool IsReady, List<string> Errors)> ValidateProductionReadinessAsync(
        Guid? companyId = null,
        CancellationToken cancellationToken = default)
    {
        var errors = new List<string>();
        var settings = await _settingsService.LoadAsync(cancellationToken);
        if (settings.CurrentEFileEnvironment != EFileEnvironment.Production)
        {
            errors.Add("Environment must be set to Production.");
        }

        if (string.IsNullOrWhiteSpace(settings.NcProductionEndpoint))
        {
            errors.Add("NC production submit endpoint is required.");
        }
        else if (IsLikelyPlaceholderEndpoint(settings.NcProductionEndpoint))
        {
            errors.Add("NC production submit endpoint still appears to be placeholder/mock.");
        }

        if (string.IsNullOrWhiteSpace(settings.NcProductionTokenEndpoint))
        {
            errors.Add("NC production token endpoint is required.");
        }
        else if (IsLikelyPlaceholderEndpoint(settings.NcProductionTokenEndpoint))
        {
            errors.Add("NC production token endpoint still appears to be placeholder/mock.");
        }

        // Credential errors are appended after the environment and endpoint errors. This call also
        // writes a credential-validation compliance log entry.
        var creds = await _ncProductionService.ValidateCredentialsAsync(companyId, cancellationToken);
        errors.AddRange(creds.Errors);

        return (errors.Count == 0, errors);
    }

    public async Task<EFileSubmissionRecord> PollAcknowledgmentAsync(Guid submissionId, CancellationToken cancellationToken = default)
    {
        var record = await _submissionRepository.GetByIdAsync(submissionId, cancellationToken)
            ?? throw new InvalidOperationException("Submission record not found.");

        if (!record.IsProduction || !string.Equals(record.Jurisdiction, "NC", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Submission is not an NC production submission.");
        }

        // The PollingUrl element of the stored receipt XML is preferred. When it is absent, or the
        // receipt is not XML, ParseReceipt rebuilds the URL, which also covers JSON receipts and
        // the default endpoint/ack/ReceiptId form. A receipt that ParseReceipt cannot read leaves
        // the URL empty and ends in the missing-URL error.
        var pollingUrl = ExtractPollingUrl(record.ProductionSubmissionReceiptXml); 
        if (string.IsNullOrWhiteSpace(pollingUrl))
        {
            try
            {
                pollingUrl = ParseReceipt(record.ProductionSubmissionReceiptXml, record.ProductionEndpointUrl ?? string.Empty).PollingUrl;
            }
            catch (InvalidOperationException)
            {
                pollingUrl = string.Empty;
            }
        }

        if (string.IsNullOrWhiteSpace(pollingUrl))
        {
            throw new InvalidOperationException("PollingUrl is missing from production receipt.");
        }

        // The fetch is a plain GET with no Authorization header. GetStringAsync throws
        // HttpRequestException on a non-success status, which leaves the record unchanged.
        var ackXml = await _httpClient.GetStringAsync(pollingUrl, cancellationToken);
        var ack = ParseAck(ackXml);

        // Status is stored as the enum name, so a "NeedsCorrection" acknowledgment is saved as
        // "Rejected". AcknowledgedUtc stays null while Pending and otherwise takes the time of
        // parsing, not a time from the XML.
        record.Status = ack.Status.ToString();
        record.AcknowledgedUtc = ack.Status == EFileSubmissionStatus.Pending ? null : ack.TimestampUtc;
        // Error lists are re-serialized on each poll, replacing the empty arrays written at
        // submission.
        record.ErrorCodesJson = JsonSerializer.Serialize(ack.ErrorCodes);
        record.ErrorMessagesJson = JsonSerializer.Serialize(ack.ErrorMessages);
        record.ErrorFieldsJson = JsonSerializer.Serialize(ack.ErrorFields);
        record.AcknowledgmentXml = ackXml;
        record.ProductionAcknowledgmentXml = ackXml;

        await _submissionRepository.UpdateAsync(record, cancellationToken);
        return record;
    }

    public async Task<EFileSubmissionRecord> RetrySubmissionAsync(
        Guid submissionId,
        string submittedByUser,
        string submittedFromIp,
        Guid? companyId = null,
        CancellationToken cancellationToken = default)
    {
        var current = await _submissionRepository.GetByIdAsync(submissionId, cancellationToken)
            ?? throw new InvalidOperationException("Submission record not found.");

        // The status comparison is case-insensitive. Any other status, such as Submitted, Pending
        // or Accepted, is refused.
        if (!string.Equals(current.Status, "Rejected", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(current.Status, "Failed", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(current.Status, "NeedsCorrection", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Retry is only allowed for Rejected, Failed, or NeedsCorrection records.");
        }

        // A fresh transmission record is built from the stored submission so that the full submit
        // path runs again, with all its checks, a token lookup and the package re-read from
        // PackagePath.
        var transmission = new EFileTransmissionRecord
        {
            Id = Guid.NewGuid(),
            PackageId = current.PackageId,
            FormType = current.FormType,
            Period = current.Period,
            EmployerName = current.EmployerName,
            EmployerEIN = current.EmployerEIN,
            Jurisdiction = "NC",
            CreatedUtc = DateTime.UtcNow,
            PackagePath = current.PackagePath
        };

        return await SubmitTransmissionRecordAsync(
            transmission,
            submittedByUser,
            submittedFromIp,
            companyId: companyId,
            cancellationToken: cancellationToken);
    }

    /// <summary>
    /// Posts the XML payload with the bearer token. Package and envelope ids go into custom headers
    /// as 32 hex digits without hyphens (the "N" format). A non-success status throws with the
    /// numeric code and the response body; otherwise the raw body is returned as the receipt text.
    /// </summary>
    private async Task<string> SubmitPayloadAsync(
        string endpoint,
        string oauthToken,
        string payloadXml,
        EFileTransmissionPackage package,
        CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", oauthToken);
        request.Content = new StringContent(payloadXml, Encoding.UTF8, "application/xml");
        request.Headers.Add("X-Package-Id", package.PackageId.ToString("N"));
        request.Headers.Add("X-Envelope-Id", package.Envelope.EnvelopeId.ToString("N"));

        using var response = await _httpClient.SendAsync(request, cancellationToken);
        var text = await response.Content.ReadAsStringAsync(cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"NC submission failed ({(int)response.StatusCode}): {text}");
        }

        return text;
    }

    /// <summary>
    /// XML is tried first and expects ReceiptId and PollingUrl as direct children of the root. A
    /// parse error or a missing ReceiptId falls through to JSON, which uses default case-sensitive
    /// options, so the property names must be exactly ReceiptId and PollingUrl. Without a
    /// PollingUrl, the URL is built from the endpoint after trimming its trailing slash: an
    /// endpoint ending "submit/" with ReceiptId "R1" gives ".../submit/ack/R1".
    /// </summary>
    private static EFileSubmissionReceipt ParseReceipt(string text, string endpoint)
    {
        // Try XML first.
        try
        {
            var x = XDocument.Parse(text);
            var id = x.Root?.Element("ReceiptId")?.Value;
            var pollingUrl = x.Root?.Element("PollingUrl")?.Value;
            if (!string.IsNullOrWhiteSpace(id))
            {
                return new EFileSubmissionReceipt
                {
                    ReceiptId = id,
                    Status = EFileSubmissionStatus.Submitted,
                    PollingUrl = string.IsNullOrWhiteSpace(pollingUrl) ? endpoint.TrimEnd('/') + "/ack/" + id : pollingUrl
                };
            }
        }
        catch
        {
            // fallback below
        }

        // JSON fallback.
        try
        {
            var dto = JsonSerializer.Deserialize<ReceiptDto>(text);
            if (dto is not null && !string.IsNullOrWhiteSpace(dto.ReceiptId))
            {
                return new EFileSubmissionReceipt
                {
                    ReceiptId = dto.ReceiptId,
                    Status = EFileSubmissionStatus.Submitted,
                    PollingUrl = string.IsNullOrWhiteSpace(dto.PollingUrl)
                        ? endpoint.TrimEnd('/') + "/ack/" + dto.ReceiptId
                        : dto.PollingUrl
                };
            }
        }
        catch
        {
            // no-op
        }

        // Reached only when neither format yields a non-blank ReceiptId.
        throw new InvalidOperationException("Unable to parse NC submission receipt.");
    }

    private static EFileAcknowledgmentResult ParseAck(string xmlText)
    {
        // XDocument.Parse throws XmlException on malformed text, and PollAcknowledgmentAsync does
        // not catch it.
        var doc = XDocument.Parse(xmlText);
        var root = doc.Root ?? throw new InvalidOperationException("NC acknowledgment XML is invalid.");
        // A missing Status element counts as Pending. Matching is exact and case-sensitive after
        // trimming, so "accepted" maps to Unknown.
        var statusText = root.Element("Status")?.Value?.Trim() ?? "Pending";

        var status = statusText switch
        {
            "Accepted" => EFileSubmissionStatus.Accepted,
            "Rejected" => EFileSubmissionStatus.Rejected,
            "NeedsCorrection" => EFileSubmissionStatus.Rejected,
            "Pending" => EFileSubmissionStatus.Pending,
            _ => EFileSubmissionStatus.Unknown
        };

        // Codes, messages and fields are read as three separate lists of direct children of
        // Errors. Each value is trimmed and blanks are dropped, so the lists are not paired and
        // their indexes need not line up. A missing Errors element gives empty lists.
        var codes = root.Element("Errors")?.Elements("ErrorCode").Select(x => x.Value.Trim()).Where(x => x.Length > 0).ToList() ?? [];
        var messages = root.Element("Errors")?.Elements("ErrorMessage").Select(x => x.Value.Trim()).Where(x => x.Length > 0).ToList() ?? [];
        var fields = root.Element("Errors")?.Elements("ErrorField").Select(x => x.Value.Trim()).Where(x => x.Length > 0).ToList() ?? [];

        return new EFileAcknowledgmentResult
        {
            Status = status,
            ErrorCodes = codes,
            ErrorMessages = messages,
            ErrorFields = fields,
            TimestampUtc = DateTime.UtcNow,
            AcknowledgmentXml = xmlText
        };
    }

    /// <summary>
    /// Returns empty for non-XML text or a root without PollingUrl, which lets the caller fall back
    /// to ParseReceipt.
    /// </summary>
    private static string ExtractPollingUrl(string receiptXml)
    {
        try
        {
            var doc = XDocument.Parse(receiptXml);
            return doc.Root?.Element("PollingUrl")?.Value ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// A case-insensitive substring test: any URL containing ".example" or "mock-" is flagged.
    /// </summary>
    private static bool IsLikelyPlaceholderEndpoint(string url)
    {
        var normalized = url.Trim().ToLowerInvariant();
        return normalized.Contains(".example") || normalized.Contains("mock-");
    }

    /// <summary>
    /// Builds the audit trail as a JSON array. The ProductionSubmitted entry is always first, and a
    /// FilingGateCertificate entry follows only when a gate ran.
    /// </summary>
    private static string BuildInitialAudit(
        string submittedByUser,
        string submittedFromIp,
        string endpoint,
        bool tokenRefreshed,
        FilingReconciliationGateResult? gate)
    {
        var entries = new List<object>
        {
            new
            {
                TimestampUtc = DateTime.UtcNow,
                Event = "ProductionSubmitted",
                Detail = $"User={submittedByUser};IP={submittedFromIp};Endpoint={endpoint};TokenRefreshed={tokenRefreshed}"
            }
        };

        if (gate is not null)
        {
            // The gate figures are serialized into a string that becomes Detail, so they appear as
            // escaped JSON text inside the outer array.
            entries.Add(new
            {
                TimestampUtc = DateTime.UtcNow,
                Event = "FilingGateCertificate",
                Detail = System.Text.Json.JsonSerializer.Serialize(new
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
    /// Target for the JSON receipt fallback. Absent properties keep their empty defaults, which
    /// ParseReceipt treats as missing.
    /// </summary>
    private sealed class ReceiptDto
    {
        public string ReceiptId { get; set; } = string.Empty;

        public string PollingUrl { get; set; } = string.Empty;
    }
}

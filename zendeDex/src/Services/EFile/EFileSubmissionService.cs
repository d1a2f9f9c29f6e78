/*
 * Sends an e-file transmission package to a mock endpoint chosen by jurisdiction, and stores one
 * submission record for each attempt. The three public entry points that start from a transmission
 * record or a submission id reload the package from disk through the packaging service, then call
 * SubmitPackageAsync. That method resolves the endpoint and posts a small JSON summary. It turns
 * the reply into a receipt, or generates one when the post fails, renders the receipt as XML,
 * numbers the attempt from the repository's count, appends an audit entry and persists the record.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using zendeDex.EFile.Models.EFile;
using zendeDex.Models;

namespace zendeDex.Services.EFile;

/// <summary>EFILE submission service that simulates IRS/NC submission by POSTing to a mock endpoint.</summary>
public sealed class EFileSubmissionService
{
    private readonly IEFileSubmissionRepository _submissionRepository;
    private readonly EFilePackagingService _packagingService;
    /// <summary>
    /// Either the caller's client or, when none is given, one owned by this service with a
    /// 10-second timeout; a timeout surfaces as an exception that PostToMockEndpointAsync catches
    /// and replaces with a generated receipt.
    /// </summary>
    private readonly HttpClient _httpClient;

    /// <summary>Initializes a new instance of the <see cref="EFileSubmissionService"/> class.</summary>
    /// <param name="submissionRepository">Submission history repository.</param>
    /// <param name="packagingService">Packaging service.</param>
    /// <param name="httpClient">HTTP client.</param>
    public EFileSubmissionService(IEFileSubmissionRepository submissionRepository, EFilePackagingService packagingService, HttpClient? httpClient = null)
    {
        _submissionRepository = submissionRepository;
        _packagingService = packagingService;
        _httpClient = httpClient ?? new HttpClient { Timeout = System.TimeSpan.FromSeconds(10) };
    }

    /// <summary>Submits a packaged transmission payload using mock jurisdiction routing.</summary>
    /// <param name="package">Transmission package.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Persisted submission record.</returns>
    public async Task<EFileSubmissionRecord> SubmitPackageAsync(EFileTransmissionPackage package, CancellationToken cancellationToken = default)
    {
        EFileEnvelope envelope = package.Envelope;
        // Checked before any HTTP call, because both the payload and the record read Returns[0],
        // which would fail on an empty list.
        if (envelope.Returns.Count == 0)
        {
            throw new System.InvalidOperationException("Envelope contains no returns.");
        }

        string endpoint = ResolveSubmitEndpoint(envelope.Jurisdiction);
        // HTTP failures do not throw here: a failed or unusable reply still yields a receipt, and
        // its status is Pending in both cases.
        EFileSubmissionReceipt receipt = await PostToMockEndpointAsync(endpoint, package, envelope, cancellationToken);
        string receiptXml = BuildReceiptXml(receipt);

        EFileReturnMetadata firstReturn = envelope.Returns[0];
        // One more than the attempts already stored for this package id, so a package with two
        // prior records gets attempt 3; the count is read only after the post completes.
        int attemptNumber = await _submissionRepository.GetAttemptCountAsync(package.PackageId, cancellationToken) + 1;

        // Fields describing the return come from the first return only, even when the envelope
        // carries several; the error and audit columns start as empty JSON arrays.
        EFileSubmissionRecord record = new()
        {
            Id = System.Guid.NewGuid(),
            PackageId = package.PackageId,
            EnvelopeId = receipt.EnvelopeId,
            ReturnId = receipt.ReturnId,
            AttemptNumber = attemptNumber,
            FormType = firstReturn.FormType.ToString(),
            Period = firstReturn.Period,
            EmployerName = firstReturn.EmployerName,
            EmployerEIN = firstReturn.EmployerEIN,
            Jurisdiction = envelope.Jurisdiction.ToString(),
            SubmittedUtc = System.DateTime.UtcNow,
            Status = receipt.Status.ToString(),
            ErrorCodesJson = "[]",
            ErrorMessagesJson = "[]",
            ErrorFieldsJson = "[]",
            SubmissionReceiptXml = receiptXml,
            AcknowledgmentXml = string.Empty,
            AuditTrailJson = "[]",
            PackagePath = package.SerializedPackagePath,
        };

        // Done before AddAsync so the stored audit trail already holds the submission event.
        AppendAudit(record, "Submitted", $"Submitted to {endpoint}. Receipt: {receipt.ReceiptId}");
        await _submissionRepository.AddAsync(record, cancellationToken);
        return record;
    }

    /// <summary>Submits from an existing transmission record.</summary>
    /// <param name="transmissionRecord">Transmission record entity.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Persisted submission record.</returns>
    public async Task<EFileSubmissionRecord> SubmitTransmissionRecordAsync(EFileTransmissionRecord transmissionRecord, CancellationToken cancellationToken = default)
    {
        EFileTransmissionPackage package = _packagingService.ReadPackageFromDisk(transmissionRecord.PackagePath);
        return await SubmitPackageAsync(package, cancellationToken);
    }

    /// <summary>Retries a failed submission by resubmitting same package.</summary>
    /// <param name="submissionId">Submission id.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>New submission record.</returns>
    public async Task<EFileSubmissionRecord> RetrySubmissionAsync(System.Guid submissionId, CancellationToken cancellationToken = default)
    {
        EFileSubmissionRecord record = await _submissionRepository.GetByIdAsync(submissionId, cancellationToken)
            ?? throw new System.InvalidOperationException("Submission record not found.");

        // Status is stored as the enum name's string, so it is compared as text, ignoring case,
        // against the Rejected and Failed names.
        if (!string.Equals(record.Status, EFileSubmissionStatus.Rejected.ToString(), System.StringComparison.OrdinalIgnoreCase)
            && !string.Equals(record.Status, EFileSubmissionStatus.Failed.ToString(), System.StringComparison.OrdinalIgnoreCase))
        {
            throw new System.InvalidOperationException("Retry is only allowed for Rejected or Failed submissions.");
        }

        // The old record is left unchanged; the retry produces a separate record whose attempt
        // number continues from the package's count.
        EFileTransmissionPackage package = _packagingService.ReadPackageFromDisk(record.PackagePath);
        return await SubmitPackageAsync(package, cancellationToken);
    }

    /// <summary>Submits from a prior submission record package path.</summary>
    /// <param name="submissionId">Submission id.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>New submission record.</returns>
    public async Task<EFileSubmissionRecord> SubmitFromSubmissionRecordAsync(System.Guid submissionId, CancellationToken cancellationToken = default)
    {
        EFileSubmissionRecord record = await _submissionRepository.GetByIdAsync(submissionId, cancellationToken)
            ?? throw new System.InvalidOperationException("Submission record not found.");

        // Unlike RetrySubmissionAsync, no status check applies here, so any stored submission can
        // be resubmitted from its package path.
        EFileTransmissionPackage package = _packagingService.ReadPackageFromDisk(record.PackagePath);
        return await SubmitPackageAsync(package, cancellationToken);
    }

    private async Task<EFileSubmissionReceipt> PostToMockEndpointAsync(string endpoint, EFileTransmissionPackage package, EFileEnvelope envelope, CancellationToken cancellationToken)
    {
        EFileReturnMetadata firstReturn = envelope.Returns[0];
        // Only identifiers and the number of raw payloads are sent, not their content; the number
        // is serialized under the property name Count, taken from the projection.
        var payload = new
        {
            package.PackageId,
            envelope.EnvelopeId,
            firstReturn.ReturnId,
            Jurisdiction = envelope.Jurisdiction.ToString(),
            package.RawPayloads.Count,
        };

        // Any exception in this block, including a timeout or the token being cancelled during the
        // post, is caught, and control falls through to the generated receipt.
        try
        {
            string json = JsonSerializer.Serialize(payload);
            using StringContent content = new(json, Encoding.UTF8, "application/json");
            using HttpResponseMessage response = await _httpClient.PostAsync(endpoint, content, cancellationToken);
            string responseBody = await response.Content.ReadAsStringAsync(cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                // System.Text.Json matches property names case-sensitively by default, so the
                // reply must spell ReceiptId and PollingUrl exactly that way to be mapped.
                MockReceiptDto? mockResponse = JsonSerializer.Deserialize<MockReceiptDto>(responseBody);
                // A reply with no receipt id is treated like a failure and drops to the generated
                // receipt below.
                if (mockResponse is not null && !string.IsNullOrWhiteSpace(mockResponse.ReceiptId))
                {
                    return new EFileSubmissionReceipt
                    {
                        ReceiptId = mockResponse.ReceiptId,
                        EnvelopeId = envelope.EnvelopeId,
                        ReturnId = firstReturn.ReturnId,
                        Status = EFileSubmissionStatus.Pending,
                        PollingUrl = string.IsNullOrWhiteSpace(mockResponse.PollingUrl)
                            ? endpoint.TrimEnd('/') + "/ack/" + mockResponse.ReceiptId
                            : mockResponse.PollingUrl,
                    };
                }
            }
        }
        catch
        {
            // Fallback below.
        }

        // The N format gives 32 hex digits with no hyphens, so the id is MOCK- followed by 32
        // characters.
        string fallbackReceipt = $"MOCK-{System.Guid.NewGuid():N}";
        return new EFileSubmissionReceipt
        {
            ReceiptId = fallbackReceipt,
            EnvelopeId = envelope.EnvelopeId,
            ReturnId = firstReturn.ReturnId,
            Status = EFileSubmissionStatus.Pending,
            PollingUrl = endpoint.TrimEnd('/') + "/ack/" + fallbackReceipt,
        };
    }

    private static string ResolveSubmitEndpoint(EFileJurisdiction jurisdiction)
    {
        // IRS and any jurisdiction value not listed go to the IRS mock endpoint; only NC gets its
        // own.
        return jurisdiction switch
        {
            EFileJurisdiction.IRS => "https://mock-irs-efile.test/submit",
            EFileJurisdiction.NC => "https://mock-nc-efile.test/submit",
            _ => "https://mock-irs-efile.test/submit",
        };
    }

    private static string BuildReceiptXml(EFileSubmissionReceipt receipt)
    {
        // CreatedUtc records when this XML is built, in round-trip O format, not a time reported
        // by the endpoint.
        XDocument document = new(
            new XElement("SubmissionReceipt",
                new XElement("ReceiptId", receipt.ReceiptId),
                new XElement("EnvelopeId", receipt.EnvelopeId),
                new XElement("ReturnId", receipt.ReturnId),
                new XElement("Status", receipt.Status.ToString()),
                new XElement("PollingUrl", receipt.PollingUrl),
                new XElement("CreatedUtc", System.DateTime.UtcNow.ToString("O"))));

        return document.ToString();
    }

    private static void AppendAudit(EFileSubmissionRecord record, string eventName, string details)
    {
        List<AuditEventDto> events;
        try
        {
            // A null or unparsable trail starts a new list, so malformed existing JSON is replaced
            // and its entries are lost.
            events = JsonSerializer.Deserialize<List<AuditEventDto>>(record.AuditTrailJson) ?? new List<AuditEventDto>();
        }
        catch
        {
            events = new List<AuditEventDto>();
        }

        events.Add(new AuditEventDto
        {
            TimestampUtc = System.DateTime.UtcNow,
            Event = eventName,
            Details = details,
        });

        // The record is changed in place; the caller must persist it afterwards for the entry to
        // be kept.
        record.AuditTrailJson = JsonSerializer.Serialize(events);
    }

    /// <summary>
    /// Shape expected in the mock endpoint's success reply; both values default to empty, so a
    /// missing property counts as absent.
    /// </summary>
    private sealed class MockReceiptDto
    {
        /// <summary>Gets or sets receipt id.</summary>
        public string ReceiptId { get; set; } = string.Empty;

        /// <summary>Gets or sets polling url.</summary>
        public string PollingUrl { get; set; } = string.Empty;
    }

    /// <summary>
    /// One audit trail entry; its property names become the JSON keys stored in AuditTrailJson.
    /// </summary>
    private sealed class AuditEventDto
    {
        /// <summary>Gets or sets timestamp.</summary>
        public System.DateTime TimestampUtc { get; set; }

        /// <summary>Gets or sets event.</summary>
        public string Event { get; set; } = string.Empty;

        /// <summary>Gets or sets details.</summary>
        public string Details { get; set; } = string.Empty;
    }
}

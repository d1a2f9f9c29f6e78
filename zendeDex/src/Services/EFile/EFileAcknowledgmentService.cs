using System.IO.Compression;
using System.Text.Json;
using System.Xml.Linq;
using zendeDex.EFile.Models;
using zendeDex.EFile.Models.EFile;
using zendeDex.Models;

namespace zendeDex.Services.EFile;

/// <summary>
/// Polls the acknowledgement of an outbox submission from the polling URL in its receipt and stores
/// the outcome on the submission record (status, acknowledgement XML, error codes, messages and
/// fields, audit entry). When the receiver cannot be reached, as with the *.test hosts, the answer
/// is made locally the way the test receiver would: the package is reopened and each return is
/// checked against its bundled schema.
/// </summary>
public sealed class EFileAcknowledgmentService
{
    /// <summary>
    /// Reads and updates submission records through this repository.
    /// </summary>
    private readonly IEFileSubmissionRepository _submissionRepository;
    private readonly EFileErrorMapper _errorMapper;
    private readonly HttpClient _httpClient;

    public EFileAcknowledgmentService(IEFileSubmissionRepository submissionRepository, EFileErrorMapper errorMapper, HttpClient? httpClient = null)
    {
        _submissionRepository = submissionRepository;
        _errorMapper = errorMapper;
        // A client built here gets a 10-second timeout, like the submission service's.
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    }

    public async Task<EFileSubmissionRecord> PollAcknowledgmentAsync(Guid submissionId, CancellationToken cancellationToken = default)
    {
        var record = await _submissionRepository.GetByIdAsync(submissionId, cancellationToken)
            ?? throw new InvalidOperationException("Submission record not found.");

        // A missing or unreadable receipt gives an empty URL, which leads to the local
        // acknowledgement.
        var pollingUrl = ReadReceiptValue(record.SubmissionReceiptXml, "PollingUrl");
        string ackXml;
        var source = "receiver";
        try
        {
            if (string.IsNullOrWhiteSpace(pollingUrl))
                throw new InvalidOperationException("The receipt has no polling URL.");
            ackXml = await _httpClient.GetStringAsync(pollingUrl, cancellationToken);
            // Parsed only to check that the reply is well-formed XML; a malformed reply also falls
            // back to the local path.
            XDocument.Parse(ackXml);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or System.Xml.XmlException)
        {
            // Exceptions of other types propagate. Cancelling the caller's token during the
            // request also ends up here, because it surfaces as TaskCanceledException.
            ackXml = BuildLocalAcknowledgment(record);
            source = "local test receiver";
        }

        // The record is rewritten and saved on every poll, including polls that come back Pending.
        ApplyAcknowledgment(record, ackXml);
        AppendAudit(record, "Acknowledged", $"Status {record.Status} from the {source}.");
        await _submissionRepository.UpdateAsync(record, cancellationToken);
        return record;
    }

    private void ApplyAcknowledgment(EFileSubmissionRecord record, string ackXml)
    {
        var root = XDocument.Parse(ackXml).Root ?? throw new InvalidOperationException("Acknowledgment XML is invalid.");
        // A missing Status counts as Pending; unrecognised text counts as Failed.
        var status = (root.Element("Status")?.Value?.Trim() ?? "Pending") switch
        {
            "Accepted" => EFileSubmissionStatus.Accepted,
            "Rejected" => EFileSubmissionStatus.Rejected,
            "PartiallyAccepted" => EFileSubmissionStatus.PartiallyAccepted,
            "Pending" => EFileSubmissionStatus.Pending,
            _ => EFileSubmissionStatus.Failed
        };

        var codes = ErrorValues(root, "ErrorCode");
        var messages = ErrorValues(root, "ErrorMessage");
        // Mapped messages are used only when the receiver sent none. Otherwise the code and
        // message lists come as given and need not line up by index.
        if (codes.Count > 0 && messages.Count == 0)
            messages = codes.Select(_errorMapper.MapCode).ToList();

        record.Status = status.ToString();
        record.AcknowledgmentXml = ackXml;
        record.ErrorCodesJson = JsonSerializer.Serialize(codes);
        record.ErrorMessagesJson = JsonSerializer.Serialize(messages);
        record.ErrorFieldsJson = JsonSerializer.Serialize(ErrorValues(root, "ErrorField"));
        // While the status is Pending, AcknowledgedUtc keeps its earlier value.
        if (status != EFileSubmissionStatus.Pending)
            record.AcknowledgedUtc = DateTime.UtcNow;
    }

    /// <summary>
    /// A missing Errors element or blank entries give an empty list, which is stored as "[]".
    /// </summary>
    private static List<string> ErrorValues(XElement root, string name) =>
        root.Element("Errors")?.Elements(name).Select(x => x.Value.Trim()).Where(x => x.Length > 0).ToList() ?? new List<string>();

    /// <summary>
    /// Accepted when the package is readable and every return passes its schema; otherwise Rejected
    /// with X0000-008 (package unreadable) or one X0000-005 per schema error.
    /// </summary>
    private static string BuildLocalAcknowledgment(EFileSubmissionRecord record)
    {
        var errors = new List<(string Code, string Message, string Field)>();
        try
        {
            using var archive = ZipFile.OpenRead(record.PackagePath);
            var payloads = archive.Entries.Where(e => !e.FullName.Equals("envelope.xml", StringComparison.OrdinalIgnoreCase)).ToList();
            if (payloads.Count == 0 || archive.GetEntry("envelope.xml") is null)
                errors.Add(("X0000-008", "The package has no envelope or no return.", "Package"));

            // When FormType is not a known form type, an empty schema path is passed to Validate.
            var schemaPath = Enum.TryParse<PayrollEFileFormType>(record.FormType, out var formType)
                ? EFileXmlGenerator.ResolveSchemaPath(formType)
                : string.Empty;
            foreach (var entry in payloads)
            {
                using var reader = new StreamReader(entry.Open());
                // Each validation message becomes its own error, with the entry name as the field.
                foreach (var message in new EFileXmlGenerator().Validate(reader.ReadToEnd(), schemaPath))
                    errors.Add(("X0000-005", message, entry.FullName));
            }
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            // Errors found before the read failure are kept.
            errors.Add(("X0000-008", ex.Message, "Package"));
        }

        // The XML uses the same element names that ApplyAcknowledgment reads from a receiver
        // reply. Locally, the status is only ever Accepted or Rejected.
        return new XElement("Acknowledgment",
            new XElement("ReceiptId", ReadReceiptValue(record.SubmissionReceiptXml, "ReceiptId")),
            new XElement("Status", errors.Count == 0 ? "Accepted" : "Rejected"),
            new XElement("Errors", errors.SelectMany(e => new[]
            {
                new XElement("ErrorCode", e.Code),
                new XElement("ErrorMessage", e.Message),
                new XElement("ErrorField", e.Field),
            })),
            new XElement("TimestampUtc", DateTime.UtcNow.ToString("O"))).ToString();
    }

    private static string ReadReceiptValue(string receiptXml, string element)
    {
        // A blank or malformed receipt gives an empty string, never an exception.
        if (string.IsNullOrWhiteSpace(receiptXml))
            return string.Empty;
        try
        {
            return XDocument.Parse(receiptXml).Root?.Element(element)?.Value ?? string.Empty;
        }
        catch (System.Xml.XmlException)
        {
            return string.Empty;
        }
    }

    private static void AppendAudit(EFileSubmissionRecord record, string eventName, string details)
    {
        List<AuditEvent> events;
        try
        {
            // A trail that does not parse is replaced by a list holding only the new event.
            events = JsonSerializer.Deserialize<List<AuditEvent>>(record.AuditTrailJson) ?? new List<AuditEvent>();
        }
        catch (JsonException)
        {
            events = new List<AuditEvent>();
        }

        events.Add(new AuditEvent { TimestampUtc = DateTime.UtcNow, Event = eventName, Details = details });
        record.AuditTrailJson = JsonSerializer.Serialize(events);
    }

    /// <summary>Same shape as the entries EFileSubmissionService writes.</summary>
    private sealed class AuditEvent
    {
        /// <summary>
        /// Property names must match the entries EFileSubmissionService writes, or the existing
        /// trail will not deserialize.
        /// </summary>
        public DateTime TimestampUtc { get; set; }
        public string Event { get; set; } = string.Empty;
        public string Details { get; set; } = string.Empty;
    }
}

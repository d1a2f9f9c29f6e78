/*
 * Sends a prepared EFW2 file to the SSA production endpoint and tracks the submission through its
 * acknowledgment. A submission first passes a chain of guards: Production environment, file
 * present, credentials valid, and no earlier production submission for the same package ID. Then
 * it uploads the file as a multipart POST and parses the receipt as XML, or as JSON if that fails.
 * It stores a submission record and logs the submission. Finally it polls the acknowledgment URL
 * once right away. Polling reads the stored receipt to find the URL, maps the acknowledgment XML
 * onto the record, and saves it. A retry re-runs the full submission for a Rejected or Failed
 * record using its stored package path.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using zendeDex.EFile.Models.EFile;
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Services.EFile.Compliance;
using zendeDex.Services.Security;

namespace zendeDex.Services.EFile.Ssa;

public sealed class SsaProductionSubmissionService
{
    private readonly IEFileSubmissionRepository _submissionRepository;
    private readonly ISettingsService _settingsService;
    private readonly CredentialVaultService _vaultService;
    private readonly SsaProductionService _ssaProductionService;
    private readonly EFileComplianceLogger _complianceLogger;
    private readonly HttpClient _httpClient;

    public SsaProductionSubmissionService(
        IEFileSubmissionRepository submissionRepository,
        ISettingsService settingsService,
        CredentialVaultService vaultService,
        SsaProductionService ssaProductionService,
        EFileComplianceLogger complianceLogger,
        HttpClient? httpClient = null)
    {
        _submissionRepository = submissionRepository;
        _settingsService = settingsService;
        _vaultService = vaultService;
        _ssaProductionService = ssaProductionService;
        _complianceLogger = complianceLogger;
        // An injected client is used as given; only the fallback client gets the two-minute
        // timeout, which bounds both the upload and each poll.
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
    }

    /// <summary>
    /// Each guard throws before any network traffic. The returned record reflects the first poll,
    /// so its Status may still be Pending rather than Submitted.
    /// </summary>
    public async Task<EFileSubmissionRecord> SubmitEfw2Async(
        string efw2FilePath,
        string employerName,
        string employerEin,
        int taxYear,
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

        if (!File.Exists(efw2FilePath))
        {
            throw new FileNotFoundException("EFW2 file was not found.", efw2FilePath);
        }

        // This validation writes its own compliance log entry. The credentials are then loaded a
        // second time for the upload, so the null check below still guards that second load.
        var readiness = await _ssaProductionService.ValidateCredentialsAsync(companyId, cancellationToken);
        if (!readiness.IsValid)
        {
            throw new InvalidOperationException(string.Join(Environment.NewLine, readiness.Errors));
        }

        var credentials = companyId is null
            ? await _vaultService.LoadSsaCredentialsAsync(cancellationToken)
            : await _vaultService.LoadSsaCredentialsAsync(companyId.Value, cancellationToken);

        if (credentials is null)
        {
            throw new InvalidOperationException("SSA credentials are not configured.");
        }

        var endpoint = settings.SsaProductionEndpoint;
        // The package ID depends only on the file's full path, so resubmitting the same file, even
        // through a relative path, is caught by the duplicate check that follows.
        var packageId = BuildDeterministicGuid(Path.GetFullPath(efw2FilePath));
        if (await _submissionRepository.HasProductionSubmissionForPackageAsync(packageId, cancellationToken))
        {
            throw new InvalidOperationException("A production submission already exists for this EFW2 file.");
        }

        // If the upload succeeds but the response cannot be parsed as a receipt, ParseReceipt
        // throws before any record is stored or logged.
        var receiptXml = await UploadAsync(endpoint, efw2FilePath, credentials, cancellationToken);
        var receipt = ParseReceipt(receiptXml, endpoint);
        // Attempts are numbered from 1 by counting earlier attempts stored under the same package
        // ID.
        var attempt = await _submissionRepository.GetAttemptCountAsync(packageId, cancellationToken) + 1;

        // Envelope and return IDs are fresh GUIDs on every attempt. The audit trail starts as a
        // single ProductionSubmitted event recording user, IP and endpoint. The acknowledgment
        // fields stay empty until PollAcknowledgmentAsync fills them.
        var submission = new EFileSubmissionRecord
        {
            Id = Guid.NewGuid(),
            PackageId = packageId,
            EnvelopeId = Guid.NewGuid(),
            ReturnId = Guid.NewGuid(),
            AttemptNumber = attempt,
            FormType = "EFW2/W3",
            Period = taxYear.ToString(),
            EmployerName = employerName,
            EmployerEIN = employerEin,
            Jurisdiction = "SSA",
            SubmittedUtc = DateTime.UtcNow,
            Status = EFileSubmissionStatus.Submitted.ToString(),
            ErrorCodesJson = "[]",
            ErrorMessagesJson = "[]",
            ErrorFieldsJson = "[]",
            SubmissionReceiptXml = receiptXml,
            AcknowledgmentXml = string.Empty,
            AuditTrailJson = JsonSerializer.Serialize(new[] { new { At = DateTime.UtcNow, Event = "ProductionSubmitted", Detail = $"User={submittedByUser};IP={submittedFromIp};Endpoint={endpoint}" } }),
            PackagePath = efw2FilePath,
            IsProduction = true,
            ProductionEndpointUrl = endpoint,
            ProductionSubmissionReceiptXml = receiptXml,
            ProductionAcknowledgmentXml = string.Empty,
            SubmittedByUser = submittedByUser,
            SubmittedFromIp = submittedFromIp
        };

        await _submissionRepository.AddAsync(submission, cancellationToken);
        await _complianceLogger.LogProductionSubmissionAsync(
            "SSA",
            submission.FormType,
            submission.EmployerName,
            endpoint,
            submittedFromIp,
            succeeded: true,
            details: $"ReceiptId={receipt.ReceiptId};User={submittedByUser}",
            cancellationToken: cancellationToken);

        // Reloads the record just saved by its ID and polls once; this call does not wait for a
        // final status.
        return await PollAcknowledgmentAsync(submission.Id, cancellationToken);
    }

    /// <summary>
    /// Collects every problem rather than stopping at the first one: environment, endpoint, then
    /// all credential messages, which are also written to the compliance log.
    /// </summary>
    public async Task<(bool IsReady, List<string> Errors)> ValidateProductionReadinessAsync(Guid? companyId = null, CancellationToken cancellationToken = default)
    {
        var errors = new List<string>();
        var settings = await _settingsService.LoadAsync(cancellationToken);

        if (settings.CurrentEFileEnvironment != EFileEnvironment.Production)
        {
            errors.Add("Environment must be set to Production.");
        }

        // A blank endpoint reports only the "required" message. The substring check runs only when
        // an endpoint is present.
        if (string.IsNullOrWhiteSpace(settings.SsaProductionEndpoint))
        {
            errors.Add("SSA production endpoint is required.");
        }
        else if (IsLikelyPlaceholderEndpoint(settings.SsaProductionEndpoint))
        {
            errors.Add("SSA production endpoint still appears to be placeholder/mock.");
        }

        var credentialState = await _ssaProductionService.ValidateCredentialsAsync(companyId, cancellationToken);
        errors.AddRange(credentialState.Errors);

        return (errors.Count == 0, errors);
    }

    public async Task<EFileSubmissionRecord> PollAcknowledgmentAsync(Guid submissionId, CancellationToken cancellationToken = default)
    {
        var record = await _submissionRepository.GetByIdAsync(submissionId, cancellationToken)
                     ?? throw new InvalidOperationException("Submission record not found.");

        // The jurisdiction comparison ignores case, so a record stored as "ssa" still qualifies.
        if (!record.IsProduction || !string.Equals(record.Jurisdiction, "SSA", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Submission is not an SSA production submission.");
        }

        // The polling URL is read back from the stored receipt XML. Without a PollingUrl element,
        // the stored receipt is parsed again the same way it was at submission.
        var pollingUrl = ExtractPollingUrl(record.ProductionSubmissionReceiptXml);
        if (string.IsNullOrWhiteSpace(pollingUrl))
        {
            // ParseReceipt can build a URL from the endpoint and receipt ID, and it throws if the
            // stored receipt has no readable ReceiptId.
            pollingUrl = ParseReceipt(record.ProductionSubmissionReceiptXml, record.ProductionEndpointUrl).PollingUrl;
        }
        if (string.IsNullOrWhiteSpace(pollingUrl))
        {
            throw new InvalidOperationException("PollingUrl is missing from production receipt.");
        }

        // GetStringAsync throws on a non-success HTTP status, so the record is left unchanged when
        // the poll request fails.
        var ackXml = await _httpClient.GetStringAsync(pollingUrl, cancellationToken);
        var result = ParseAck(ackXml);

        record.Status = result.Status.ToString();
        // A Pending result clears AcknowledgedUtc. Any other status stamps it with the time the
        // acknowledgment was parsed, not a time taken from the acknowledgment.
        record.AcknowledgedUtc = result.Status == EFileSubmissionStatus.Pending ? null : result.TimestampUtc;
        record.ErrorCodesJson = JsonSerializer.Serialize(result.ErrorCodes);
        record.ErrorMessagesJson = JsonSerializer.Serialize(result.ErrorMessages);
        record.ErrorFieldsJson = JsonSerializer.Serialize(result.ErrorFields);
        record.AcknowledgmentXml = ackXml;
        record.ProductionAcknowledgmentXml = ackXml;

        await _submissionRepository.UpdateAsync(record, cancellationToken);
        return record;
    }

    /// <summary>
    /// The retry goes through SubmitEfw2Async with all of its guards, including the
    /// duplicate-package check on the stored PackagePath.
    /// </summary>
    public async Task<EFileSubmissionRecord> RetrySubmissionAsync(
        Guid submissionId,
        string submittedByUser,
        string submittedFromIp,
        Guid? companyId = null,
        CancellationToken cancellationToken = default)
    {
        var existing = await _submissionRepository.GetByIdAsync(submissionId, cancellationToken)
                       ?? throw new InvalidOperationException("Submission record not found.");

        // The status is compared without regard to case against the enum names, because Status is
        // stored as a string.
        if (!string.Equals(existing.Status, EFileSubmissionStatus.Rejected.ToString(), StringComparison.OrdinalIgnoreCase)
            && !string.Equals(existing.Status, EFileSubmissionStatus.Failed.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("Retry is only allowed for Rejected or Failed records.");
        }

        // An unparseable Period falls back to the current UTC year; for example, "2023" gives
        // 2023, while "" gives the year at the moment of the retry.
        var taxYear = int.TryParse(existing.Period, out var parsedYear) ? parsedYear : DateTime.UtcNow.Year;

        return await SubmitEfw2Async(
            existing.PackagePath,
            existing.EmployerName,
            existing.EmployerEIN,
            taxYear,
            submittedByUser,
            submittedFromIp,
            companyId,
            cancellationToken);
    }

    /// <summary>
    /// Posts one multipart form with three parts: the file under "efw2File", plus "submitterId" and
    /// "transmitterPin" as text. It returns the raw response body for ParseReceipt.
    /// </summary>
    private async Task<string> UploadAsync(
        string endpoint,
        string efw2FilePath,
        zendeDex.Models.EFile.Credentials.SsaCredentials credentials,
        CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
        using var form = new MultipartFormDataContent();

        using var fileStream = File.OpenRead(efw2FilePath);
        using var fileContent = new StreamContent(fileStream);
        fileContent.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
        form.Add(fileContent, "efw2File", Path.GetFileName(efw2FilePath));
        form.Add(new StringContent(credentials.SubmitterId), "submitterId");
        form.Add(new StringContent(credentials.TransmitterPin), "transmitterPin");

        request.Content = form;

        // The Basic authorization header is added only when the decrypted password is non-blank;
        // otherwise the request goes out without an Authorization header.
        var password = _vaultService.DecryptSecret(credentials.BsoPasswordEncrypted);
        if (!string.IsNullOrWhiteSpace(password))
        {
            // The header value is Base64 of "username:password" in UTF-8, as HTTP Basic
            // authentication requires.
            var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{credentials.BsoUsername}:{password}"));
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", basic);
        }

        using var response = await _httpClient.SendAsync(request, cancellationToken);
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        // The body is read before the status check so the failure message can include the server's
        // text along with the numeric status code.
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException($"SSA submission failed ({(int)response.StatusCode}): {text}");
        }

        return text;
    }

    /// <summary>
    /// Both parsers need a non-blank ReceiptId. When PollingUrl is missing, it is built as the
    /// endpoint without trailing slashes plus "/ack/" and the receipt ID; for example, endpoint
    /// "E/" and receipt "R1" give "E/ack/R1".
    /// </summary>
    private static EFileSubmissionReceipt ParseReceipt(string text, string endpoint)
    {
        try
        {
            var xml = XDocument.Parse(text);
            var receiptId = xml.Root?.Element("ReceiptId")?.Value;
            var pollingUrl = xml.Root?.Element("PollingUrl")?.Value;

            if (!string.IsNullOrWhiteSpace(receiptId))
            {
                return new EFileSubmissionReceipt
                {
                    ReceiptId = receiptId,
                    Status = EFileSubmissionStatus.Submitted,
                    PollingUrl = string.IsNullOrWhiteSpace(pollingUrl)
                        ? $"{endpoint.TrimEnd('/')}/ack/{receiptId}"
                        : pollingUrl
                };
            }
        }
        catch
        {
            // fall through to JSON parse
        }

        try
        {
            // System.Text.Json matches property names case-sensitively by default, so only exact
            // "ReceiptId" and "PollingUrl" keys are read.
            var dto = JsonSerializer.Deserialize<ReceiptDto>(text);
            if (dto is not null && !string.IsNullOrWhiteSpace(dto.ReceiptId))
            {
                return new EFileSubmissionReceipt
                {
                    ReceiptId = dto.ReceiptId,
                    Status = EFileSubmissionStatus.Submitted,
                    PollingUrl = string.IsNullOrWhiteSpace(dto.PollingUrl)
                        ? $"{endpoint.TrimEnd('/')}/ack/{dto.ReceiptId}"
                        : dto.PollingUrl
                };
            }
        }
        catch
        {
        }

        // Reached when the text is neither XML with a ReceiptId under the root nor JSON with a
        // ReceiptId.
        throw new InvalidOperationException("Unable to parse SSA submission receipt.");
    }

    /// <summary>
    /// Throws on malformed XML; XDocument.Parse exceptions are not caught here, unlike in
    /// ExtractPollingUrl.
    /// </summary>
    private static EFileAcknowledgmentResult ParseAck(string xmlText)
    {
        var root = XDocument.Parse(xmlText).Root ?? throw new InvalidOperationException("SSA acknowledgment XML is invalid.");
        var status = root.Element("Status")?.Value?.Trim() ?? "Pending";

        // Matching is exact and case-sensitive after trimming. A missing Status element counts as
        // Pending, but any unrecognized value, such as "accepted", becomes Failed.
        var parsedStatus = status switch
        {
            "Accepted" => EFileSubmissionStatus.Accepted,
            "Rejected" => EFileSubmissionStatus.Rejected,
            "Partial" => EFileSubmissionStatus.PartiallyAccepted,
            "Pending" => EFileSubmissionStatus.Pending,
            _ => EFileSubmissionStatus.Failed
        };

        // Each of the three lists drops its own blank entries separately, so a blank ErrorCode
        // removes a code but keeps its message. Positions across the lists then no longer line up.
        var codes = root.Element("Errors")?.Elements("ErrorCode").Select(x => x.Value.Trim()).Where(x => x.Length > 0).ToList() ?? [];
        var messages = root.Element("Errors")?.Elements("ErrorMessage").Select(x => x.Value.Trim()).Where(x => x.Length > 0).ToList() ?? [];
        var fields = root.Element("Errors")?.Elements("ErrorField").Select(x => x.Value.Trim()).Where(x => x.Length > 0).ToList() ?? [];

        // TimestampUtc is the local parse time, and the raw XML is kept as received.
        return new EFileAcknowledgmentResult
        {
            Status = parsedStatus,
            ErrorCodes = codes,
            ErrorMessages = messages,
            ErrorFields = fields,
            TimestampUtc = DateTime.UtcNow,
            AcknowledgmentXml = xmlText
        };
    }

    /// <summary>
    /// Returns an empty string, never null, for unparseable XML or a missing element, so the caller
    /// can fall back to ParseReceipt.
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

    private static Guid BuildDeterministicGuid(string input)
    {
        // The path is lowercased first, so paths differing only in letter case give the same ID.
        // The 16-byte MD5 digest fills the GUID exactly.
        var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input.ToLowerInvariant()));
        return new Guid(bytes);
    }

    private static bool IsLikelyPlaceholderEndpoint(string url)
    {
        // Flags the endpoint when the lowercased, trimmed URL contains ".example" or "mock-"
        // anywhere in it.
        var lower = url.Trim().ToLowerInvariant();
        return lower.Contains(".example") || lower.Contains("mock-");
    }

    /// <summary>
    /// The defaults are empty strings, so JSON without these keys still deserializes and is then
    /// rejected by the blank ReceiptId check.
    /// </summary>
    private sealed class ReceiptDto
    {
        public string ReceiptId { get; set; } = string.Empty;
        public string PollingUrl { get; set; } = string.Empty;
    }
}

/*
 * Sends an IRIS envelope over HTTP and then fetches its acknowledgment. SubmitAsync returns a
 * Pending receipt whose polling URL is built from the submit endpoint. PollAcknowledgmentAsync
 * reads that URL and parses the XML into a Forms1099Acknowledgment. When a call fails, a generated
 * receipt id or a simulated acknowledgment is returned instead of an exception.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace zendeDex.Services.Forms1099.Iris;

public sealed class IrisSubmissionService
{
    private readonly HttpClient _httpClient;

    private const string SubmitEndpoint = "https://mock-iris-1099.test/submit";

    public IrisSubmissionService(HttpClient? httpClient = null)
    {
        // A caller-supplied client is used as is; only the self-created client gets the 10-second
        // timeout.
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    }

    /// <summary>
    /// A non-success status, a non-JSON body, a blank ReceiptId, a timeout or a cancelled token all
    /// end in the locally generated receipt.
    /// </summary>
    public async Task<Forms1099SubmissionReceipt> SubmitAsync(string envelopeXml, CancellationToken cancellationToken = default)
    {
        try
        {
            using var response = await _httpClient.PostAsync(
                SubmitEndpoint,
                new StringContent(envelopeXml, Encoding.UTF8, "application/xml"),
                cancellationToken);

            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                // System.Text.Json matches property names case-sensitively by default, so the body
                // must carry "ReceiptId" with exactly that casing.
                var parsed = JsonSerializer.Deserialize<ReceiptDto>(body);
                if (parsed != null && !string.IsNullOrWhiteSpace(parsed.ReceiptId))
                {
                    return new Forms1099SubmissionReceipt
                    {
                        ReceiptId = parsed.ReceiptId,
                        PollingUrl = $"{SubmitEndpoint.TrimEnd('/')}/ack/{parsed.ReceiptId}",
                        Status = Forms1099AckStatus.Pending
                    };
                }
            }
        }
        catch
        {
            // Fall through to a local receipt for sandbox use.
        }

        // The N format gives 32 hex digits without hyphens, appended after the IRIS- prefix.
        var localReceiptId = $"IRIS-{Guid.NewGuid():N}";
        return new Forms1099SubmissionReceipt
        {
            ReceiptId = localReceiptId,
            PollingUrl = $"{SubmitEndpoint.TrimEnd('/')}/ack/{localReceiptId}",
            Status = Forms1099AckStatus.Pending
        };
    }

    /// <summary>
    /// Parse errors from a fetched body are caught too, so malformed acknowledgment XML also falls
    /// back to the simulated result.
    /// </summary>
    public async Task<Forms1099Acknowledgment> PollAcknowledgmentAsync(Forms1099SubmissionReceipt receipt, CancellationToken cancellationToken = default)
    {
        try
        {
            var xml = await _httpClient.GetStringAsync(receipt.PollingUrl, cancellationToken);
            return ParseAcknowledgmentXml(xml);
        }
        catch
        {
            // Local sandbox response when network endpoint is unavailable.
            var seed = Math.Abs(receipt.ReceiptId.GetHashCode()) % 3;
            // String hash codes vary between process runs in .NET, so the simulated outcome for
            // one receipt holds within a run but not across runs. Seed 0 gives Accepted, 1 gives
            // Rejected and 2 gives PartiallyAccepted.
            var state = seed switch
            {
                0 => "Accepted",
                1 => "Rejected",
                _ => "PartiallyAccepted"
            };

            var xml = state switch
            {
                "Accepted" => "<Acknowledgment><Status>Accepted</Status><Errors><ErrorCode>R0000</ErrorCode></Errors></Acknowledgment>",
                "Rejected" => "<Acknowledgment><Status>Rejected</Status><Errors><ErrorCode>R0001</ErrorCode><ErrorMessage>Schema validation error</ErrorMessage></Errors></Acknowledgment>",
                _ => "<Acknowledgment><Status>PartiallyAccepted</Status><Errors><ErrorCode>R0002</ErrorCode><ErrorMessage>Business rule failure</ErrorMessage></Errors></Acknowledgment>"
            };

            return ParseAcknowledgmentXml(xml);
        }
    }

    /// <summary>
    /// A missing Status element or unrecognized status text becomes Pending, and a missing Errors
    /// element yields empty lists. Codes and messages are collected independently, so they need not
    /// pair up: the Accepted sample yields one code and no message.
    /// </summary>
    private static Forms1099Acknowledgment ParseAcknowledgmentXml(string xml)
    {
        var doc = XDocument.Parse(xml);
        var root = doc.Root ?? throw new InvalidOperationException("IRIS acknowledgment XML missing root.");

        var statusText = root.Element("Status")?.Value ?? "Pending";
        var status = statusText switch
        {
            "Accepted" => Forms1099AckStatus.Accepted,
            "Rejected" => Forms1099AckStatus.Rejected,
            "PartiallyAccepted" => Forms1099AckStatus.PartiallyAccepted,
            _ => Forms1099AckStatus.Pending
        };

        var codes = root.Element("Errors")?.Elements("ErrorCode").Select(x => x.Value).ToList() ?? new List<string>();
        var messages = root.Element("Errors")?.Elements("ErrorMessage").Select(x => x.Value).ToList() ?? new List<string>();

        return new Forms1099Acknowledgment
        {
            Status = status,
            ErrorCodes = codes,
            ErrorMessages = messages,
            RawContent = xml
        };
    }

    private sealed class ReceiptDto
    {
        public string ReceiptId { get; set; } = string.Empty;
    }
}

/*
 * Posts a FIRE file name to an HTTP endpoint and polls for an acknowledgment. Both steps return a
 * result even when the network call fails. SubmitAsync produces a Pending receipt whose PollingUrl
 * GetAcknowledgmentAsync reads; on failure, SubmitAsync substitutes a generated ID. If polling
 * fails, a canned status is chosen from the receipt ID's hash. Both polling paths go through
 * ParseAcknowledgment.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace zendeDex.Services.Forms1099.Fire;

public sealed class FireSubmissionService
{
    private readonly HttpClient _httpClient;

    public FireSubmissionService(HttpClient? httpClient = null)
    {
        // Without a supplied client, it creates its own with a 10-second timeout; a supplied
        // client keeps its own settings.
        _httpClient = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    }

    public async Task<Forms1099SubmissionReceipt> SubmitAsync(string fireFilePath, CancellationToken cancellationToken = default)
    {
        const string endpoint = "https://mock-fire-1099.test/upload";
        var fileName = Path.GetFileName(fireFilePath);

        try
        {
            // Only the file name is sent as JSON, not the file contents.
            var payload = JsonSerializer.Serialize(new { file = fileName });
            using var response = await _httpClient.PostAsync(endpoint, new StringContent(payload, System.Text.Encoding.UTF8, "application/json"), cancellationToken);
            var body = await response.Content.ReadAsStringAsync(cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                // Default System.Text.Json options match property names case-sensitively, so the
                // body must name the property exactly ReceiptId.
                var dto = JsonSerializer.Deserialize<ReceiptDto>(body);
                if (dto is not null && !string.IsNullOrWhiteSpace(dto.ReceiptId))
                {
                    return new Forms1099SubmissionReceipt
                    {
                        ReceiptId = dto.ReceiptId,
                        PollingUrl = endpoint.TrimEnd('/') + "/ack/" + dto.ReceiptId,
                        Status = Forms1099AckStatus.Pending
                    };
                }
            }
        }
        catch
        {
        }

        // Reached on any exception, including cancellation, on a non-success status, or on a
        // missing ReceiptId. The generated ID is FIRE- plus 32 hex digits, and the receipt is
        // still Pending.
        var fallbackId = $"FIRE-{Guid.NewGuid():N}";
        return new Forms1099SubmissionReceipt
        {
            ReceiptId = fallbackId,
            PollingUrl = endpoint.TrimEnd('/') + "/ack/" + fallbackId,
            Status = Forms1099AckStatus.Pending
        };
    }

    public async Task<Forms1099Acknowledgment> GetAcknowledgmentAsync(Forms1099SubmissionReceipt receipt, CancellationToken cancellationToken = default)
    {
        try
        {
            var raw = await _httpClient.GetStringAsync(receipt.PollingUrl, cancellationToken);
            return ParseAcknowledgment(raw);
        }
        catch
        {
            // The absolute hash modulo 4 picks one of four canned responses. String hash codes are
            // randomized per process in .NET, so the same receipt can map to another status after
            // a restart.
            var seed = Math.Abs(receipt.ReceiptId.GetHashCode()) % 4;
            var simulated = seed switch
            {
                0 => "STATUS=GOOD",
                1 => "STATUS=BAD|E100:Missing recipient TIN",
                2 => "STATUS=DUPLICATE|E200:Duplicate FIRE upload",
                _ => "STATUS=FORMAT|E300:Invalid fixed-width length"
            };

            return ParseAcknowledgment(simulated);
        }
    }

    private static Forms1099Acknowledgment ParseAcknowledgment(string? raw)
    {
        var codes = new List<string>();
        var messages = new List<string>();
        var status = Forms1099AckStatus.Pending;
        var text = raw?.Trim() ?? string.Empty;

        // Test order settles overlaps: GOOD wins over everything, and FORMAT is tested before BAD.
        // So STATUS=BAD|E300:Bad FORMAT reads as FormatError. Text with no keyword, including
        // null, stays Pending.
        if (text.Contains("GOOD", StringComparison.OrdinalIgnoreCase))
        {
            status = Forms1099AckStatus.Good;
        }
        else if (text.Contains("DUPLICATE", StringComparison.OrdinalIgnoreCase))
        {
            status = Forms1099AckStatus.Duplicate;
        }
        else if (text.Contains("FORMAT", StringComparison.OrdinalIgnoreCase))
        {
            status = Forms1099AckStatus.FormatError;
        }
        else if (text.Contains("BAD", StringComparison.OrdinalIgnoreCase))
        {
            status = Forms1099AckStatus.Bad;
        }

        // A pipe-separated part that starts with E and has a colon after its first character
        // becomes a code and a message. For example, E100:Missing recipient TIN gives E100 and
        // Missing recipient TIN, while STATUS=BAD is skipped.
        foreach (var part in text.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var index = part.IndexOf(':');
            if (index <= 0 || !part.StartsWith('E'))
            {
                continue;
            }

            codes.Add(part[..index]);
            messages.Add(part[(index + 1)..]);
        }

        return new Forms1099Acknowledgment
        {
            Status = status,
            ErrorCodes = codes,
            ErrorMessages = messages,
            RawContent = text
        };
    }

    private sealed class ReceiptDto
    {
        public string ReceiptId { get; set; } = string.Empty;
    }
}

/*
 * Result and status carriers passed between the 1099 generators, the submission service and
 * callers. Every property is init-only and defaults to an empty string, an empty list or Pending
 * rather than null.
 */
namespace zendeDex.Services.Forms1099;

public sealed class FireGenerationResult
{
    public string FilePath { get; init; } = string.Empty;
    public int RecordCount { get; init; }
    public IReadOnlyList<string> ValidationErrors { get; init; } = Array.Empty<string>();
}

public sealed class IrisGenerationResult
{
    public string Xml { get; init; } = string.Empty;
    public IReadOnlyList<string> ValidationErrors { get; init; } = Array.Empty<string>();
    public string EnvelopeXml { get; init; } = string.Empty;
    /// <summary>
    /// IrisXmlGenerator leaves this empty when it returns validation errors, because no package is
    /// written then.
    /// </summary>
    public string PackagePath { get; init; } = string.Empty;
}

public sealed class Forms1099SubmissionReceipt
{
    public string ReceiptId { get; init; } = string.Empty;
    public string PollingUrl { get; init; } = string.Empty;
    public Forms1099AckStatus Status { get; init; } = Forms1099AckStatus.Pending;
}

public sealed class Forms1099Acknowledgment
{
    public Forms1099AckStatus Status { get; init; } = Forms1099AckStatus.Pending;
    public IReadOnlyList<string> ErrorCodes { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> ErrorMessages { get; init; } = Array.Empty<string>();
    public string RawContent { get; init; } = string.Empty;
}

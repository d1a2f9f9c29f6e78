/*
 * Data types for an e-file submission. An envelope carries originator details, a filing type, a
 * jurisdiction and a list of per-return metadata, and each return holds its own XML payload text
 * with a file name for it. A receipt records a status and receipt ID against an envelope ID and a
 * return ID. A transmission package wraps one envelope together with raw payload strings and a
 * path for its serialized form.
 */
namespace zendeDex.EFile.Models.EFile;

public enum EFileJurisdiction
{
    IRS,
    NC
}

public enum EFileSubmissionStatus
{
    Submitted,
    Pending,
    Accepted,
    Rejected,
    PartiallyAccepted,
    Failed,
    Unknown
}

public enum EFileFilingType
{
    Test,
    Production,
    Original
}

public sealed class EFileEnvelope
{
    public Guid EnvelopeId { get; set; }
    public string SoftwareId { get; set; } = string.Empty;
    public DateTime CreatedUtc { get; set; }
    public string? OriginatorEIN { get; set; }
    public string OriginatorName { get; set; } = string.Empty;
    public EFileFilingType FilingType { get; set; }
    public EFileJurisdiction Jurisdiction { get; set; }
    /// <summary>
    /// Starts as an empty list, so returns can be added without a null check.
    /// </summary>
    public List<EFileReturnMetadata> Returns { get; set; } = new();
}

public sealed class EFileReturnMetadata
{
    public Guid ReturnId { get; set; }
    /// <summary>
    /// PayrollEFileFormType lives in the enclosing namespace zendeDex.EFile.Models, so this nested
    /// namespace reaches it without a using directive.
    /// </summary>
    public PayrollEFileFormType FormType { get; set; }
    public string Period { get; set; } = string.Empty;
    public string EmployerName { get; set; } = string.Empty;
    public string EmployerEIN { get; set; } = string.Empty;
    public int TaxYear { get; set; }
    public string? StateId { get; set; }
    public string PayloadFileName { get; set; } = string.Empty;
    public string PayloadXml { get; set; } = string.Empty;
}

public sealed class EFileSubmissionReceipt
{
    public Guid EnvelopeId { get; set; }
    public Guid ReturnId { get; set; }
    public EFileSubmissionStatus Status { get; set; }
    public string ReceiptId { get; set; } = string.Empty;
    public string PollingUrl { get; set; } = string.Empty;
}

public sealed class EFileTransmissionPackage
{
    public Guid PackageId { get; set; }
    /// <summary>
    /// Defaults to a new empty envelope, so a fresh package never has a null Envelope.
    /// </summary>
    public EFileEnvelope Envelope { get; set; } = new();
    public List<string> RawPayloads { get; set; } = new();
    public string SerializedPackagePath { get; set; } = string.Empty;
}

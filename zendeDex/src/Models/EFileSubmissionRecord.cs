using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models;

public class EFileSubmissionRecord
{
    public Guid Id { get; set; }
    public DateTime? AcknowledgedUtc { get; set; }
    public string AcknowledgmentXml { get; set; } = string.Empty;
    /// <summary>
    /// Set by the caller; nothing here increments it.
    /// </summary>
    public int AttemptNumber { get; set; }
    public string AuditTrailJson { get; set; } = string.Empty;
    public string EmployerEIN { get; set; } = string.Empty;
    public string EmployerName { get; set; } = string.Empty;
    public Guid EnvelopeId { get; set; }
    /// <summary>
    /// The three error fields hold JSON text and start empty.
    /// </summary>
    public string ErrorCodesJson { get; set; } = string.Empty;
    public string ErrorFieldsJson { get; set; } = string.Empty;
    public string ErrorMessagesJson { get; set; } = string.Empty;
    public string FormType { get; set; } = string.Empty;
    public bool IsProduction { get; set; }
    public string Jurisdiction { get; set; } = string.Empty;
    public Guid PackageId { get; set; }
    public string PackagePath { get; set; } = string.Empty;
    public string Period { get; set; } = string.Empty;
    /// <summary>
    /// The production fields are separate from SubmissionReceiptXml and AcknowledgmentXml, so both
    /// sets can be filled on one record.
    /// </summary>
    public string ProductionAcknowledgmentXml { get; set; } = string.Empty;
    public string ProductionEndpointUrl { get; set; } = string.Empty;
    public string ProductionSubmissionReceiptXml { get; set; } = string.Empty;
    public Guid ReturnId { get; set; }
    public string Status { get; set; } = string.Empty;
    public string SubmissionReceiptXml { get; set; } = string.Empty;
    public string SubmittedByUser { get; set; } = string.Empty;
    public string SubmittedFromIp { get; set; } = string.Empty;
    public DateTime SubmittedUtc { get; set; }

    /// <summary>
    /// Not mapped: an alias of EmployerEIN, so reads and writes go to that column.
    /// </summary>
    [NotMapped]
    public string EmployerIdentificationNumber { get => EmployerEIN; set => EmployerEIN = value; }
    /// <summary>
    /// Not mapped: an alias of SubmittedUtc, so FiledDate carries its UTC value.
    /// </summary>
    [NotMapped]
    public DateTime FiledDate { get => SubmittedUtc; set => SubmittedUtc = value; }
}

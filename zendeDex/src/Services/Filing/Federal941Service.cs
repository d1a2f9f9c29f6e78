/*
 * Builds the quarterly Form 941 filing for one company and later sends it through MeF.
 * GenerateAndValidateAsync maps the company's payroll for a year and quarter into a payload, then
 * serializes and schema-checks it. It stores the result as a ProviderFilingSubmission and audits
 * it. SubmitViaMeFAsync reloads that record, accepts only Validated ones, transmits the caller's
 * transmission record and writes the response fields back, with MapMeFStatus turning the service's
 * status text into the stored enum. The repository is the only link between the two calls, so the
 * SubmissionId returned by generation is what submission needs.
 */
using System.Text.Json;
using zendeDex.Models;
using zendeDex.Models.Provider;
using zendeDex.Services.Audit;
using zendeDex.Services.EFile;
using zendeDex.Services.EFile.MeF;
using zendeDex.Services.Provider;

namespace zendeDex.Services.Filing;

/// <summary>
/// Both methods return this; only the generate path fills ValidationErrors, and the submit path
/// leaves the empty default.
/// </summary>
public sealed class Federal941SubmissionResult
{
    public Guid SubmissionId { get; init; }
    public ProviderSubmissionStatus Status { get; init; }
    public string Xml { get; init; } = string.Empty;
    public IReadOnlyList<string> ValidationErrors { get; init; } = Array.Empty<string>();
}

public sealed class Federal941Service
{
    private readonly IReportService _reportService;
    private readonly ICompanyService _companyService;
    private readonly PayrollToEFileMapper _mapper;
    private readonly EFileXmlGenerator _xmlGenerator;
    private readonly MeFProductionSubmissionService _mefSubmission;
    private readonly IProviderPlatformRepository _repository;
    private readonly ProviderAuditService _auditService;

    public Federal941Service(
        IReportService reportService,
        ICompanyService companyService,
        PayrollToEFileMapper mapper,
        EFileXmlGenerator xmlGenerator,
        MeFProductionSubmissionService mefSubmission,
        IProviderPlatformRepository repository,
        ProviderAuditService auditService)
    {
        _reportService = reportService;
        _companyService = companyService;
        _mapper = mapper;
        _xmlGenerator = xmlGenerator;
        _mefSubmission = mefSubmission;
        _repository = repository;
        _auditService = auditService;
    }

    public async Task<Federal941SubmissionResult> GenerateAndValidateAsync(Guid companyId, int year, int quarter, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");
        // The quarter goes to the mapper as given and is reused below for the Period label.
        var payload = await _mapper.MapForm941Async(companyId, company, year, quarter, cancellationToken);
        var schemaPath = EFileXmlGenerator.ResolveSchemaPath(zendeDex.EFile.Models.PayrollEFileFormType.Form941);
        var xmlResult = _xmlGenerator.SerializeAndValidate(payload, schemaPath);

        // The record is stored whether or not the XML passed the schema: invalid output becomes
        // Rejected and cannot be submitted, while valid output becomes Validated. Period is built
        // from the quarter, e.g. quarter 3 gives "Q3", and TaxYear holds the year.
        var submission = new ProviderFilingSubmission
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            FormType = ProviderFilingFormType.Form941,
            TaxYear = year,
            Period = $"Q{quarter}",
            Status = xmlResult.IsValid ? ProviderSubmissionStatus.Validated : ProviderSubmissionStatus.Rejected,
            PayloadXml = xmlResult.Xml,
            ValidationErrorsJson = JsonSerializer.Serialize(xmlResult.ValidationErrors),
        };
        // The save comes before the audit, so a failing save throws before any audit entry exists.
        await _repository.SaveFilingSubmissionAsync(companyId, submission, cancellationToken);
        await _auditService.RecordFilingAsync(companyId, submission, "Generated941", cancellationToken);

        return new Federal941SubmissionResult
        {
            SubmissionId = submission.Id,
            Status = submission.Status,
            Xml = xmlResult.Xml,
            ValidationErrors = xmlResult.ValidationErrors,
        };
    }

    /// <summary>
    /// Only a submission in Validated status can be transmitted.
    /// </summary>
    public async Task<Federal941SubmissionResult> SubmitViaMeFAsync(
        Guid companyId,
        Guid submissionId,
        EFileTransmissionRecord transmissionRecord,
        string submittedByUser,
        string submittedFromIp,
        CancellationToken cancellationToken = default)
    {
        // The lookup is keyed by company and id together, so another company's submission id is
        // reported as not found.
        var existing = await _repository.GetFilingSubmissionAsync(companyId, submissionId, cancellationToken)
            ?? throw new InvalidOperationException("941 submission not found.");
        // Rejected, Submitted, PendingAck and Accepted records all fail here, so the same record
        // cannot be sent twice through this method.
        if (existing.Status != ProviderSubmissionStatus.Validated)
        {
            throw new InvalidOperationException("941 submission is not in a submittable state.");
        }
        // What goes out is the caller's transmissionRecord; the stored PayloadXml is not passed to
        // this call.
        var response = await _mefSubmission.SubmitTransmissionRecordAsync(
            transmissionRecord,
            submittedByUser,
            submittedFromIp,
            companyId,
            cancellationToken);
        existing.Status = MapMeFStatus(response.Status);
        existing.TransmissionReceiptId = response.EnvelopeId.ToString();
        existing.AcknowledgmentXml = response.AcknowledgmentXml;
        existing.SubmittedAtUtc = response.SubmittedUtc;
        // The acknowledgment time is stamped from the local UTC clock only when the response
        // carries non-blank acknowledgment XML; otherwise the field is set to null.
        existing.AcknowledgedAtUtc = string.IsNullOrWhiteSpace(response.AcknowledgmentXml) ? null : DateTime.UtcNow;
        await _repository.UpdateFilingSubmissionAsync(companyId, existing, cancellationToken);
        await _auditService.RecordFilingAsync(companyId, existing, "Submitted941MeF", cancellationToken);
        return new Federal941SubmissionResult
        {
            SubmissionId = existing.Id,
            Status = existing.Status,
            Xml = existing.PayloadXml,
        };
    }

    /// <summary>
    /// Matches are exact and case-sensitive. Submitted and Pending both map to Submitted, and any
    /// other text maps to PendingAck, e.g. "accepted" in lower case becomes PendingAck.
    /// </summary>
    private static ProviderSubmissionStatus MapMeFStatus(string status) =>
        status switch
        {
            "Accepted" => ProviderSubmissionStatus.Accepted,
            "Rejected" => ProviderSubmissionStatus.Rejected,
            "Submitted" or "Pending" => ProviderSubmissionStatus.Submitted,
            _ => ProviderSubmissionStatus.PendingAck,
        };
}

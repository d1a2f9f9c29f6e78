/*
 * Builds the annual Form 940 filing for one company and later sends it through MeF.
 * GenerateAndValidateAsync loads the company and has the mapper build the payload. It serializes
 * the payload, checks it against the schema, stores it as a ProviderFilingSubmission and writes an
 * audit entry. SubmitViaMeFAsync reloads that stored record by company and id, refuses any record
 * that is not Validated, transmits the caller's transmission record and writes the response back
 * onto the record. The two calls share state only through the repository, so generation comes
 * first and its SubmissionId is what submission needs.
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
/// Both methods return this; the submit path leaves ValidationErrors at its empty default, so only
/// the generate path carries schema errors.
/// </summary>
public sealed class Federal940SubmissionResult
{
    public Guid SubmissionId { get; init; }
    public ProviderSubmissionStatus Status { get; init; }
    public string Xml { get; init; } = string.Empty;
    public IReadOnlyList<string> ValidationErrors { get; init; } = Array.Empty<string>();
}

public sealed class Federal940Service
{
    private readonly ICompanyService _companyService;
    private readonly PayrollToEFileMapper _mapper;
    private readonly EFileXmlGenerator _xmlGenerator;
    private readonly MeFProductionSubmissionService _mefSubmission;
    private readonly IProviderPlatformRepository _repository;
    private readonly ProviderAuditService _auditService;

    public Federal940Service(
        ICompanyService companyService,
        PayrollToEFileMapper mapper,
        EFileXmlGenerator xmlGenerator,
        MeFProductionSubmissionService mefSubmission,
        IProviderPlatformRepository repository,
        ProviderAuditService auditService)
    {
        _companyService = companyService;
        _mapper = mapper;
        _xmlGenerator = xmlGenerator;
        _mefSubmission = mefSubmission;
        _repository = repository;
        _auditService = auditService;
    }

    public async Task<Federal940SubmissionResult> GenerateAndValidateAsync(Guid companyId, int year, CancellationToken cancellationToken = default)
    {
        // A missing company stops the run before any mapping, saving or auditing happens.
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");
        var payload = await _mapper.MapForm940Async(companyId, company, year, cancellationToken);
        // The schema is chosen by form type rather than from the payload, so the XML is always
        // checked against the Form 940 schema.
        var schemaPath = EFileXmlGenerator.ResolveSchemaPath(zendeDex.EFile.Models.PayrollEFileFormType.Form940);
        var xmlResult = _xmlGenerator.SerializeAndValidate(payload, schemaPath);

        // The submission is stored even when validation fails: invalid XML gets Rejected, which
        // SubmitViaMeFAsync will not send, and valid XML gets Validated. Period is the year alone,
        // e.g. 2024 gives "2024", and the error list is kept as JSON text.
        var submission = new ProviderFilingSubmission
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            FormType = ProviderFilingFormType.Form940,
            TaxYear = year,
            Period = year.ToString(),
            Status = xmlResult.IsValid ? ProviderSubmissionStatus.Validated : ProviderSubmissionStatus.Rejected,
            PayloadXml = xmlResult.Xml,
            ValidationErrorsJson = JsonSerializer.Serialize(xmlResult.ValidationErrors),
        };
        // The save runs before the audit call, so if the save throws, no audit entry is written.
        await _repository.SaveFilingSubmissionAsync(companyId, submission, cancellationToken);
        await _auditService.RecordFilingAsync(companyId, submission, "Generated940", cancellationToken);

        return new Federal940SubmissionResult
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
    public async Task<Federal940SubmissionResult> SubmitViaMeFAsync(
        Guid companyId,
        Guid submissionId,
        EFileTransmissionRecord transmissionRecord,
        string submittedByUser,
        string submittedFromIp,
        CancellationToken cancellationToken = default)
    {
        // The lookup is keyed by company and submission id together, so an id that belongs to
        // another company is reported as not found.
        var existing = await _repository.GetFilingSubmissionAsync(companyId, submissionId, cancellationToken)
            ?? throw new InvalidOperationException("940 submission not found.");
        if (existing.Status != ProviderSubmissionStatus.Validated)
        {
            throw new InvalidOperationException("940 submission is not in a submittable state.");
        }
        // What goes out is the caller's transmissionRecord; the stored PayloadXml is not an
        // argument to this call.
        var response = await _mefSubmission.SubmitTransmissionRecordAsync(
            transmissionRecord,
            submittedByUser,
            submittedFromIp,
            companyId,
            cancellationToken);
        // Only the exact, case-sensitive texts Accepted and Rejected map to their own statuses;
        // any other text is recorded as Submitted.
        existing.Status = response.Status switch
        {
            "Accepted" => ProviderSubmissionStatus.Accepted,
            "Rejected" => ProviderSubmissionStatus.Rejected,
            _ => ProviderSubmissionStatus.Submitted,
        };
        // EnvelopeId is stored as text for the receipt id, and the submit time comes from the
        // response rather than the local clock.
        existing.TransmissionReceiptId = response.EnvelopeId.ToString();
        existing.AcknowledgmentXml = response.AcknowledgmentXml;
        existing.SubmittedAtUtc = response.SubmittedUtc;
        // The record is persisted before auditing, so the stored status matches the
        // Submitted940MeF entry.
        await _repository.UpdateFilingSubmissionAsync(companyId, existing, cancellationToken);
        await _auditService.RecordFilingAsync(companyId, existing, "Submitted940MeF", cancellationToken);
        return new Federal940SubmissionResult
        {
            SubmissionId = existing.Id,
            Status = existing.Status,
            Xml = existing.PayloadXml,
        };
    }
}

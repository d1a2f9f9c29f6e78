/*
 * Shared flow for state filing adapters. Each submit method maps the adapter request into a filing
 * or payment request, sends it with the request's credentials, and then hands the outcome to
 * PersistAsync. PersistAsync stores a ProviderFilingSubmission, writes an audit entry, and returns
 * a result built from that submission. Subclasses supply only StateCode and the services.
 */
using zendeDex.Models.Provider;
using zendeDex.Models.StateFiling;
using zendeDex.Models.StateTax;
using zendeDex.Services.Audit;
using zendeDex.Services.Provider;
using zendeDex.Services.StateFiling;
using zendeDex.Services.StateTax;

namespace zendeDex.Services.Filing.States;

public abstract class StateProviderFilingServiceBase : IStateProviderFilingService
{
    protected StateProviderFilingServiceBase(
        IStateFilingService filingService,
        IStateTaxPaymentService paymentService,
        IProviderPlatformRepository repository,
        ProviderAuditService auditService)
    {
        FilingService = filingService;
        PaymentService = paymentService;
        Repository = repository;
        AuditService = auditService;
    }

    protected IStateFilingService FilingService { get; }
    protected IStateTaxPaymentService PaymentService { get; }
    protected IProviderPlatformRepository Repository { get; }
    protected ProviderAuditService AuditService { get; }

    /// <summary>
    /// StateCode is stamped on every outgoing request, on the stored submission's jurisdiction and
    /// on the audit label.
    /// </summary>
    public abstract string StateCode { get; }

    public async Task<StateFilingAdapterResult> SubmitWithholdingAsync(
        StateFilingAdapterRequest request,
        CancellationToken cancellationToken = default)
    {
        var req = new StateFilingRequest
        {
            StateCode = StateCode,
            FilingType = StateFilingType.GenericWithholding,
            Period = request.Period,
            WithholdingAmount = request.WithholdingAmount,
            WagesPaid = request.WagesPaid,
            EmployeeCount = request.EmployeeCount
        };
        // The service's success flag, confirmation and raw response are all the persisted record
        // keeps from this call.
        var result = await FilingService.SubmitFilingAsync(req, request.Credentials);
        return await PersistAsync(request, ProviderFilingFormType.StateWithholding, result.Success, result.ConfirmationNumber, result.RawResponse, cancellationToken);
    }

    public async Task<StateFilingAdapterResult> SubmitSutaAsync(
        StateFilingAdapterRequest request,
        CancellationToken cancellationToken = default)
    {
        // SUTA goes through the same GenericWithholding filing type, with SutaTax placed in
        // WithholdingAmount and SutaWages in WagesPaid. Only the persisted form type, StateSuta,
        // tells it apart from a withholding filing.
        var req = new StateFilingRequest
        {
            StateCode = StateCode,
            FilingType = StateFilingType.GenericWithholding,
            Period = request.Period,
            WithholdingAmount = request.SutaTax,
            WagesPaid = request.SutaWages,
            EmployeeCount = request.EmployeeCount
        };
        var result = await FilingService.SubmitFilingAsync(req, request.Credentials);
        return await PersistAsync(request, ProviderFilingFormType.StateSuta, result.Success, result.ConfirmationNumber, result.RawResponse, cancellationToken);
    }

    public async Task<StateFilingAdapterResult> SubmitPaymentAsync(
        StateFilingAdapterRequest request,
        decimal amount,
        CancellationToken cancellationToken = default)
    {
        // The amount comes from the parameter, not the request. PaymentDate is today's local date.
        var req = new StatePaymentRequest
        {
            CompanyId = request.CompanyId,
            StateCode = StateCode,
            Amount = amount,
            TaxPeriod = request.Period,
            PaymentType = StateTaxPaymentType.Withholding,
            PaymentDate = DateTime.Today
        };
        var result = await PaymentService.SchedulePaymentAsync(req, request.Credentials);
        // The payment is recorded under the StateWithholding form type, and its confirmation
        // number serves as both the receipt id and the payment confirmation. A null raw response
        // is stored as an empty string.
        return await PersistAsync(
            request,
            ProviderFilingFormType.StateWithholding,
            result.Success,
            result.ConfirmationNumber,
            result.RawResponse ?? string.Empty,
            cancellationToken,
            paymentConfirmation: result.ConfirmationNumber);
    }

    protected async Task<StateFilingAdapterResult> PersistAsync(
        StateFilingAdapterRequest request,
        ProviderFilingFormType formType,
        bool success,
        string? confirmation,
        string rawResponse,
        CancellationToken cancellationToken,
        string? paymentConfirmation = null)
    {
        // The success flag maps only to Accepted or Rejected. The raw response fills both
        // PayloadXml and AcknowledgmentXml, and both timestamps are taken at save time.
        var submission = new ProviderFilingSubmission
        {
            Id = Guid.NewGuid(),
            CompanyId = request.CompanyId,
            FormType = formType,
            JurisdictionCode = StateCode,
            TaxYear = request.TaxYear,
            Period = request.Period,
            Status = success ? ProviderSubmissionStatus.Accepted : ProviderSubmissionStatus.Rejected,
            TransmissionReceiptId = confirmation,
            PayloadXml = rawResponse,
            AcknowledgmentXml = rawResponse,
            SubmittedAtUtc = DateTime.UtcNow,
            AcknowledgedAtUtc = DateTime.UtcNow
        };
        // The save comes before the audit entry, so a failed save throws before anything is
        // audited.
        await Repository.SaveFilingSubmissionAsync(request.CompanyId, submission, cancellationToken);
        // The audit label joins the state and enum name, for example "GA_StateSuta" for a Georgia
        // SUTA filing.
        await AuditService.RecordFilingAsync(request.CompanyId, submission, $"{StateCode}_{formType}", cancellationToken);
        return new StateFilingAdapterResult
        {
            SubmissionId = submission.Id,
            Status = submission.Status,
            ConfirmationNumber = confirmation,
            RawResponse = rawResponse,
            PaymentConfirmation = paymentConfirmation
        };
    }
}

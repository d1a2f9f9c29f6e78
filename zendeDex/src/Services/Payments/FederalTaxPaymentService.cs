/*
 * Submits federal tax payments through an EFTPS service and audits them, either as an automated
 * submission or by recording a payment confirmed outside the automated flow. The automated path
 * checks the company's credentials, submits the scheduled payment, then polls its status before
 * writing an audit entry. If either of the first two steps fails, it returns early and writes no
 * audit entry. The external path hands recording to the tax payment service and audits whatever
 * that service returns.
 */
using zendeDex.Models;
using zendeDex.Models.Eftps;
using zendeDex.Services.Audit;

namespace zendeDex.Services.Payments;

public sealed class FederalTaxPaymentService
{
    private readonly IEftpsPaymentService _eftpsPaymentService;
    private readonly ITaxPaymentService _taxPaymentService;
    private readonly ProviderAuditService _auditService;

    public FederalTaxPaymentService(IEftpsPaymentService eftpsPaymentService, ITaxPaymentService taxPaymentService, ProviderAuditService auditService)
    {
        _eftpsPaymentService = eftpsPaymentService;
        _taxPaymentService = taxPaymentService;
        _auditService = auditService;
    }

    /// <summary>
    /// Success depends on the polled status, not just on submission. A payment whose refreshed
    /// status is neither Submitted nor Completed is still audited but comes back with Success
    /// false.
    /// </summary>
    public async Task<FederalTaxPaymentAutomationResult> SubmitAutomatedPaymentAsync(Guid companyId, Guid scheduledPaymentId, string submittedByUser, string? submittedFromIp, CancellationToken cancellationToken = default)
    {
        var validation = await _eftpsPaymentService.ValidateCredentialsAsync(companyId, cancellationToken);
        if (!validation.IsValid)
        {
            return new FederalTaxPaymentAutomationResult
            {
                Success = false,
                Message = validation.Message
            };
        }

        var history = await _eftpsPaymentService.SubmitPaymentAsync(scheduledPaymentId, submittedByUser, submittedFromIp, cancellationToken);
        if (history == null)
        {
            return new FederalTaxPaymentAutomationResult
            {
                Success = false,
                Message = "EFTPS payment submission failed."
            };
        }

        // If polling returns null, the history from submission is used instead, so the audit call
        // and the result always have a record to read.
        var refreshed = await _eftpsPaymentService.PollPaymentStatusAsync(scheduledPaymentId, cancellationToken) ?? history;
        await _auditService.RecordPaymentAsync(companyId, scheduledPaymentId, refreshed.PaymentType, refreshed.Amount, "FederalAutomated", cancellationToken);
        return new FederalTaxPaymentAutomationResult
        {
            Success = refreshed.Status is PaymentScheduleStatus.Submitted or PaymentScheduleStatus.Completed,
            PaymentHistoryId = refreshed.Id,
            ConfirmationNumber = refreshed.ConfirmationNumber,
            Message = "Federal tax payment submitted."
        };
    }

    public async Task<FederalTaxPaymentAutomationResult> RecordExternalConfirmationAsync(Guid companyId, EftpsPaymentRequest request, string eftpsConfirmationNumber, Guid? scheduledPaymentId = default, CancellationToken cancellationToken = default)
    {
        var (result, history) = await _taxPaymentService.RecordExternalEftpsPaymentAsync(companyId, request, eftpsConfirmationNumber, scheduledPaymentId, cancellationToken);
        // This audit entry is written whether or not recording succeeded. History may be null, in
        // which case the audit entry gets a null id.
        await _auditService.RecordPaymentAsync(companyId, history?.Id, request.PaymentType.ToString(), request.Amount, "FederalRecorded", cancellationToken);
        return new FederalTaxPaymentAutomationResult
        {
            Success = result.Success,
            PaymentHistoryId = history?.Id,
            Message = result.Message,
            ConfirmationNumber = eftpsConfirmationNumber
        };
    }
}

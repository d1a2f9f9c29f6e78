/*
 * Routes a state tax payment to the IStateTaxPaymentService whose StateCode matches the request,
 * ignoring case. It records the outcome through the audit service and maps the adapter's result to
 * a StateTaxPaymentAutomationResult.
 */
using zendeDex.Database;
using zendeDex.Models.StateTax;
using zendeDex.Services.Audit;
using zendeDex.Services.StateTax;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Payments;

/// <summary>
/// Message holds the adapter's Message on success and its ErrorMessage on failure.
/// </summary>
public sealed class StateTaxPaymentAutomationResult
{
    public bool Success { get; init; }
    public string StateCode { get; init; } = string.Empty;
    public string? ConfirmationNumber { get; init; }
    public string Message { get; init; } = string.Empty;
    public bool RequiresPortalCompletion { get; init; }
}

public sealed class StateTaxPaymentService
{
    private readonly IEnumerable<IStateTaxPaymentService> _stateServices;
    private readonly ProviderAuditService _auditService;

    public StateTaxPaymentService(
        IEnumerable<IStateTaxPaymentService> stateServices,
        ProviderAuditService auditService)
    {
        _stateServices = stateServices;
        _auditService = auditService;
    }

    public async Task<StateTaxPaymentAutomationResult> SubmitAutomatedPaymentAsync(
        Guid companyId,
        StatePaymentRequest request,
        StatePortalCredentials credentials,
        CancellationToken cancellationToken = default)
    {
        // The request is changed in place so the adapter sees the caller's companyId, replacing
        // any value already set.
        request.CompanyId = companyId;
        // The first match wins if two adapters share a code; no match throws before anything is
        // scheduled or audited.
        var service = _stateServices.FirstOrDefault(x =>
                          string.Equals(x.StateCode, request.StateCode, StringComparison.OrdinalIgnoreCase))
                      ?? throw new InvalidOperationException($"No state payment adapter for {request.StateCode}.");

        var result = await service.SchedulePaymentAsync(request, credentials);
        // Both outcomes are audited, labelled "StateCode:PaymentType" (e.g. "CA:…") with status
        // StateAutomated or StateFailed; if the adapter throws, nothing is audited.
        await _auditService.RecordPaymentAsync(
            companyId,
            null,
            $"{request.StateCode}:{request.PaymentType}",
            request.Amount,
            result.Success ? "StateAutomated" : "StateFailed",
            cancellationToken);

        return new StateTaxPaymentAutomationResult
        {
            Success = result.Success,
            StateCode = request.StateCode,
            ConfirmationNumber = result.ConfirmationNumber,
            Message = result.Success ? result.Message : result.ErrorMessage,
            RequiresPortalCompletion = result.RequiresStatePortalCompletion
        };
    }
}

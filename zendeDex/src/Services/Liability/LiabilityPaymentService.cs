/*
 * Settles one payment against a liability. ResolveMode classifies the payment by comparing the
 * amount paid with the amount due, and that mode sets the applied amount. The remaining balance
 * and the overpayment follow from it. Two audit records are then written in sequence, the
 * liability update and then the payment. A result that counts Full and Overpayment as reconciled
 * is returned only after both records succeed.
 */
using zendeDex.Services.Audit;

namespace zendeDex.Services.Liability;

public sealed class LiabilityPaymentRequest
{
    public Guid CompanyId { get; init; }
    public Guid LiabilityId { get; init; }
    public string LiabilityType { get; init; } = string.Empty;
    public decimal AmountDue { get; init; }
    public decimal AmountPaid { get; init; }
}

public sealed class LiabilityPaymentResult
{
    public LiabilityPaymentMode Mode { get; init; }
    public decimal AppliedAmount { get; init; }
    public decimal RemainingBalance { get; init; }
    public decimal OverpaymentAmount { get; init; }
    public bool IsReconciled { get; init; }
}

public sealed class LiabilityPaymentService
{
    private readonly ProviderAuditService _auditService;

    public LiabilityPaymentService(ProviderAuditService auditService)
    {
        _auditService = auditService;
    }

    public async Task<LiabilityPaymentResult> ReconcilePaymentAsync(
        LiabilityPaymentRequest request,
        CancellationToken cancellationToken = default)
    {
        var mode = ResolveMode(request.AmountDue, request.AmountPaid);
        // With 100 due, paying 40 gives Partial: 40 applied and 60 remaining. Paying 130 gives
        // Overpayment: 100 applied and 0 remaining.
        var appliedAmount = mode switch
        {
            LiabilityPaymentMode.Full => request.AmountDue,
            LiabilityPaymentMode.Partial => request.AmountPaid,
            LiabilityPaymentMode.Overpayment => request.AmountDue,
            LiabilityPaymentMode.Underpayment => request.AmountPaid,
            _ => request.AmountPaid
        };

        var remainingBalance = Math.Max(0m, request.AmountDue - appliedAmount);
        // This is derived from the raw amounts, not from the mode, so it is nonzero only when more
        // was paid than was due.
        var overpaymentAmount = Math.Max(0m, request.AmountPaid - request.AmountDue);

        // The awaits run in order, so if this call throws, the payment record is not written and
        // no result is returned.
        await _auditService.RecordLiabilityUpdateAsync(
            request.CompanyId,
            request.LiabilityId,
            request.LiabilityType,
            appliedAmount,
            cancellationToken);

        await _auditService.RecordPaymentAsync(
            request.CompanyId,
            request.LiabilityId,
            request.LiabilityType,
            request.AmountPaid,
            mode.ToString(),
            cancellationToken);

        return new LiabilityPaymentResult
        {
            Mode = mode,
            AppliedAmount = appliedAmount,
            RemainingBalance = remainingBalance,
            OverpaymentAmount = overpaymentAmount,
            IsReconciled = mode is LiabilityPaymentMode.Full or LiabilityPaymentMode.Overpayment
        };
    }

    public static LiabilityPaymentMode ResolveMode(decimal amountDue, decimal amountPaid)
    {
        // This check runs before the equality test, so with 0 due and 0 paid the result is
        // Underpayment, not Full. With 0 due and 10 paid the result is Overpayment.
        if (amountPaid <= 0)
            return LiabilityPaymentMode.Underpayment;
        if (amountPaid == amountDue)
            return LiabilityPaymentMode.Full;
        if (amountPaid < amountDue)
            return LiabilityPaymentMode.Partial;

        return LiabilityPaymentMode.Overpayment;
    }
}

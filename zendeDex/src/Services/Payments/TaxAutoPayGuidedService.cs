/*
 * Supports a guided auto-pay flow. It asks the scheduler to generate payment tasks and reads due
 * auto-pay rows from a fresh no-tracking DbContext on each call. It turns a payment row into an
 * EFTPS request and hands credential checks to the EFTPS service.
 */
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Eftps;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Payments;

/// <summary>
/// Prepares the guided Tax Auto Pay experience around automatic scheduling,
/// reminder delivery, and explicit user confirmation before each payment.
/// </summary>
public sealed class TaxAutoPayGuidedService : ITaxAutoPayGuidedService
{
    private readonly IDbContextFactory<AppDbContext> _contextFactory;
    private readonly IPaymentSchedulerService _paymentSchedulerService;
    private readonly IEftpsPaymentService _eftpsPaymentService;

    public TaxAutoPayGuidedService(
        IDbContextFactory<AppDbContext> contextFactory,
        IPaymentSchedulerService paymentSchedulerService,
        IEftpsPaymentService eftpsPaymentService)
    {
        _contextFactory = contextFactory;
        _paymentSchedulerService = paymentSchedulerService;
        _eftpsPaymentService = eftpsPaymentService;
    }

    public async Task<int> EnsureScheduleGeneratedAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        var created = await _paymentSchedulerService.GeneratePaymentTasksAsync(
            companyId,
            cancellationToken);

        // Only the count of tasks the scheduler reports creating is returned.
        return created.Count;
    }

    public async Task<IReadOnlyList<PaymentHistory>> GetDueAutoPayItemsAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(cancellationToken);

        // Due means scheduled, auto-pay enabled and due on or before today, which includes overdue
        // rows; results come oldest due date first, with ties ordered by jurisdiction type.
        return await context.PaymentHistory
            .AsNoTracking()
            .Where(x =>
                x.CompanyId == companyId &&
                x.AutoPayEnabled &&
                x.Status == PaymentScheduleStatus.Scheduled &&
                x.DueDate.Date <= DateTime.Today)
            .OrderBy(x => x.DueDate)
            .ThenBy(x => x.JurisdictionType)
            .ToListAsync(cancellationToken);
    }

    public EftpsPaymentRequest BuildEftpsRequest(PaymentHistory payment, string ein)
    {
        // An unrecognised payment type falls back to Form941Deposit instead of failing.
        var paymentType = TryParseEftpsPaymentType(payment.PaymentType, out var parsed)
            ? parsed
            : EftpsPaymentType.Form941Deposit;

        return new EftpsPaymentRequest
        {
            PaymentType = paymentType,
            Amount = payment.Amount,
            PaymentDate = payment.DueDate == default ? payment.PaymentDate : payment.DueDate,
            TaxPeriod = payment.TaxPeriod,
            EIN = ein
        };
    }

    public bool TryParseEftpsPaymentType(
        string paymentType,
        out EftpsPaymentType parsed)
    {
        // The bare form number "941" is mapped explicitly because the numeric-string check below
        // would reject it.
        if (paymentType.Equals("941", StringComparison.OrdinalIgnoreCase))
        {
            parsed = EftpsPaymentType.Form941Deposit;
            return true;
        }

        // Enum.TryParse accepts numeric strings, so IsDefined rejects undefined values and the
        // long check rejects any number; e.g. "2" fails, while a member name in any case succeeds.
        if (Enum.TryParse(paymentType, ignoreCase: true, out parsed) &&
            Enum.IsDefined(parsed) &&
            !long.TryParse(paymentType, out _))
            return true;

        // On failure parsed is still set to Form941Deposit, matching the fallback in
        // BuildEftpsRequest.
        parsed = EftpsPaymentType.Form941Deposit;
        return false;
    }

    public async Task<(bool Success, string Message)> ValidateFederalCredentialsAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        return await _eftpsPaymentService.ValidateCredentialsAsync(
            companyId,
            cancellationToken);
    }
}

using zendeDex.Models;
using zendeDex.Models.Eftps;

namespace zendeDex.Services.Payments;

/// <summary>Filtered view of Tax EFTPS AutoPay for the guided tax desk.</summary>
public interface ITaxAutoPayGuidedService
{
    /// <summary>Returns currently due/past-due auto-pay items.</summary>
    Task<IReadOnlyList<PaymentHistory>> GetDueAutoPayItemsAsync(Guid companyId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a count, which lets callers tell whether anything was generated.
    /// </summary>
    Task<int> EnsureScheduleGeneratedAsync(Guid companyId, CancellationToken cancellationToken = default);

    /// <summary>Maps stored <see cref="PaymentHistory.PaymentType"/> to enroll PaymentType.</summary>
    EftpsPaymentRequest BuildEftpsRequest(PaymentHistory payment, string ein);

    /// <summary>True when the enroll API supports this stored tax type.</summary>
    bool TryParseEftpsPaymentType(string paymentType, out EftpsPaymentType parsed);
}

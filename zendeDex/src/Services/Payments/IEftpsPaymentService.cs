/*
 * Declares EFTPS payments: validate a company's credentials, submit a payment by its id with the
 * submitting user and an optional IP, then poll its status.
 */
namespace zendeDex.Services.Payments;

public interface IEftpsPaymentService
{
    Task<(bool IsValid, string Message)> ValidateCredentialsAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task<Models.PaymentHistory> SubmitPaymentAsync(Guid paymentId, string submittedByUser, string? submittedFromIp, CancellationToken cancellationToken = default);
    Task<Models.PaymentHistory> PollPaymentStatusAsync(Guid paymentId, CancellationToken cancellationToken = default);
}

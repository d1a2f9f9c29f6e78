/*
 * Declares NcDor payments in the same shape as the EFTPS contract: validate a company's
 * credentials, submit a payment by id with the user and an optional IP, then poll its status.
 */
namespace zendeDex.Services.Payments;

public interface INcDorPaymentService
{
    Task<(bool IsValid, string Message)> ValidateCredentialsAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task<Models.PaymentHistory> SubmitPaymentAsync(Guid paymentId, string submittedByUser, string? submittedFromIp, CancellationToken cancellationToken = default);
    Task<Models.PaymentHistory> PollPaymentStatusAsync(Guid paymentId, CancellationToken cancellationToken = default);
}

/*
 * Declares payment scheduling for a company: generate payment tasks as PaymentHistory records, and
 * submit auto-pay tasks for a named user and an optional IP.
 */
using zendeDex.Models;

namespace zendeDex.Services.Payments;

public interface IPaymentSchedulerService
{
    Task<IReadOnlyList<PaymentHistory>> GeneratePaymentTasksAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<PaymentHistory>> SubmitAutoPayTasksAsync(Guid companyId, string submittedByUser, string? submittedFromIp, CancellationToken cancellationToken = default);
}

using zendeDex.Models.Eftps;

namespace zendeDex.Services;

/// <summary>
/// Drives EFTPS/OLTAX payment scheduling.
/// </summary>
public interface IEftpsAutomationService
{
    /// <summary>
    /// Authenticates with the IRS portal and returns a session token.
    /// </summary>
    Task<EftpsLoginResult> LoginAsync(EftpsCredentials creds);

    /// <summary>
    /// Submits a payment request and returns a result with a confirmation number.
    /// </summary>
    Task<EftpsPaymentResult> SchedulePaymentAsync(EftpsPaymentRequest request);

    /// <summary>
    /// Retrieves the current settlement status for a previously submitted payment.
    /// </summary>
    Task<EftpsPaymentStatus> GetPaymentStatusAsync(string confirmationNumber);
}

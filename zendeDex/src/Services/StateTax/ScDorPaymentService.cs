/*
 * Simulates scheduling a payment with a fixed "SC" state code and makes no network call.
 * SchedulePaymentAsync returns Simulate's result through an already-completed task. Simulate fails
 * when either credential is null, empty or whitespace, then when the amount is zero or less. On
 * success it issues a confirmation from the "SCDOR" prefix and a SHA-256 hash of the request
 * fields and the current UTC time.
 */
using System.Security.Cryptography;
using System.Text;
using zendeDex.Models.StateTax;

namespace zendeDex.Services.StateTax;

public sealed class ScDorPaymentService : IStateTaxPaymentService
{
    public string StateCode => "SC";
    public string PortalName => "SC DOR";

    public Task<StatePaymentResult> SchedulePaymentAsync(StatePaymentRequest request, StatePortalCredentials credentials)
    {
        return Task.FromResult(Simulate(request, credentials));
    }

    private static StatePaymentResult Simulate(StatePaymentRequest request, StatePortalCredentials credentials)
    {
        if (!IsCredentialUsable(credentials))
        {
            return new StatePaymentResult
            {
                Success = false,
                ErrorMessage = "Missing SC DOR credentials.",
                RawResponse = "{\"error\":\"missing_credentials\"}"
            };
        }

        // A zero amount is rejected along with negatives.
        if (request.Amount <= 0)
        {
            return new StatePaymentResult
            {
                Success = false,
                ErrorMessage = "Payment amount must be greater than zero.",
                RawResponse = "{\"error\":\"amount_invalid\"}"
            };
        }

        // The hash seed takes StateCode from the request rather than the fixed "SC" value.
        var confirmation = BuildConfirmation("SCDOR", request);
        return new StatePaymentResult
        {
            Success = true,
            ConfirmationNumber = confirmation,
            RawResponse = "{\"portal\":\"SC DOR\",\"confirmation\":\"" + confirmation + "\",\"status\":\"Scheduled\"}"
        };
    }

    private static bool IsCredentialUsable(StatePortalCredentials c)
    {
        return !string.IsNullOrWhiteSpace(c.Username) && !string.IsNullOrWhiteSpace(c.Password);
    }

    private static string BuildConfirmation(string prefix, StatePaymentRequest request)
    {
        var seed = $"{prefix}|{request.StateCode}|{request.PaymentType}|{request.Amount:0.00}|{request.PaymentDate:yyyyMMdd}|{request.TaxPeriod}|{DateTime.UtcNow:O}";
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed)));
        // For example "SCDOR-<yyyyMMdd>-" followed by 10 uppercase hex characters.
        return $"{prefix}-{DateTime.UtcNow:yyyyMMdd}-{hash[..10]}";
    }
}

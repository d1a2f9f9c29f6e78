/*
 * Simulates scheduling a state tax payment for any state code given at construction, without
 * contacting a portal. SchedulePaymentAsync returns Simulate's result as a completed task.
 * Simulate fails on blank credentials or a non-positive amount and otherwise returns a scheduled
 * result with a hashed confirmation. Unlike the filing results, these payment results set no
 * Timestamp.
 */
using System.Security.Cryptography;
using System.Text;
using zendeDex.Models.StateTax;

namespace zendeDex.Services.StateTax;

public sealed class GenericStateTaxPaymentService : IStateTaxPaymentService
{
    public GenericStateTaxPaymentService(string stateCode)
    {
        // Trimmed and uppercased, so " va" becomes "VA"; a null code throws.
        StateCode = stateCode.Trim().ToUpperInvariant();
        PortalName = $"{StateCode} Revenue Portal";
    }

    public string StateCode { get; }
    public string PortalName { get; }

    public Task<StatePaymentResult> SchedulePaymentAsync(StatePaymentRequest request, StatePortalCredentials credentials)
    {
        return Task.FromResult(Simulate(request, credentials));
    }

    private StatePaymentResult Simulate(StatePaymentRequest request, StatePortalCredentials credentials)
    {
        if (string.IsNullOrWhiteSpace(credentials.Username) || string.IsNullOrWhiteSpace(credentials.Password))
        {
            return new StatePaymentResult
            {
                Success = false,
                ErrorMessage = $"Missing {StateCode} portal credentials.",
                RawResponse = "{\"error\":\"missing_credentials\"}"
            };
        }

        // Zero is rejected as well as negatives, e.g. an Amount of 0.00 fails.
        if (request.Amount <= 0)
        {
            return new StatePaymentResult
            {
                Success = false,
                ErrorMessage = "Payment amount must be greater than zero.",
                RawResponse = "{\"error\":\"amount_invalid\"}"
            };
        }

        var confirmation = BuildConfirmation(request);
        return new StatePaymentResult
        {
            Success = true,
            ConfirmationNumber = confirmation,
            RawResponse = $"{{\"portal\":\"{PortalName}\",\"state\":\"{StateCode}\",\"confirmation\":\"{confirmation}\",\"status\":\"Scheduled\"}}"
        };
    }

    private string BuildConfirmation(StatePaymentRequest request)
    {
        // The seed includes the payment date and the current UTC time to the tick, so identical
        // requests hash differently.
        var seed = $"{StateCode}|{request.PaymentType}|{request.Amount:0.00}|{request.PaymentDate:yyyyMMdd}|{request.TaxPeriod}|{DateTime.UtcNow:O}";
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed)));
        // Result looks like "<code>-PAY-<yyyyMMdd>-" followed by 10 uppercase hex characters.
        return $"{StateCode}-PAY-{DateTime.UtcNow:yyyyMMdd}-{hash[..10]}";
    }
}

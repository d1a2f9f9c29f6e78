/*
 * Simulates a state filing submission locally, with no network call in the code shown.
 * SubmitFilingAsync wraps the synchronous Simulate result in an already-completed task. Simulate
 * rejects blank credentials and any negative withholding, wage or employee-count value; otherwise
 * it returns a success with a generated confirmation. The confirmation comes from a SHA-256 hash
 * of the filing details plus the current UTC time, so repeating the same request normally yields a
 * different number.
 */
using System.Security.Cryptography;
using System.Text;
using zendeDex.Models.StateFiling;
using zendeDex.Models.StateTax;

namespace zendeDex.Services.StateFiling;

public sealed class GenericStateFilingService : IStateFilingService
{
    public GenericStateFilingService(string stateCode)
    {
        // Normalizes the code, so " ny " becomes "NY"; a null stateCode throws here.
        StateCode = stateCode.Trim().ToUpperInvariant();
        PortalName = $"{StateCode} Filing Portal";
    }

    public string StateCode { get; }
    public string PortalName { get; }

    public Task<StateFilingResult> SubmitFilingAsync(StateFilingRequest request, StatePortalCredentials credentials)
    {
        return Task.FromResult(Simulate(request, credentials));
    }

    private StateFilingResult Simulate(StateFilingRequest request, StatePortalCredentials credentials)
    {
        if (string.IsNullOrWhiteSpace(credentials.Username) || string.IsNullOrWhiteSpace(credentials.Password))
        {
            return new StateFilingResult
            {
                Success = false,
                Timestamp = DateTime.UtcNow,
                ErrorMessage = $"Missing {StateCode} filing credentials.",
                RawResponse = "{\"error\":\"missing_credentials\"}"
            };
        }

        // Zero values pass; only negatives are rejected.
        if (request.WithholdingAmount < 0 || request.WagesPaid < 0 || request.EmployeeCount < 0)
        {
            return new StateFilingResult
            {
                Success = false,
                Timestamp = DateTime.UtcNow,
                ErrorMessage = "Invalid filing values.",
                RawResponse = "{\"error\":\"invalid_values\"}"
            };
        }

        var confirmation = BuildConfirmation(request);
        // Doubled braces in the interpolated string emit literal JSON braces around the
        // interpolated fields.
        return new StateFilingResult
        {
            Success = true,
            ConfirmationNumber = confirmation,
            Timestamp = DateTime.UtcNow,
            RawResponse = $"{{\"portal\":\"{PortalName}\",\"state\":\"{StateCode}\",\"confirmation\":\"{confirmation}\",\"status\":\"Submitted\",\"filingType\":\"{request.FilingType}\"}}"
        };
    }

    private string BuildConfirmation(StateFilingRequest request)
    {
        // The round-trip "O" timestamp makes the seed, and so the hash, differ between calls.
        var seed = $"{StateCode}|{request.FilingType}|{request.Period}|{request.WithholdingAmount:0.00}|{request.WagesPaid:0.00}|{DateTime.UtcNow:O}";
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed)));
        // Produces "<code>-F-<yyyyMMdd>-" plus the first 10 of the 64 uppercase hex characters of
        // the hash.
        return $"{StateCode}-F-{DateTime.UtcNow:yyyyMMdd}-{hash[..10]}";
    }
}

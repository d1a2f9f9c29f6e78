/*
 * Simulates a filing to the NC DOR portal without any network call. It checks the credentials and
 * amounts, then returns a successful result with a generated confirmation number and a JSON-shaped
 * raw response. Failures come back as results with Success false, not as exceptions.
 */
using System.Security.Cryptography;
using System.Text;
using zendeDex.Models.StateFiling;
using zendeDex.Models.StateTax;

namespace zendeDex.Services.StateFiling;

public sealed class NcDorFilingService : IStateFilingService
{
    public string StateCode => "NC";
    public string PortalName => "NC DOR";

    public Task<StateFilingResult> SubmitFilingAsync(StateFilingRequest request, StatePortalCredentials credentials)
        => Task.FromResult(Simulate("NCDOR", request, credentials));

    private static StateFilingResult Simulate(string prefix, StateFilingRequest request, StatePortalCredentials credentials)
    {
        // Only the presence of a username and password is checked; their values are never verified
        // against anything.
        if (string.IsNullOrWhiteSpace(credentials.Username) || string.IsNullOrWhiteSpace(credentials.Password))
        {
            return new StateFilingResult
            {
                Success = false,
                Timestamp = DateTime.UtcNow,
                ErrorMessage = "Missing NC DOR credentials.",
                RawResponse = "{\"error\":\"missing_credentials\"}"
            };
        }

        // Unlike the SC and VA services, this one rejects a negative withholding amount, wage
        // total or employee count.
        if (request.WithholdingAmount < 0m || request.WagesPaid < 0m || request.EmployeeCount < 0)
        {
            return new StateFilingResult
            {
                Success = false,
                Timestamp = DateTime.UtcNow,
                ErrorMessage = "Invalid filing values.",
                RawResponse = "{\"error\":\"invalid_values\"}"
            };
        }

        var confirmation = BuildConfirmation(prefix, request);

        return new StateFilingResult
        {
            Success = true,
            ConfirmationNumber = confirmation,
            Timestamp = DateTime.UtcNow,
            RawResponse = $"{{\"portal\":\"NC DOR\",\"confirmation\":\"{confirmation}\",\"status\":\"Submitted\",\"filingType\":\"{request.FilingType}\"}}"
        };
    }

    private static string BuildConfirmation(string prefix, StateFilingRequest request)
    {
        // The seed includes the current UTC time in round-trip format, so two identical requests
        // still get different confirmation numbers.
        var seed = $"{prefix}|{request.StateCode}|{request.FilingType}|{request.Period}|{request.WithholdingAmount:0.00}|{request.WagesPaid:0.00}|{DateTime.UtcNow:O}";
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed)));
        // The result has the form NCDOR-F-<UTC yyyyMMdd>-<first 10 uppercase hex characters of the
        // hash>; the date is read from the clock again here.
        return $"{prefix}-F-{DateTime.UtcNow:yyyyMMdd}-{hash[..10]}";
    }
}

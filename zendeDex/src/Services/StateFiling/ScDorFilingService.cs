/*
 * Simulates an SC DOR filing locally. When a username and password are present, it returns success
 * with a generated confirmation number and a JSON-shaped raw response; otherwise it returns a
 * failed result. No amounts are checked, so negative values still succeed.
 */
using System.Security.Cryptography;
using System.Text;
using zendeDex.Models.StateFiling;
using zendeDex.Models.StateTax;

namespace zendeDex.Services.StateFiling;

public sealed class ScDorFilingService : IStateFilingService
{
    public string StateCode => "SC";
    public string PortalName => "SC DOR";

    public Task<StateFilingResult> SubmitFilingAsync(StateFilingRequest request, StatePortalCredentials credentials)
        => Task.FromResult(Simulate("SCDOR", request, credentials));

    private static StateFilingResult Simulate(string prefix, StateFilingRequest request, StatePortalCredentials credentials)
    {
        // A whitespace-only username or password counts as missing.
        if (string.IsNullOrWhiteSpace(credentials.Username) || string.IsNullOrWhiteSpace(credentials.Password))
        {
            return new StateFilingResult
            {
                Success = false,
                Timestamp = DateTime.UtcNow,
                ErrorMessage = "Missing SC DOR credentials.",
                RawResponse = "{\"error\":\"missing_credentials\"}"
            };
        }

        var confirmation = BuildConfirmation(prefix, request);

        return new StateFilingResult
        {
            Success = true,
            ConfirmationNumber = confirmation,
            Timestamp = DateTime.UtcNow,
            RawResponse = $"{{\"portal\":\"SC DOR\",\"confirmation\":\"{confirmation}\",\"status\":\"Submitted\",\"filingType\":\"{request.FilingType}\"}}"
        };
    }

    private static string BuildConfirmation(string prefix, StateFilingRequest request)
    {
        // Seeding with the current UTC time makes each confirmation distinct, even for repeated
        // identical requests.
        var seed = $"{prefix}|{request.StateCode}|{request.FilingType}|{request.Period}|{request.WithholdingAmount:0.00}|{request.WagesPaid:0.00}|{DateTime.UtcNow:O}";
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(seed)));
        // The result has the form SCDOR-F-<UTC yyyyMMdd>-<10 uppercase hex characters>.
        return $"{prefix}-F-{DateTime.UtcNow:yyyyMMdd}-{hash[..10]}";
    }
}

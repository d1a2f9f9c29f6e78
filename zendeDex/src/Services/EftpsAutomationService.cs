using zendeDex.Models.Eftps;

namespace zendeDex.Services;

/// <summary>
/// Checks EFTPS sign-in details and payment requests before they reach the EFTPS site (here
/// <see cref="EftpsPortalStandIn"/>), and reads back a payment's settlement status.
/// </summary>
public sealed class EftpsAutomationService : IEftpsAutomationService
{
    private string? _signedInEin;

    public Task<EftpsLoginResult> LoginAsync(EftpsCredentials creds)
    {
        var ein = Digits(creds?.EIN);
        if (ein.Length != 9)
            return Task.FromResult(Fail("Enter the company's 9-digit EIN for EFTPS."));

        // The EFTPS PIN is numeric and the Internet password at least 8 characters, the same
        // minimums the payroll preflight checks.
        var pin = creds!.EftpsPin?.Trim() ?? string.Empty;
        if (pin.Length < 4 || !pin.All(char.IsDigit))
            return Task.FromResult(Fail("Enter the EFTPS PIN (at least 4 digits)."));

        if ((creds.EftpsInternetPassword?.Trim().Length ?? 0) < 8)
            return Task.FromResult(Fail("Enter the EFTPS Internet password (at least 8 characters)."));

        if (!EftpsPortalStandIn.SignIn(ein))
            return Task.FromResult(Fail("EFTPS sign-in was refused."));

        _signedInEin = ein;
        return Task.FromResult(new EftpsLoginResult { Success = true, Message = "Signed in to EFTPS." });
    }

    public Task<EftpsPaymentResult> SchedulePaymentAsync(EftpsPaymentRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var ein = Digits(request.EIN);
        string? error = null;
        if (_signedInEin is null || _signedInEin != ein)
            error = "Sign in to EFTPS for this EIN before scheduling a payment.";
        else if (request.Amount <= 0)
            error = "Payment amount must be greater than zero.";
        else if (request.PaymentDate.Date < DateTime.Today)
            error = "The settlement date cannot be in the past.";
        else if (string.IsNullOrWhiteSpace(request.TaxPeriod))
            error = "Enter the tax period for this payment.";

        if (error is not null)
        {
            return Task.FromResult(new EftpsPaymentResult
            {
                Success = false,
                Status = EftpsPaymentStatus.Failed,
                Message = error,
                RawResponse = "{\"error\":\"request_invalid\"}"
            });
        }

        var amount = decimal.Round(request.Amount, 2, MidpointRounding.AwayFromZero);
        var number = EftpsPortalStandIn.Schedule(ein, amount, request.PaymentDate, request.TaxPeriod);
        return Task.FromResult(new EftpsPaymentResult
        {
            Success = true,
            Status = EftpsPaymentStatus.Scheduled,
            ConfirmationNumber = number,
            Message = $"EFTPS payment scheduled for {request.PaymentDate:d}. EFT acknowledgement number {number}.",
            RawResponse = $"{{\"eft\":\"{number}\",\"status\":\"Scheduled\",\"settlementDate\":\"{request.PaymentDate:yyyy-MM-dd}\",\"amount\":{amount}}}"
        });
    }

    /// <summary>
    /// A payment stays Scheduled until its settlement date, then reads Completed. Numbers EFTPS does
    /// not know, such as a blank one on a guided payment still to be finished, stay Scheduled.
    /// </summary>
    public Task<EftpsPaymentStatus> GetPaymentStatusAsync(string confirmationNumber)
    {
        var settlement = string.IsNullOrWhiteSpace(confirmationNumber)
            ? null
            : EftpsPortalStandIn.FindSettlementDate(confirmationNumber);
        return Task.FromResult(settlement is { } date && date <= DateTime.Today
            ? EftpsPaymentStatus.Completed
            : EftpsPaymentStatus.Scheduled);
    }

    private static EftpsLoginResult Fail(string message) => new() { Success = false, Message = message };

    private static string Digits(string? value) => new((value ?? string.Empty).Where(char.IsDigit).ToArray());
}

namespace zendeDex.Models.StateTax;

/// <summary>State revenue portal sign-in details, kept per company and state code.</summary>
public sealed class StatePortalCredentials
{
    public Guid CompanyId { get; set; }
    public string StateCode { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string AccountIdOrAccessCode { get; set; } = string.Empty;
    public DateTime LastUpdated { get; set; }
}

/// <summary>One state withholding or SUTA payment to schedule or record.</summary>
public sealed class StatePaymentRequest
{
    public Guid CompanyId { get; set; }
    public string StateCode { get; set; } = string.Empty;
    public StateTaxPaymentType PaymentType { get; set; }
    public decimal Amount { get; set; }
    public DateTime PaymentDate { get; set; }
    public string TaxPeriod { get; set; } = string.Empty;
    public string AccountIdOrRegistrationId { get; set; } = string.Empty;
}

public sealed class StatePaymentResult
{
    public bool Success { get; set; }
    public string? ConfirmationNumber { get; set; }
    public string Message { get; set; } = string.Empty;
    public string ErrorMessage { get; set; } = string.Empty;
    public string? RawResponse { get; set; }

    /// <summary>True when the payment still has to be finished on the state portal.</summary>
    public bool RequiresStatePortalCompletion { get; set; }
}

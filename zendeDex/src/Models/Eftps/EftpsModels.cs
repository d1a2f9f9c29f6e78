namespace zendeDex.Models.Eftps;

/// <summary>EFTPS sign-in details, kept per employer identification number.</summary>
public sealed class EftpsCredentials
{
    public string EIN { get; set; } = string.Empty;
    public string EftpsPin { get; set; } = string.Empty;
    public string EftpsInternetPassword { get; set; } = string.Empty;
    public DateTime LastUpdated { get; set; }
}

public sealed class EftpsLoginResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
}

/// <summary>One federal tax payment to schedule or record.</summary>
public sealed class EftpsPaymentRequest
{
    public EftpsPaymentType PaymentType { get; set; }
    public decimal Amount { get; set; }
    public DateTime PaymentDate { get; set; }
    public string TaxPeriod { get; set; } = string.Empty;
    public string EIN { get; set; } = string.Empty;
}

public sealed class EftpsPaymentResult
{
    public bool Success { get; set; }
    public EftpsPaymentStatus Status { get; set; }
    public string Message { get; set; } = string.Empty;
    public string ConfirmationNumber { get; set; } = string.Empty;
    public string RawResponse { get; set; } = string.Empty;

    /// <summary>True when the payment still has to be finished on the EFTPS site.</summary>
    public bool RequiresEftpsCompletion { get; set; }
}

public sealed class FederalTaxPaymentAutomationResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = string.Empty;
    public Guid? PaymentHistoryId { get; set; }
    public string? ConfirmationNumber { get; set; }
}

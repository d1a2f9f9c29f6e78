using System.ComponentModel.DataAnnotations.Schema;

namespace zendeDex.Models;

public class PaymentHistory
{
    public Guid Id { get; set; }
    public DateTime? AcknowledgedUtc { get; set; }
    public decimal Amount { get; set; }
    public bool AutoPayEnabled { get; set; }
    /// <summary>
    /// MaskedBankAccount shows "123456789" as "***6789"; a trimmed value of four characters or
    /// fewer, such as " 1234 ", shows in full as "1234".
    /// </summary>
    public string? BankAccount { get; set; }
    public string? CheckNumber { get; set; }
    public Guid CompanyId { get; set; }
    public string ConfirmationNumber { get; set; } = string.Empty;
    public DateTime DueDate { get; set; }
    public string EmployerName { get; set; } = string.Empty;
    /// <summary>
    /// ErrorCodesJson and ErrorMessagesJson hold JSON as text; both start as empty strings, not
    /// null.
    /// </summary>
    public string ErrorCodesJson { get; set; } = string.Empty;
    public string ErrorMessagesJson { get; set; } = string.Empty;
    public Guid? GlTransactionBatchId { get; set; }
    public bool IsPartial { get; set; }
    public PaymentJurisdictionType JurisdictionType { get; set; }
    public DateTime? LiabilityPeriodEnd { get; set; }
    public DateTime? LiabilityPeriodStart { get; set; }
    public string? Memo { get; set; }
    public PaymentMethod Method { get; set; }
    public DateTime PaymentDate { get; set; }
    public string PaymentType { get; set; } = string.Empty;
    public string PortalName { get; set; } = string.Empty;
    public string? RawResponse { get; set; }
    public string? ReconciliationCategory { get; set; }
    public decimal? RemainingBalanceAfterPayment { get; set; }
    public string? StateCode { get; set; }
    public PaymentScheduleStatus Status { get; set; }
    public string SubmittedByUser { get; set; } = string.Empty;
    public string SubmittedFromIp { get; set; } = string.Empty;
    public DateTime? SubmittedUtc { get; set; }
    public string TaxPeriod { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; }

    /// <summary>Last four characters of BankAccount behind "***"; null when no account is stored.</summary>
    [NotMapped]
    public string? MaskedBankAccount => string.IsNullOrWhiteSpace(BankAccount)
        ? null
        : BankAccount.Trim().Length <= 4 ? BankAccount.Trim() : $"***{BankAccount.Trim()[^4..]}";
}

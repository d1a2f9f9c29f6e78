using zendeDex.Models;

namespace zendeDex.Services.Compliance;

/// <summary>The columns of a payment history row that compliance scoring reads.</summary>
internal sealed class PaymentHistorySnapshot
{
    public PaymentJurisdictionType JurisdictionType { get; set; }
    public PaymentScheduleStatus Status { get; set; }
    public string? RawResponse { get; set; }
    public DateTime Timestamp { get; set; }
}

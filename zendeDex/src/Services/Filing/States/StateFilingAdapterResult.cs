/*
 * Outcome of a state adapter call: the newly stored submission's id, its Accepted or Rejected
 * status, and the raw response. PaymentConfirmation is filled only by payments.
 */
using zendeDex.Models.Provider;

namespace zendeDex.Services.Filing.States;

public sealed class StateFilingAdapterResult
{
    public Guid SubmissionId { get; init; }
    public ProviderSubmissionStatus Status { get; init; }
    public string? ConfirmationNumber { get; init; }
    public string RawResponse { get; init; } = string.Empty;
    public string? PaymentConfirmation { get; init; }
}

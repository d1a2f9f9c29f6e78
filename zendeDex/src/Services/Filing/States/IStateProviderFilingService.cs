/*
 * Per-state filing adapter contract. StateCode names the state an implementation serves, and three
 * submit methods send withholding, Suta and payment requests, each returning an adapter result.
 * Only the payment call takes an amount.
 */
namespace zendeDex.Services.Filing.States;

public interface IStateProviderFilingService
{
    string StateCode { get; }
    Task<StateFilingAdapterResult> SubmitWithholdingAsync(
        StateFilingAdapterRequest request,
        CancellationToken cancellationToken = default);

    Task<StateFilingAdapterResult> SubmitSutaAsync(
        StateFilingAdapterRequest request,
        CancellationToken cancellationToken = default);

    Task<StateFilingAdapterResult> SubmitPaymentAsync(
        StateFilingAdapterRequest request,
        decimal amount,
        CancellationToken cancellationToken = default);
}

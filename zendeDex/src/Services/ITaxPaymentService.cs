/*
 * Contract for paying federal and state payroll taxes and keeping payment history. Each side has a
 * schedule method, which takes credentials and a flag to save them, and a record-external method
 * for a payment made elsewhere. The record-external method takes that payment's confirmation
 * number and an optional scheduled payment id. Both kinds return the provider result paired with a
 * history row.
 */
using zendeDex.Models;
using zendeDex.Models.Eftps;
using zendeDex.Models.StateTax;

namespace zendeDex.Services;

public interface ITaxPaymentService
{
    /// <summary>
    /// The payment method defaults to Electronic; check number, bank account and memo are optional.
    /// </summary>
    Task<(EftpsPaymentResult Result, PaymentHistory History)> SchedulePaymentAsync(
        Guid companyId,
        EftpsPaymentRequest request,
        EftpsCredentials credentials,
        bool saveCredentials,
        PaymentMethod paymentMethod = PaymentMethod.Electronic,
        string? checkNumber = null,
        string? bankAccount = null,
        string? memo = null,
        CancellationToken cancellationToken = default);

    Task<(EftpsPaymentResult Result, PaymentHistory History)> RecordExternalEftpsPaymentAsync(
        Guid companyId,
        EftpsPaymentRequest request,
        string eftpsConfirmationNumber,
        Guid? scheduledPaymentId = null,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<PaymentHistory>> GetPaymentHistoryAsync(Guid companyId, CancellationToken cancellationToken = default);
    Task<PaymentHistory> RefreshPaymentStatusAsync(Guid companyId, Guid paymentHistoryId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Federal credentials are looked up by EIN alone, while state credentials take a company id
    /// and a state code.
    /// </summary>
    Task<EftpsCredentials?> LoadCredentialsAsync(string ein, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the federal methods, the state methods take no separate company id argument.
    /// </summary>
    Task<(StatePaymentResult Result, PaymentHistory History)> ScheduleStatePaymentAsync(
        StatePaymentRequest request,
        StatePortalCredentials credentials,
        bool saveCredentials,
        PaymentMethod paymentMethod = PaymentMethod.Electronic,
        string? checkNumber = null,
        string? bankAccount = null,
        string? memo = null,
        CancellationToken cancellationToken = default);

    Task<(StatePaymentResult Result, PaymentHistory History)> RecordExternalStatePaymentAsync(
        StatePaymentRequest request,
        string portalConfirmationNumber,
        Guid? scheduledPaymentId = null,
        CancellationToken cancellationToken = default);

    Task<StatePortalCredentials?> LoadStateCredentialsAsync(Guid companyId, string stateCode, CancellationToken cancellationToken = default);
}

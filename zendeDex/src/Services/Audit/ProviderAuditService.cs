/*
 * Records filing, payment, tax-rule, liability and ACH events as audit rows through the provider
 * repository and reads them back. Each Record method chooses a fixed event type, an entity type
 * taken from its argument, an optional entity id and a small anonymous detail object. It passes
 * these to AppendAsync, which serializes the detail to JSON, adds a new id and the current UTC
 * time, and appends the row. ListAsync goes straight to the repository with an optional since-time
 * filter.
 */
using System.Text.Json;
using zendeDex.Models.Provider;
using zendeDex.Services.Provider;

namespace zendeDex.Services.Audit;

/// <summary>E-file / ACH / rule-change audit trail (append-only).</summary>
public sealed class ProviderAuditService
{
    private readonly IProviderPlatformRepository _repository;

    public ProviderAuditService(IProviderPlatformRepository repository)
        => _repository = repository;

    /// <summary>
    /// The form type's string form becomes the entity type, and the submission's status and period
    /// go into the detail JSON.
    /// </summary>
    public Task RecordFilingAsync(
        Guid companyId,
        ProviderFilingSubmission submission,
        string action,
        CancellationToken cancellationToken = default)
        => AppendAsync(companyId, "Filing", submission.FormType.ToString(), submission.Id, new
        {
            action,
            status = submission.Status,
            period = submission.Period
        }, cancellationToken);

    /// <summary>
    /// entityId may be null and is passed on unchanged, so a payment event can carry no entity
    /// link.
    /// </summary>
    public Task RecordPaymentAsync(
        Guid companyId,
        Guid? entityId,
        string paymentType,
        decimal amount,
        string action,
        CancellationToken cancellationToken = default)
        => AppendAsync(companyId, "Payment", paymentType, entityId, new
        {
            action,
            amount
        }, cancellationToken);

    /// <summary>
    /// The jurisdiction code serves as the entity type. The projected members keep their names,
    /// VersionKey and ChangeSummary, as JSON keys, unlike the lowercase keys used by the other
    /// methods.
    /// </summary>
    public Task RecordRuleChangeAsync(
        Guid companyId,
        ProviderTaxRuleVersionAudit audit,
        CancellationToken cancellationToken = default)
        => AppendAsync(companyId, "TaxRule", audit.JurisdictionCode, audit.Id, new
        {
            audit.VersionKey,
            audit.ChangeSummary
        }, cancellationToken);

    public Task RecordLiabilityUpdateAsync(
        Guid companyId,
        Guid liabilityId,
        string liabilityType,
        decimal amount,
        CancellationToken cancellationToken = default)
        => AppendAsync(companyId, "Liability", liabilityType, liabilityId, new
        {
            amount
        }, cancellationToken);

    /// <summary>
    /// The transfer direction's string form becomes the entity type, so inbound and outbound
    /// transfers are told apart by EntityType.
    /// </summary>
    public Task RecordAchTransferAsync(
        Guid companyId,
        AchProviderTransfer transfer,
        string action,
        CancellationToken cancellationToken = default)
        => AppendAsync(companyId, "ACH", transfer.Direction.ToString(), transfer.Id, new
        {
            action,
            transfer.Amount,
            transfer.Status
        }, cancellationToken);

    public Task<IReadOnlyList<ProviderAuditEvent>> ListAsync(
        Guid companyId,
        DateTime? sinceUtc,
        CancellationToken cancellationToken = default)
        => _repository.ListAuditEventsAsync(companyId, sinceUtc, cancellationToken);

    /// <summary>
    /// detail is typed as object, so System.Text.Json serializes it by its runtime type, which puts
    /// every anonymous-object property into DetailJson. OccurredAtUtc is the time of this call, not
    /// of the business event.
    /// </summary>
    private async Task AppendAsync(
        Guid companyId,
        string eventType,
        string entityType,
        Guid? entityId,
        object detail,
        CancellationToken cancellationToken)
    {
        await _repository.AppendAuditEventAsync(
            companyId,
            new ProviderAuditEvent
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EventType = eventType,
                EntityType = entityType,
                EntityId = entityId,
                DetailJson = JsonSerializer.Serialize(detail),
                OccurredAtUtc = DateTime.UtcNow
            },
            cancellationToken);
    }
}

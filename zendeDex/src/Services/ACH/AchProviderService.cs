using zendeDex.Models.Provider;
using zendeDex.Services.Audit;
using zendeDex.Services.Provider;
using zendeDex.Services.Security;

namespace zendeDex.Services.ACH;

/// <summary>
/// Creates provider ACH transfers and keeps a row and an audit event for each. A payroll runs as
/// one employer debit for the total into the provider settlement source (when one is saved) and one
/// credit per employee from there (or straight from the employer source). Without saved Dwolla
/// credentials the rows get local stub transfer ids.
/// </summary>
public sealed class AchProviderService
{
    private readonly IProviderPlatformRepository _repository;
    private readonly AchCutoffService _cutoff;
    private readonly ProviderAuditService _auditService;
    private readonly ProviderPlatformOptions _options;
    private readonly IDwollaAchClient _client;
    private readonly CredentialVaultService? _credentialVault;

    public AchProviderService(
        IProviderPlatformRepository repository,
        AchCutoffService cutoff,
        ProviderAuditService auditService,
        ProviderPlatformOptions options,
        IDwollaAchClient client,
        CredentialVaultService? credentialVault)
    {
        _repository = repository;
        _cutoff = cutoff;
        _auditService = auditService;
        _options = options;
        _client = client;
        _credentialVault = credentialVault;
    }

    /// <summary>Returns the employer debit transfer.</summary>
    public async Task<AchTransferResult> RunEmployerToEmployeeFlowAsync(
        Guid companyId,
        Guid payrollBatchId,
        IReadOnlyList<(Guid EmployeeId, decimal NetPay, string FundingSourceId)> employees,
        string employerFundingSourceId,
        CancellationToken cancellationToken = default)
    {
        var credentials = _credentialVault is null
            ? null
            : await DwollaApi.LoadCredentialsAsync(_credentialVault, companyId, cancellationToken).ConfigureAwait(false);
        var secret = string.IsNullOrWhiteSpace(credentials?.DwollaSecretEncrypted)
            ? string.Empty
            : _credentialVault!.DecryptSecret(credentials.DwollaSecretEncrypted);
        var live = _client.IsConfigured && _options.IsDwollaConfigured(credentials?.DwollaKey, secret);
        var settlement = credentials?.ProviderSettlementFundingSourceId?.Trim();

        var debitRequest = new AchTransferRequest
        {
            CompanyId = companyId,
            PayrollBatchId = payrollBatchId,
            EmployerFundingSourceId = employerFundingSourceId,
            DestinationFundingSourceId = settlement ?? string.Empty,
            Direction = AchTransferDirection.EmployerDebit,
            Amount = employees.Sum(x => x.NetPay)
        };
        // A debit that is not sent (no settlement source) is recorded once the first credit has gone
        // out, so a submit refused before any money moved (a wrong secret) leaves the batch open.
        var sendDebit = live && !string.IsNullOrWhiteSpace(settlement);
        var debit = sendDebit ? await CreateTransferAsync(debitRequest, true, cancellationToken).ConfigureAwait(false) : null;

        var creditSource = string.IsNullOrWhiteSpace(settlement) ? employerFundingSourceId : settlement;
        foreach (var (employeeId, netPay, fundingSourceId) in employees)
        {
            await CreateTransferAsync(new AchTransferRequest
            {
                CompanyId = companyId,
                PayrollBatchId = payrollBatchId,
                EmployeeId = employeeId,
                EmployerFundingSourceId = creditSource,
                DestinationFundingSourceId = fundingSourceId,
                Direction = AchTransferDirection.EmployeeCredit,
                Amount = netPay
            }, live, cancellationToken).ConfigureAwait(false);
            debit ??= await CreateTransferAsync(debitRequest, false, cancellationToken).ConfigureAwait(false);
        }

        return debit ?? await CreateTransferAsync(debitRequest, false, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends the transfer to the provider when <paramref name="sendToProvider"/> is set, else records
    /// it with a local stub id (an employer debit with no settlement source is never sent).
    /// </summary>
    private async Task<AchTransferResult> CreateTransferAsync(
        AchTransferRequest request,
        bool sendToProvider,
        CancellationToken cancellationToken)
    {
        var now = DateTime.UtcNow;
        var providerTransferId = sendToProvider
            ? await _client.CreateTransferAsync(new DwollaTransferRequest
            {
                CompanyId = request.CompanyId,
                SourceFundingSourceId = request.EmployerFundingSourceId,
                DestinationFundingSourceId = request.DestinationFundingSourceId,
                Amount = request.Amount,
                CorrelationId = request.PayrollBatchId?.ToString("N")
            }, cancellationToken).ConfigureAwait(false)
            : $"stub-{Guid.NewGuid():N}";

        var transfer = new AchProviderTransfer
        {
            Id = Guid.NewGuid(),
            CompanyId = request.CompanyId,
            PayrollBatchId = request.PayrollBatchId,
            EmployeeId = request.EmployeeId,
            Direction = request.IsPrenote ? AchTransferDirection.Prenote : request.Direction,
            Amount = request.Amount,
            ProviderName = sendToProvider ? _options.AchProvider.ToString() : "Stub",
            ProviderTransferId = providerTransferId,
            Status = AchTransferStatus.Pending,
            CreatedAtUtc = now,
            SubmittedAtUtc = now,
            ScheduledForUtc = _cutoff.ResolveNextSettlementUtc(now)
        };
        await _repository.SaveAchTransferAsync(request.CompanyId, transfer, cancellationToken).ConfigureAwait(false);
        await _auditService.RecordAchTransferAsync(request.CompanyId, transfer, "Submitted", cancellationToken).ConfigureAwait(false);

        return new AchTransferResult
        {
            TransferId = transfer.Id,
            Status = transfer.Status,
            ProviderTransferId = transfer.ProviderTransferId
        };
    }
}

using zendeDex.Models.DirectDeposit;
using zendeDex.Models.Provider;
using zendeDex.Services.Security;

namespace zendeDex.Services.ACH;

/// <summary>
/// Creates, in the Dwolla sandbox, a receive-only customer for an employee and a bank funding
/// source from the employee's approved direct-deposit account.
/// </summary>
public sealed class DwollaSandboxProvisioningService
{
    private readonly ProviderPlatformOptions _options;
    private readonly CredentialVaultService? _credentialVault;
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(60) };

    public DwollaSandboxProvisioningService(ProviderPlatformOptions options, CredentialVaultService? credentialVault)
    {
        _options = options;
        _credentialVault = credentialVault;
    }

    public async Task<DwollaFundingSourceProvisionResult> ProvisionFundingSourceAsync(
        Guid companyId,
        Guid employeeId,
        Guid directDepositAccountId,
        string firstName,
        string lastName,
        string email,
        DirectDepositAccount account,
        CancellationToken cancellationToken = default)
    {
        // Throws before any Dwolla call when no vault was supplied.
        var vault = _credentialVault
            ?? throw new InvalidOperationException("Credential vault is required for Dwolla provisioning.");
        var api = await DwollaApi.ConnectAsync(_httpClient, _options, vault, companyId, cancellationToken).ConfigureAwait(false);

        // The customer is created first. If the funding-source post then fails, the customer stays
        // at Dwolla and its id is not returned.
        var customerId = await api.PostAsync("customers", new
        {
            firstName,
            lastName,
            email,
            type = "receive-only",
            correlationId = employeeId.ToString("N")
        }, cancellationToken).ConfigureAwait(false);

        // Any account type other than Savings is sent as checking. The name ends with the account
        // id, so each account's source gets a distinct name.
        var fundingSourceId = await api.PostAsync($"customers/{customerId}/funding-sources", new
        {
            routingNumber = account.RoutingNumberEncrypted,
            accountNumber = account.AccountNumberEncrypted,
            bankAccountType = account.AccountType == DirectDepositAccountType.Savings ? "savings" : "checking",
            name = $"{firstName} {lastName} {directDepositAccountId:N}"
        }, cancellationToken).ConfigureAwait(false);

        return new DwollaFundingSourceProvisionResult
        {
            CustomerId = customerId,
            FundingSourceId = fundingSourceId
        };
    }
}

public sealed class DwollaFundingSourceProvisionResult
{
    public string CustomerId { get; init; } = string.Empty;
    public string FundingSourceId { get; init; } = string.Empty;
}

/*
 * Declares the ACH provider choices and the Dwolla client contract. A caller can check
 * IsConfigured before CreateTransferAsync, which takes one request naming the company, source and
 * destination funding sources, amount and an optional correlation id, and returns a string.
 */
namespace zendeDex.Services.ACH;

public enum AchProviderKind
{
    Dwolla,
    StripeTreasury,
    BankAchApi
}

public interface IDwollaAchClient
{
    bool IsConfigured { get; }
    Task<string> CreateTransferAsync(DwollaTransferRequest request, CancellationToken cancellationToken = default);
}

/// <summary>One Dwolla transfer between two funding sources; the company selects the stored credentials.</summary>
public sealed class DwollaTransferRequest
{
    public Guid CompanyId { get; init; }
    public string SourceFundingSourceId { get; init; } = string.Empty;
    public string DestinationFundingSourceId { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public string? CorrelationId { get; init; }
}

namespace zendeDex.Services.ACH;

public enum AchProviderKind
{
    Dwolla,
    StripeTreasury,
    BankAchApi
}

/// <summary>
/// Dwolla ACH client; callers should check IsConfigured before creating transfers.
/// </summary>
public interface IDwollaAchClient
{
    bool IsConfigured { get; }
    /// <summary>
    /// Returns a string identifier for the created transfer.
    /// </summary>
    Task<string> CreateTransferAsync(DwollaTransferRequest request, CancellationToken cancellationToken = default);
}

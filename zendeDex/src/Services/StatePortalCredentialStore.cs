using zendeDex.Models.StateTax;

namespace zendeDex.Services;

/// <summary>
/// Keeps state portal credentials on this machine, one set per company and state code.
/// </summary>
public sealed class StatePortalCredentialStore : IStatePortalCredentialStore
{
    /// <summary>
    /// The field is static, so every instance shares one file.
    /// </summary>
    private static readonly ProtectedCredentialFile<StatePortalCredentials> Entries = new("state_portal_credentials.bin");

    public Task SaveAsync(StatePortalCredentials credentials, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(credentials);
        if (string.IsNullOrWhiteSpace(credentials.StateCode))
            throw new ArgumentException("State portal credentials need a state code.", nameof(credentials));

        // This changes the caller's object. Its code is normalized and LastUpdated is set before
        // saving.
        credentials.StateCode = credentials.StateCode.Trim().ToUpperInvariant();
        credentials.LastUpdated = DateTime.UtcNow;
        return Entries.SaveAsync(Key(credentials.CompanyId, credentials.StateCode), credentials, cancellationToken);
    }

    public Task<StatePortalCredentials?> LoadAsync(Guid companyId, string stateCode, CancellationToken cancellationToken = default)
        => string.IsNullOrWhiteSpace(stateCode)
            ? Task.FromResult<StatePortalCredentials?>(null)
            : Entries.LoadAsync(Key(companyId, stateCode), cancellationToken);

    /// <summary>
    /// For example, a company id in "N" form followed by ":NC". " nc" and "NC" map to the same key.
    /// A blank code never reaches here on load, which returns null first.
    /// </summary>
    private static string Key(Guid companyId, string stateCode) => $"{companyId:N}:{stateCode.Trim().ToUpperInvariant()}";
}

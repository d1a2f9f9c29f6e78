/*
 * Keeps state portal credentials for each company and state code.
 */
using zendeDex.Models.StateTax;

namespace zendeDex.Services;

public interface IStatePortalCredentialStore
{
    Task SaveAsync(StatePortalCredentials credentials, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns null when nothing is saved for that company and state.
    /// </summary>
    Task<StatePortalCredentials?> LoadAsync(Guid companyId, string stateCode, CancellationToken cancellationToken = default);
}

using zendeDex.Models;

namespace zendeDex.Services;

/// <summary>
/// Finds local payroll companies already present on this device, even if they are not
/// attached to the signed-in account.
/// </summary>
public interface ILocalCompanyDiscoveryService
{
    /// <summary>
    /// currentStoreId identifies the store in use, so companies not attached to the account can be
    /// told apart.
    /// </summary>
    Task<IReadOnlyList<LocalCompanyCandidate>> ScanAsync(string currentStoreId, CancellationToken cancellationToken = default);
}

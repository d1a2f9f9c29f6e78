using zendeDex.Models.Eftps;

namespace zendeDex.Services;

/// <summary>
/// Credentials are looked up by EIN, so one set is kept per employer identification number.
/// </summary>
public interface IEftpsCredentialStore
{
    /// <summary>Stores username + password.</summary>
    Task SaveAsync(EftpsCredentials credentials, CancellationToken cancellationToken = default);

    /// <summary>Loads credentials for the given EIN; returns null if not found.</summary>
    Task<EftpsCredentials?> LoadAsync(string ein, CancellationToken cancellationToken = default);
}

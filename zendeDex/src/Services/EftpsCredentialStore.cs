using zendeDex.Models.Eftps;

namespace zendeDex.Services;

/// <summary>
/// Keeps EFTPS credentials on this machine, one set per EIN. The EIN is keyed by its digits, so
/// "12-3456789" and "123456789" find the same entry.
/// </summary>
public sealed class EftpsCredentialStore : IEftpsCredentialStore
{
    private static readonly ProtectedCredentialFile<EftpsCredentials> Entries = new("eftps_credentials.bin");

    public Task SaveAsync(EftpsCredentials credentials, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(credentials);
        var key = Key(credentials.EIN);
        if (key.Length == 0)
            throw new ArgumentException("EFTPS credentials need the company EIN.", nameof(credentials));

        credentials.LastUpdated = DateTime.UtcNow;
        return Entries.SaveAsync(key, credentials, cancellationToken);
    }

    public Task<EftpsCredentials?> LoadAsync(string ein, CancellationToken cancellationToken = default)
    {
        var key = Key(ein);
        return key.Length == 0 ? Task.FromResult<EftpsCredentials?>(null) : Entries.LoadAsync(key, cancellationToken);
    }

    private static string Key(string? ein) => new((ein ?? string.Empty).Where(char.IsDigit).ToArray());
}

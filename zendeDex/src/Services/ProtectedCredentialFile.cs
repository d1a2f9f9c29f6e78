using System.Text;
using System.Text.Json;
using zendeDex.Services.Security;

namespace zendeDex.Services;

/// <summary>
/// A keyed set of credentials kept in one file beside the other local secrets, encrypted with
/// <see cref="SecretProtector"/>. Used by the EFTPS and state portal credential stores.
/// </summary>
internal sealed class ProtectedCredentialFile<T>
{
    private readonly string _fileName;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public ProtectedCredentialFile(string fileName) => _fileName = fileName;

    private string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "zendeDex", "Security", _fileName);

    public async Task<T?> LoadAsync(string key, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var all = await ReadAllAsync(cancellationToken);
            return all.TryGetValue(key, out var value) ? value : default;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task SaveAsync(string key, T value, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var all = await ReadAllAsync(cancellationToken);
            all[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            var plain = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(all));
            await File.WriteAllBytesAsync(FilePath, SecretProtector.Protect(plain), cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task<Dictionary<string, T>> ReadAllAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(FilePath))
            return new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        var plain = SecretProtector.Unprotect(await File.ReadAllBytesAsync(FilePath, cancellationToken));
        var stored = JsonSerializer.Deserialize<Dictionary<string, T>>(plain);
        return new Dictionary<string, T>(stored ?? new Dictionary<string, T>(), StringComparer.OrdinalIgnoreCase);
    }
}

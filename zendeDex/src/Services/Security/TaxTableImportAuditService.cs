using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using zendeDex.Models.Tax;

namespace zendeDex.Services.Security;

/// <summary>
/// Append-only log of tax-table imports (Documents/zendeDex/Audit/tax-table-imports.jsonl), one
/// signed envelope a line. The signature is an HMAC-SHA256 of the entry's JSON under a local key
/// kept protected by SecretProtector, so an edited line no longer verifies.
/// </summary>
public class TaxTableImportAuditService
{
    private static readonly SemaphoreSlim Gate = new(1, 1);

    public async Task WriteAsync(TaxTableImportAuditEntry entry, CancellationToken cancellationToken = default)
    {
        // Only the entry is signed, serialized with default options. Verification serializes it
        // again, so renaming or reordering entry properties breaks every older signature.
        var envelope = new TaxTableImportAuditEnvelope
        {
            Entry = entry,
            Signature = Sign(JsonSerializer.Serialize(entry))
        };
        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await File.AppendAllTextAsync(
                LogPath,
                JsonSerializer.Serialize(envelope) + Environment.NewLine,
                cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>Newest first; unreadable lines are skipped.</summary>
    public async Task<List<TaxTableImportAuditEnvelope>> ReadRecentAsync(int maxCount, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(LogPath))
            return [];

        var lines = await File.ReadAllLinesAsync(LogPath, cancellationToken).ConfigureAwait(false);
        var result = new List<TaxTableImportAuditEnvelope>();
        // The file is read from the end and reading stops at maxCount. A maxCount of zero or less
        // gives an empty list. A line whose Entry is null is skipped.
        for (var i = lines.Length - 1; i >= 0 && result.Count < maxCount; i--)
        {
            if (string.IsNullOrWhiteSpace(lines[i]))
                continue;
            try
            {
                var envelope = JsonSerializer.Deserialize<TaxTableImportAuditEnvelope>(lines[i]);
                if (envelope?.Entry is not null)
                    result.Add(envelope);
            }
            catch (JsonException)
            {
            }
        }

        return result;
    }

    public Task<bool> VerifyEnvelopeAsync(TaxTableImportAuditEnvelope envelope)
    {
        if (envelope?.Entry is null || string.IsNullOrWhiteSpace(envelope.Signature))
            return Task.FromResult(false);

        // Expected uses the current key. If the key file was replaced, every earlier line fails
        // verification.
        var expected = Convert.FromHexString(Sign(JsonSerializer.Serialize(envelope.Entry)));
        byte[] actual;
        try
        {
            actual = Convert.FromHexString(envelope.Signature);
        }
        catch (FormatException)
        {
            return Task.FromResult(false);
        }

        // FixedTimeEquals returns false when the lengths differ, so a truncated signature fails.
        return Task.FromResult(CryptographicOperations.FixedTimeEquals(expected, actual));
    }

    private static string AuditFolder
    {
        get
        {
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "zendeDex",
                "Audit");
            // Reading the path creates the folder, even for ReadRecentAsync.
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    private static string LogPath => Path.Combine(AuditFolder, "tax-table-imports.jsonl");

    /// <summary>
    /// The key is read from disk on every call.
    /// </summary>
    private static string Sign(string payload) =>
        Convert.ToHexString(HMACSHA256.HashData(LoadOrCreateKey(), Encoding.UTF8.GetBytes(payload)));

    /// <summary>
    /// The key is 32 random bytes, protected without entropy. Deleting this file makes a new key
    /// and invalidates every logged signature.
    /// </summary>
    private static byte[] LoadOrCreateKey()
    {
        var path = Path.Combine(AuditFolder, "tax-table-imports.key");
        if (File.Exists(path))
            return SecretProtector.Unprotect(File.ReadAllBytes(path));

        var key = RandomNumberGenerator.GetBytes(32);
        File.WriteAllBytes(path, SecretProtector.Protect(key));
        return key;
    }
}

public class TaxTableImportAuditEnvelope
{
    public TaxTableImportAuditEntry Entry { get; set; } = new();
    public string Signature { get; set; } = string.Empty;
}

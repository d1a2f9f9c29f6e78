/*
 * Encrypts and decrypts backup files with a passcode. Each file holds the six Magic bytes, a
 * 16-byte random salt, a 16-byte random IV, and then AES-256-CBC ciphertext with PKCS7 padding.
 * The key comes from PBKDF2 over the passcode and that salt, so the same passcode yields a
 * different key and ciphertext for every file. Decryption reads the same header back and rebuilds
 * the key the same way.
 */
using System.Security.Cryptography;
using System.Text;

namespace zendeDex.Services.Backup;

internal static class BackupCrypto
{
    private static readonly byte[] Magic = Encoding.ASCII.GetBytes("IQPBK1");

    public static async Task EncryptFileAsync(string inputPath, string outputPath, string passcode, CancellationToken cancellationToken = default)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        var iv = RandomNumberGenerator.GetBytes(16);
        var key = DeriveKey(passcode, salt);

        await using FileStream input = File.OpenRead(inputPath);
        await using FileStream output = File.Create(outputPath);
        await output.WriteAsync(Magic, cancellationToken);
        await output.WriteAsync(salt, cancellationToken);
        await output.WriteAsync(iv, cancellationToken);

        using var aes = Aes.Create();
        aes.KeySize = 256;
        aes.Key = key;
        aes.IV = iv;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;

        await using var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write);
        await input.CopyToAsync(crypto, cancellationToken);
        // Writes the final padded block so the ciphertext ends on a whole block before the streams
        // are disposed.
        crypto.FlushFinalBlock();
    }

    public static async Task DecryptFileAsync(string inputPath, string outputPath, string passcode, CancellationToken cancellationToken = default)
    {
        await using FileStream input = File.OpenRead(inputPath);
        var header = new byte[Magic.Length];
        // The header checks catch only non-backup or truncated files. A wrong passcode shows up
        // later as a cipher stream error, by which point the output file has already been created.
        if (await input.ReadAsync(header, cancellationToken) != Magic.Length || !header.AsSpan().SequenceEqual(Magic))
        {
            throw new InvalidDataException("Invalid backup file format.");
        }

        var salt = new byte[16];
        var iv = new byte[16];
        if (await input.ReadAsync(salt, cancellationToken) != salt.Length ||
            await input.ReadAsync(iv, cancellationToken) != iv.Length)
        {
            throw new InvalidDataException("Corrupt backup header.");
        }

        var key = DeriveKey(passcode, salt);

        using var aes = Aes.Create();
        aes.KeySize = 256;
        aes.Key = key;
        aes.IV = iv;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        await using FileStream output = File.Create(outputPath);
        await using var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read);
        await crypto.CopyToAsync(output, cancellationToken);
    }

    /// <summary>
    /// Runs 120,000 iterations of HMAC-SHA256 and yields 32 bytes, which fill the 256-bit AES key.
    /// </summary>
    private static byte[] DeriveKey(string passcode, byte[] salt)
        => Rfc2898DeriveBytes.Pbkdf2(passcode, salt, 120_000, HashAlgorithmName.SHA256, 32);
}

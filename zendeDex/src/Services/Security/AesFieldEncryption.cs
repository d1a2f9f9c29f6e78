/*
 * Encrypts and decrypts single string fields with AES-256-CBC. The output packs a random salt, a
 * random IV and the ciphertext into one colon-separated Base64 string. Each call derives its key
 * with PBKDF2 from that per-value salt and a secret built from the runtime environment. Decrypt
 * parses the same format and returns an empty string instead of throwing on any bad input.
 */
using System.Security.Cryptography;
using System.Text;

namespace zendeDex.Services.Security;

public static class AesFieldEncryption
{
    /// <summary>
    /// HMAC key used by GetMachineSecret; changing it changes every derived key and leaves existing
    /// values undecryptable.
    /// </summary>
    private static readonly byte[] MasterEntropy = Encoding.UTF8.GetBytes("zendeDex-DirectDeposit-v1");

    public static string Encrypt(string? plainText)
    {
        // Null, empty and whitespace-only input all give an empty string rather than a ciphertext.
        if (string.IsNullOrWhiteSpace(plainText))
        {
            return string.Empty;
        }

        // A fresh 16-byte salt and IV on every call means encrypting the same text twice gives
        // different outputs.
        var salt = RandomNumberGenerator.GetBytes(16);
        var iv = RandomNumberGenerator.GetBytes(16);
        var key = DeriveKey(salt);

        using var aes = Aes.Create();
        aes.KeySize = 256;
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        aes.Key = key;
        aes.IV = iv;

        using var encryptor = aes.CreateEncryptor();
        var plainBytes = Encoding.UTF8.GetBytes(plainText);
        var cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

        // Base64 never contains ':', so Decrypt can split the three parts unambiguously.
        return $"{Convert.ToBase64String(salt)}:{Convert.ToBase64String(iv)}:{Convert.ToBase64String(cipherBytes)}";
    }

    public static string Decrypt(string? encryptedValue)
    {
        if (string.IsNullOrWhiteSpace(encryptedValue))
        {
            return string.Empty;
        }

        try
        {
            var parts = encryptedValue.Split(':');
            // A missing part or an extra colon returns empty before any Base64 decoding is
            // attempted.
            if (parts.Length != 3)
            {
                return string.Empty;
            }

            var salt = Convert.FromBase64String(parts[0]);
            var iv = Convert.FromBase64String(parts[1]);
            var cipher = Convert.FromBase64String(parts[2]);
            var key = DeriveKey(salt);

            using var aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = iv;

            using var decryptor = aes.CreateDecryptor();
            var plainBytes = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
            return Encoding.UTF8.GetString(plainBytes);
        }
        catch
        {
            // Bad Base64, a wrong IV length or a padding failure from a mismatched key all end
            // here as an empty string.
            return string.Empty;
        }
    }

    private static byte[] DeriveKey(byte[] salt)
    {
        // The 120,000 PBKDF2-SHA256 iterations make each Encrypt and Decrypt call costly; the 32
        // bytes taken match the 256-bit key size.
        using var rfc = new Rfc2898DeriveBytes(GetMachineSecret(), salt, 120_000, HashAlgorithmName.SHA256);
        return rfc.GetBytes(32);
    }

    private static byte[] GetMachineSecret()
    {
        // A change in user name, machine name or OS version string changes this secret, so values
        // encrypted before the change stop decrypting.
        var raw = $"{Environment.UserName}|{Environment.MachineName}|{Environment.OSVersion.VersionString}";
        return HMACSHA256.HashData(MasterEntropy, Encoding.UTF8.GetBytes(raw));
    }
}

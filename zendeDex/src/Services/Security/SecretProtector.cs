/*
 * Encrypts and decrypts byte arrays with AES under a single key computed once per process. The key
 * comes from a fixed string, so every run produces the same key. Protect returns the IV followed
 * by the ciphertext, and Unprotect splits that layout back apart. Optional entropy is appended to
 * the plaintext before encryption. After decryption it must match the tail exactly, and it is then
 * stripped off.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace zendeDex.Services.Security;

/// <summary>
/// Mac-friendly replacement for Windows DPAPI-based protection.
///
/// Important: This does not depend on Windows and it does not use DPAPI.
/// It protects local secret blobs with an app derived local key and a random IV.
/// </summary>
public static class SecretProtector
{
    /// <summary>
    /// Computed in the static initializer before first use. SHA-256 yields 32 bytes, which AES
    /// takes as a 256-bit key.
    /// </summary>
    private static readonly byte[] MacKey = DeriveMacKey();

    public static byte[] Protect(
        byte[] userData,
        byte[]? optionalEntropy = null,
        DataProtectionScope scope = DataProtectionScope.CurrentUser)
    {
        ArgumentNullException.ThrowIfNull(userData);
        return ProtectWithLocalKey(userData, optionalEntropy);
    }

    public static byte[] Unprotect(
        byte[] encryptedData,
        byte[]? optionalEntropy = null,
        DataProtectionScope scope = DataProtectionScope.CurrentUser)
    {
        ArgumentNullException.ThrowIfNull(encryptedData);
        return UnprotectWithLocalKey(encryptedData, optionalEntropy);
    }

    private static byte[] ProtectWithLocalKey(byte[] userData, byte[]? optionalEntropy)
    {
        using var aes = Aes.Create();
        aes.Key = MacKey;
        // A new IV per call means protecting the same data twice yields different bytes.
        aes.GenerateIV();

        using var encryptor = aes.CreateEncryptor();
        var plainPayload = optionalEntropy is { Length: > 0 }
            ? userData.Concat(optionalEntropy).ToArray()
            : userData;

        var cipher = encryptor.TransformFinalBlock(plainPayload, 0, plainPayload.Length);
        // The output is the 16-byte IV plus the padded ciphertext. For example, 20 bytes of data
        // become 16 + 32 = 48 bytes.
        return aes.IV.Concat(cipher).ToArray();
    }

    private static byte[] UnprotectWithLocalKey(byte[] encryptedData, byte[]? optionalEntropy)
    {
        using var aes = Aes.Create();
        aes.Key = MacKey;

        // AES has a 128-bit block size, so the first 16 bytes are read back as the IV.
        var ivLength = aes.BlockSize / 8;
        aes.IV = encryptedData.Take(ivLength).ToArray();

        using var decryptor = aes.CreateDecryptor();
        var cipher = encryptedData.Skip(ivLength).ToArray();
        var plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);

        if (optionalEntropy is { Length: > 0 })
        {
            // Data too short to hold the entropy, or a tail that differs from it, throws instead
            // of returning bytes.
            if (plain.Length < optionalEntropy.Length ||
                !CryptographicOperations.FixedTimeEquals(plain.AsSpan(plain.Length - optionalEntropy.Length), optionalEntropy))
            {
                throw new CryptographicException("The supplied entropy does not match the protected data.");
            }

            var originalLength = plain.Length - optionalEntropy.Length;
            return plain.Take(originalLength).ToArray();
        }

        return plain;
    }

    private static byte[] DeriveMacKey()
    {
        // Stable app-level derivation. No pairing token / local password is required.
        const string material = "zendeDex.Mac.SecretProtector.v1";
        return SHA256.HashData(Encoding.UTF8.GetBytes(material));
    }
}

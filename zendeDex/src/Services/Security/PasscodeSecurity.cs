/*
 * Hashes and checks passcodes with PBKDF2 over SHA-256. HashPasscode draws a fresh 16-byte random
 * salt and derives 32 bytes over 120,000 iterations, returning both as Base64. VerifyPasscode
 * repeats the derivation with the stored salt and compares the results in constant time. Both
 * methods must keep the same iteration count, algorithm and output length, or stored hashes stop
 * matching.
 */
using System.Security.Cryptography;

namespace zendeDex.Services.Security;

public static class PasscodeSecurity
{
    public static (string Hash, string Salt) HashPasscode(string passcode)
    {
        var saltBytes = RandomNumberGenerator.GetBytes(16);
        var hashBytes = Rfc2898DeriveBytes.Pbkdf2(
            password: passcode,
            salt: saltBytes,
            iterations: 120_000,
            hashAlgorithm: HashAlgorithmName.SHA256,
            outputLength: 32);

        return (Convert.ToBase64String(hashBytes), Convert.ToBase64String(saltBytes));
    }

    public static bool VerifyPasscode(string passcode, string hash, string salt)
    {
        // Blank input returns false, and so does malformed Base64 through the catch below.
        if (string.IsNullOrWhiteSpace(passcode) || string.IsNullOrWhiteSpace(hash) || string.IsNullOrWhiteSpace(salt))
            return false;

        try
        {
            var saltBytes = Convert.FromBase64String(salt);
            var expectedHashBytes = Convert.FromBase64String(hash);
            var computedHashBytes = Rfc2898DeriveBytes.Pbkdf2(
                password: passcode,
                salt: saltBytes,
                iterations: 120_000,
                hashAlgorithm: HashAlgorithmName.SHA256,
                outputLength: 32);
            return CryptographicOperations.FixedTimeEquals(computedHashBytes, expectedHashBytes);
        }
        catch
        {
            return false;
        }
    }
}

namespace zendeDex.Services.Security;

/// <summary>Encrypts sensitive company fields at rest (bank numbers, owner SSN, signature image).</summary>
public static class FieldEncryption
{
    public static string Protect(string? plainText) => AesFieldEncryption.Encrypt(plainText);

    public static string Unprotect(string? protectedText) => AesFieldEncryption.Decrypt(protectedText);
}

/*
 * Keeps credential fields out of the general settings model by holding them in a separate
 * encrypted file under local application data. ExtractFrom, ApplyTo and ClearFromPublicSurface
 * move values between an AppSettings instance and a LocalUserSecrets object. LoadAsync and
 * SaveAsync turn that object into camel-case JSON, pass it through SecretProtector, and read or
 * write the file. Load, save, delete and both backup copies all take the same one-slot semaphore
 * and then call a Core method that assumes the gate is already held. Failing IOExceptions are
 * retried with growing delays.
 */
using zendeDex.Models;

namespace zendeDex.Services.Security;

public static class LocalUserSecretsStore
{
    // Secrets are stored as protected blobs on disk.
    private const string SecretsFileName = "user_secrets.bin";
    private const string BackupSecretsFileName = "user_secrets.bin";
    /// <summary>
    /// The wait before retry n is 75 ms times n: 75, 150, up to 525 ms. That totals 2100 ms of
    /// waiting across the eight attempts.
    /// </summary>
    private const int IoRetryAttempts = 8;
    private const int IoRetryDelayMs = 75;

    /// <summary>
    /// One gate is shared by the sync and async paths. The synchronous methods block a thread on
    /// Wait, while the async ones await WaitAsync. SemaphoreSlim is not reentrant, so Core methods
    /// must call other Core methods, never the public wrappers.
    /// </summary>
    private static readonly SemaphoreSlim IoGate = new(1, 1);
    /// <summary>
    /// Case-insensitive matching lets JSON with differently cased property names still deserialize.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new()
    {
        PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        WriteIndented = false
    };

    /// <summary>
    /// Every read of this property creates the directory if it is absent, so callers can build and
    /// write paths without checking.
    /// </summary>
    public static string SecretsDirectory
    {
        get
        {
            var dir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "zendeDex",
                "Security");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public static string SecretsFilePath => Path.Combine(SecretsDirectory, SecretsFileName);

    /// <summary>
    /// A null settings returns false. A missing Onboarding is replaced by a fresh instance only for
    /// this check and is not assigned back into settings.
    /// </summary>
    public static bool HasLegacyPlaintextSecrets(AppSettings settings)
    {
        if (settings is null)
            return false;

        var onboarding = settings.Onboarding ?? new Models.Onboarding.OnboardingState();
        return !string.IsNullOrWhiteSpace(onboarding.AuthToken)
               || !string.IsNullOrWhiteSpace(onboarding.DeviceToken)
               || !string.IsNullOrWhiteSpace(onboarding.AccountPasscodeHash)
               || !string.IsNullOrWhiteSpace(onboarding.AccountPasscodeSalt)
               || !string.IsNullOrWhiteSpace(onboarding.SubscriptionOfflineCredentialMarker)
               || !string.IsNullOrWhiteSpace(settings.PortalBackupApiKey)
               || !string.IsNullOrWhiteSpace(settings.PortalBackupApiPassword)
               || !string.IsNullOrWhiteSpace(settings.PortalBackupUserPasscode)
               || !string.IsNullOrWhiteSpace(settings.BackupEncryptionPassphrase)
               || !string.IsNullOrWhiteSpace(settings.OpenAiApiKey)
               || !string.IsNullOrWhiteSpace(settings.ManagedEFileApiKey);
    }

    /// <summary>
    /// Whitespace-only values count as empty. SaveCoreAsync uses this test to decide between
    /// writing the file and deleting it.
    /// </summary>
    public static bool HasAnySecrets(LocalUserSecrets secrets)
        => !string.IsNullOrWhiteSpace(secrets.AuthToken)
           || !string.IsNullOrWhiteSpace(secrets.DeviceToken)
           || !string.IsNullOrWhiteSpace(secrets.AccountPasscodeHash)
           || !string.IsNullOrWhiteSpace(secrets.AccountPasscodeSalt)
           || !string.IsNullOrWhiteSpace(secrets.SubscriptionOfflineCredentialMarker)
           || !string.IsNullOrWhiteSpace(secrets.PortalBackupApiKey)
           || !string.IsNullOrWhiteSpace(secrets.PortalBackupApiPassword)
           || !string.IsNullOrWhiteSpace(secrets.PortalBackupUserPasscode)
           || !string.IsNullOrWhiteSpace(secrets.BackupEncryptionPassphrase)
           || !string.IsNullOrWhiteSpace(secrets.OpenAiApiKey)
           || !string.IsNullOrWhiteSpace(secrets.ManagedEFileApiKey);

    /// <summary>
    /// Unlike HasLegacyPlaintextSecrets, this assigns a new Onboarding into settings when it is
    /// null. Onboarding strings are turned from null into empty, while the portal, backup and API
    /// key values are copied as they are, nulls included.
    /// </summary>
    public static LocalUserSecrets ExtractFrom(AppSettings settings)
    {
        settings.Onboarding ??= new Models.Onboarding.OnboardingState();
        return new LocalUserSecrets
        {
            AuthToken = settings.Onboarding.AuthToken ?? string.Empty,
            DeviceToken = settings.Onboarding.DeviceToken ?? string.Empty,
            AccountPasscodeHash = settings.Onboarding.AccountPasscodeHash ?? string.Empty,
            AccountPasscodeSalt = settings.Onboarding.AccountPasscodeSalt ?? string.Empty,
            SubscriptionOfflineCredentialMarker = settings.Onboarding.SubscriptionOfflineCredentialMarker ?? string.Empty,
            PortalBackupApiKey = settings.PortalBackupApiKey,
            PortalBackupApiPassword = settings.PortalBackupApiPassword,
            PortalBackupUserPasscode = settings.PortalBackupUserPasscode,
            BackupEncryptionPassphrase = settings.BackupEncryptionPassphrase,
            OpenAiApiKey = settings.OpenAiApiKey,
            ManagedEFileApiKey = settings.ManagedEFileApiKey
        };
    }

    /// <summary>
    /// Applies protected secrets onto the in-memory settings model. Never writes secret blobs into
    /// distributed backup payloads through this method.
    /// </summary>
    public static void ApplyTo(AppSettings settings, LocalUserSecrets secrets)
    {
        // Every field is overwritten, so a value that is blank or null in secrets clears the
        // matching setting instead of keeping the old one.
        settings.Onboarding ??= new Models.Onboarding.OnboardingState();
        settings.Onboarding.AuthToken = secrets.AuthToken ?? string.Empty;
        settings.Onboarding.DeviceToken = secrets.DeviceToken ?? string.Empty;
        settings.Onboarding.AccountPasscodeHash = secrets.AccountPasscodeHash ?? string.Empty;
        settings.Onboarding.AccountPasscodeSalt = secrets.AccountPasscodeSalt ?? string.Empty;
        settings.Onboarding.SubscriptionOfflineCredentialMarker = secrets.SubscriptionOfflineCredentialMarker ?? string.Empty;
        settings.PortalBackupApiKey = secrets.PortalBackupApiKey;
        settings.PortalBackupApiPassword = secrets.PortalBackupApiPassword;
        settings.PortalBackupUserPasscode = secrets.PortalBackupUserPasscode;
        settings.BackupEncryptionPassphrase = secrets.BackupEncryptionPassphrase;
        settings.OpenAiApiKey = secrets.OpenAiApiKey;
        settings.ManagedEFileApiKey = secrets.ManagedEFileApiKey;
    }

    /// <summary>
    /// Clears secrets from settings that may later be serialized into portable JSON (test data, backup zips).
    /// </summary>
    public static void ClearFromPublicSurface(AppSettings settings)
    {
        // Nothing is saved here. Call ExtractFrom and SaveAsync first if the values must survive.
        settings.Onboarding ??= new Models.Onboarding.OnboardingState();
        settings.Onboarding.AuthToken = string.Empty;
        settings.Onboarding.DeviceToken = string.Empty;
        settings.Onboarding.AccountPasscodeHash = string.Empty;
        settings.Onboarding.AccountPasscodeSalt = string.Empty;
        settings.Onboarding.SubscriptionOfflineCredentialMarker = string.Empty;
        settings.PortalBackupApiKey = null;
        settings.PortalBackupApiPassword = null;
        settings.PortalBackupUserPasscode = null;
        settings.BackupEncryptionPassphrase = null;
        settings.OpenAiApiKey = null;
        settings.ManagedEFileApiKey = null;
    }

    public static async Task<LocalUserSecrets?> LoadAsync(CancellationToken cancellationToken = default)
    {
        await IoGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await LoadCoreAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            IoGate.Release();
        }
    }

    public static async Task SaveAsync(LocalUserSecrets secrets, CancellationToken cancellationToken = default)
    {
        await IoGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await SaveCoreAsync(secrets, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            IoGate.Release();
        }
    }

    public static void DeleteSecretsFile()
    {
        // Blocks the calling thread, including while an async load or save holds the gate. It may
        // also sleep during the retries in ExecuteIoWithRetry.
        IoGate.Wait();
        try
        {
            DeleteSecretsFileCore();
        }
        finally
        {
            IoGate.Release();
        }
    }

    /// <summary>
    /// Only a missing source file is skipped quietly. An IOException that outlasts the retries
    /// still reaches the caller.
    /// </summary>
    public static void TryCopySecretsIntoBackupSettingsFolder(string backupSettingsDirectory)
    {
        IoGate.Wait();
        try
        {
            TryCopySecretsIntoBackupSettingsFolderCore(backupSettingsDirectory);
        }
        finally
        {
            IoGate.Release();
        }
    }

    /// <summary>
    /// Only the file is replaced. The in-memory settings change only after a later LoadAsync and
    /// ApplyTo.
    /// </summary>
    public static void TryRestoreSecretsFromBackupSettingsFolder(string backupSettingsDirectory)
    {
        IoGate.Wait();
        try
        {
            TryRestoreSecretsFromBackupSettingsFolderCore(backupSettingsDirectory);
        }
        finally
        {
            IoGate.Release();
        }
    }

    /// <summary>
    /// Returns null when no file exists. A file that fails to decrypt or parse throws instead, and
    /// a JSON null literal also yields null.
    /// </summary>
    private static async Task<LocalUserSecrets?> LoadCoreAsync(CancellationToken cancellationToken)
    {
        var path = SecretsFilePath;
        if (!File.Exists(path))
            return null;

        var encrypted = await ReadAllBytesWithRetryAsync(path, cancellationToken).ConfigureAwait(false);
        var plainBytes = SecretProtector.Unprotect(encrypted);
        var json = System.Text.Encoding.UTF8.GetString(plainBytes);
        return System.Text.Json.JsonSerializer.Deserialize<LocalUserSecrets>(json, JsonOptions);
    }

    private static async Task SaveCoreAsync(LocalUserSecrets secrets, CancellationToken cancellationToken)
    {
        var path = SecretsFilePath;

        // An object with only blank fields deletes the file rather than writing it, so a later
        // LoadAsync returns null.
        if (!HasAnySecrets(secrets))
        {
            DeleteSecretsFileCore();
            return;
        }

        var json = System.Text.Json.JsonSerializer.Serialize(secrets, JsonOptions);
        var encrypted = SecretProtector.Protect(System.Text.Encoding.UTF8.GetBytes(json));
        await WriteAllBytesAtomicallyWithRetryAsync(path, encrypted, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// A missing file is not an error. SaveCoreAsync calls this while already holding the gate,
    /// which is why it does not take IoGate itself.
    /// </summary>
    private static void DeleteSecretsFileCore()
    {
        var path = SecretsFilePath;
        if (!File.Exists(path))
            return;

        ExecuteIoWithRetry(() => File.Delete(path));
    }

    private static void TryCopySecretsIntoBackupSettingsFolderCore(string backupSettingsDirectory)
    {
        var sourcePath = SecretsFilePath;
        if (!File.Exists(sourcePath))
            return;

        Directory.CreateDirectory(backupSettingsDirectory);
        var destinationPath = Path.Combine(backupSettingsDirectory, BackupSecretsFileName);
        // Copies the encrypted bytes as they are; nothing is decrypted here.
        ExecuteIoWithRetry(() => File.Copy(sourcePath, destinationPath, overwrite: true));
    }

    private static void TryRestoreSecretsFromBackupSettingsFolderCore(string backupSettingsDirectory)
    {
        var source = Path.Combine(backupSettingsDirectory, BackupSecretsFileName);
        if (!File.Exists(source))
            return;

        // Recreates the security directory in case the restore runs before anything else has
        // created it.
        Directory.CreateDirectory(SecretsDirectory);
        ExecuteIoWithRetry(() => File.Copy(source, SecretsFilePath, overwrite: true));
    }

    private static async Task<byte[]> ReadAllBytesWithRetryAsync(string path, CancellationToken cancellationToken)
    {
        // On the final attempt the exception filter is false, so the original IOException reaches
        // the caller. Exceptions other than IOException are never retried.
        for (var attempt = 1; attempt <= IoRetryAttempts; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // FileShare.Read lets other readers open the file at the same time but refuses
                // writers while the read is in progress.
                await using var stream = new FileStream(
                    path,
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.Read,
                    bufferSize: 4096,
                    options: FileOptions.Asynchronous);
                using var memory = new MemoryStream();
                await stream.CopyToAsync(memory, cancellationToken).ConfigureAwait(false);
                return memory.ToArray();
            }
            catch (IOException) when (attempt < IoRetryAttempts)
            {
                await Task.Delay(IoRetryDelayMs * attempt, cancellationToken).ConfigureAwait(false);
            }
        }

        throw new IOException($"Unable to read secrets file after {IoRetryAttempts} attempts: {path}");
    }

    private static async Task WriteAllBytesAtomicallyWithRetryAsync(string path, byte[] bytes, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The temp file sits beside the target, so it is on the same volume. That lets the target
        // be swapped in one step instead of being rewritten in place.
        var tempPath = path + "." + Guid.NewGuid().ToString("n") + ".tmp";

        for (var attempt = 1; attempt <= IoRetryAttempts; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await File.WriteAllBytesAsync(tempPath, bytes, cancellationToken).ConfigureAwait(false);
                // File.Replace needs an existing destination, so the first save falls back to
                // Move.
                if (File.Exists(path))
                    File.Replace(tempPath, path, destinationBackupFileName: null);
                else
                    File.Move(tempPath, path);

                return;
            }
            catch (IOException) when (attempt < IoRetryAttempts)
            {
                // The partial temp file is removed so the next attempt writes it fresh under the
                // same name.
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
                await Task.Delay(IoRetryDelayMs * attempt, cancellationToken).ConfigureAwait(false);
            }
        }

        if (File.Exists(tempPath))
            File.Delete(tempPath);

        throw new IOException($"Unable to write secrets file after {IoRetryAttempts} attempts: {path}");
    }

    /// <summary>
    /// Synchronous counterpart of the async retries. It sleeps the calling thread, takes no
    /// cancellation token, and uses the same 75 ms times attempt delays.
    /// </summary>
    private static void ExecuteIoWithRetry(Action action)
    {
        for (var attempt = 1; attempt <= IoRetryAttempts; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (IOException) when (attempt < IoRetryAttempts)
            {
                Thread.Sleep(IoRetryDelayMs * attempt);
            }
        }

        throw new IOException($"Secrets file operation failed after {IoRetryAttempts} attempts.");
    }
}

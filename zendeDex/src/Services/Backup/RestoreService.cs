using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Services.Security;
using zendeDex.Services.Ui;

namespace zendeDex.Services.Backup;

/// <summary>
/// Restores the encrypted .iqpbackup archives LocalBackupService writes and the plain safety
/// snapshots (.zip with safety_manifest.json) taken into the RestoreSafetyBackups folder before
/// each restore. Company databases and documents are replaced file by file; the company's catalog
/// row comes from the backup's app database when it holds one.
/// </summary>
public sealed class RestoreService : IRestoreService
{
    internal const string SafetyManifestEntryName = "safety_manifest.json";

    private readonly ICompanyService _companyService;

    public RestoreService(ICompanyService companyService)
    {
        _companyService = companyService;
    }

    public async Task<BackupManifest> ReadMetadataAsync(string backupFilePath, string passcode, CancellationToken cancellationToken = default)
    {
        // The whole archive is decrypted into a temp folder just to read the manifest.
        var temp = LocalBackupService.CreateTempFolder("zendeDex_restore_");
        try
        {
            var zipPath = await DecryptAsync(backupFilePath, passcode, temp, cancellationToken);
            using var archive = ZipFile.OpenRead(zipPath);
            return ReadManifest(archive, LocalBackupService.ManifestEntryName);
        }
        finally
        {
            LocalBackupService.TryDeleteFolder(temp);
        }
    }

    /// <summary>
    /// Decrypts and reads every entry through (a damaged entry fails its checksum), then checks that
    /// the databases the manifest lists are there.
    /// </summary>
    public async Task<BackupVerifyResult> VerifyAsync(string backupFilePath, string passcode, CancellationToken cancellationToken = default)
    {
        var temp = LocalBackupService.CreateTempFolder("zendeDex_verify_");
        try
        {
            var zipPath = await DecryptAsync(backupFilePath, passcode, temp, cancellationToken);
            using var archive = ZipFile.OpenRead(zipPath);
            var manifest = ReadManifest(archive, LocalBackupService.ManifestEntryName);
            long total = 0;
            foreach (var entry in archive.Entries)
            {
                await using var stream = entry.Open();
                await stream.CopyToAsync(Stream.Null, cancellationToken);
                // This is the uncompressed length from the entry header, summed over all entries.
                total += entry.Length;
            }

            // Only the main company's database is checked; other companies in IncludedCompanyIds
            // are not.
            if (manifest.IncludesCompanyDatabase == true && archive.GetEntry($"data/company_{manifest.CompanyId:N}.db") is null)
            {
                return new BackupVerifyResult { Manifest = manifest, Message = "The company database is missing from the backup." };
            }

            if (manifest.IncludesAppDatabase == true && archive.GetEntry("data/app.db") is null)
            {
                return new BackupVerifyResult { Manifest = manifest, Message = "The app database is missing from the backup." };
            }

            return new BackupVerifyResult
            {
                Success = true,
                Manifest = manifest,
                Message = "Backup verified.",
                EntryCount = archive.Entries.Count,
                TotalUncompressedBytes = total
            };
        }
        catch (Exception ex)
        {
            // Any failure, including a wrong passcode, becomes an unsuccessful result instead of
            // an exception.
            return new BackupVerifyResult { Message = ex.Message };
        }
        finally
        {
            LocalBackupService.TryDeleteFolder(temp);
        }
    }

    public async Task<BackupRestoreResult> RestoreAsync(BackupRestoreRequest request, CancellationToken cancellationToken = default)
    {
        var temp = LocalBackupService.CreateTempFolder("zendeDex_restore_");
        try
        {
            var zipPath = await DecryptAsync(request.BackupFilePath, request.CompanyPasscode, temp, cancellationToken);
            return await RestoreFromZipAsync(zipPath, LocalBackupService.ManifestEntryName, request, temp, cancellationToken);
        }
        catch (Exception ex)
        {
            return new BackupRestoreResult { Message = "Restore failed: " + ex.Message };
        }
        finally
        {
            LocalBackupService.TryDeleteFolder(temp);
        }
    }

    public bool IsSafetySnapshotBackup(string backupFilePath)
    {
        // Only a .zip containing safety_manifest.json qualifies, so an encrypted .iqpbackup never
        // does.
        if (string.IsNullOrWhiteSpace(backupFilePath)
            || !File.Exists(backupFilePath)
            || !string.Equals(Path.GetExtension(backupFilePath), ".zip", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        try
        {
            using var archive = ZipFile.OpenRead(backupFilePath);
            return archive.GetEntry(SafetyManifestEntryName) is not null;
        }
        catch
        {
            return false;
        }
    }

    public Task<BackupManifest> ReadSafetySnapshotAsync(string zipPath, CancellationToken cancellationToken = default)
    {
        // The archive is read synchronously; the Task only wraps the result.
        using var archive = ZipFile.OpenRead(zipPath);
        return Task.FromResult(ReadManifest(archive, SafetyManifestEntryName));
    }

    public async Task<BackupRestoreResult> RestoreSafetySnapshotAsync(BackupRestoreRequest request, CancellationToken cancellationToken = default)
    {
        var temp = LocalBackupService.CreateTempFolder("zendeDex_restore_");
        try
        {
            // Safety snapshots are plain zips, so they are extracted without a decryption step.
            return await RestoreFromZipAsync(request.BackupFilePath, SafetyManifestEntryName, request, temp, cancellationToken);
        }
        catch (Exception ex)
        {
            return new BackupRestoreResult { Message = "Restore failed: " + ex.Message };
        }
        finally
        {
            LocalBackupService.TryDeleteFolder(temp);
        }
    }

    private async Task<BackupRestoreResult> RestoreFromZipAsync(string zipPath, string manifestName, BackupRestoreRequest request, string temp, CancellationToken cancellationToken)
    {
        var extract = Path.Combine(temp, "extract");
        // Extracts into a fresh folder under temp, which the caller deletes.
        ZipFile.ExtractToDirectory(zipPath, extract);
        var manifestPath = Path.Combine(extract, manifestName);
        if (!File.Exists(manifestPath))
        {
            throw new InvalidDataException("The backup has no manifest.");
        }

        var manifest = JsonSerializer.Deserialize<BackupManifest>(await File.ReadAllTextAsync(manifestPath, cancellationToken))
                       ?? throw new InvalidDataException("The backup manifest is empty.");
        var targets = ResolveTargets(manifest, request);
        if (targets.Count == 0)
        {
            return new BackupRestoreResult { Message = "The backup holds none of the selected companies." };
        }

        // The snapshot is taken before any file is replaced, and it covers the target ids, meaning
        // the companies about to be overwritten.
        var safetyPath = request.CreateSafetyBackupBeforeRestore
            ? await CreateSafetySnapshotAsync(targets.Select(t => t.Target).ToList(), cancellationToken)
            : null;

        // Pooled connections would keep the old files open while they are replaced.
        SqliteConnection.ClearAllPools();
        var backupAppDb = Path.Combine(extract, "data", "app.db");
        var restoredDatabases = 0;
        foreach (var (source, target) in targets)
        {
            // CopyDatabase returns false when the backup has no file for this company. The current
            // database is then left as it is and not counted.
            if (LocalBackupService.CopyDatabase(Path.Combine(extract, "data", $"company_{source:N}.db"), DatabasePathHelper.GetCompanyDatabaseFilePath(target)))
            {
                restoredDatabases++;
            }

            if (request.RestoreDocuments)
            {
                // Restored documents overwrite same-named files; other files already in the
                // folders are kept.
                LocalBackupService.CopyFolder(Path.Combine(extract, "documents", source.ToString()), LocalBackupService.GetCompanyDocumentsFolder(target));
                LocalBackupService.CopyFolder(Path.Combine(extract, "yearend", source.ToString("N")), LocalBackupService.GetYearEndFolder(target));
            }

            // The name falls back to the backup's main company name, as the backup writer also
            // does.
            var name = manifest.IncludedCompanies.FirstOrDefault(c => c.CompanyId == source)?.CompanyName ?? manifest.CompanyName;
            // The catalog row is restored even when no database file came from the backup.
            await RestoreCompanyRowAsync(backupAppDb, source, target, name, cancellationToken);
        }

        var settingsFolder = Path.Combine(extract, "settings");
        // Settings are restored only when requested and present in the backup.
        if (request.RestoreSettings && File.Exists(Path.Combine(settingsFolder, "settings.json")))
        {
            File.Copy(Path.Combine(settingsFolder, "settings.json"), SettingsService.GetSettingsFilePath(), overwrite: true);
            LocalUserSecretsStore.TryRestoreSecretsFromBackupSettingsFolder(settingsFolder);
        }

        var message = $"Restored {restoredDatabases} company database(s) from {Path.GetFileName(request.BackupFilePath)}.";
        if (safetyPath is not null)
        {
            message += $" Safety snapshot: {safetyPath}";
        }

        if (request.RestartAfterRestore)
        {
            // The restart is requested before the result is returned.
            UiServiceLocator.Lifecycle.RestartApplication();
        }

        return new BackupRestoreResult { Success = true, Message = message };
    }

    /// <summary>
    /// All companies, the selected ones, or else the backup's company restored into the requested
    /// company id (its own id when none is given).
    /// </summary>
    private static List<(Guid Source, Guid Target)> ResolveTargets(BackupManifest manifest, BackupRestoreRequest request)
    {
        // Empty and duplicate ids are dropped. A manifest with no list falls back to its single
        // CompanyId.
        var ids = manifest.IncludedCompanyIds.Where(x => x != Guid.Empty).Distinct().ToList();
        if (ids.Count == 0 && manifest.CompanyId != Guid.Empty)
        {
            ids.Add(manifest.CompanyId);
        }

        if (request.RestoreAllCompanies)
        {
            return ids.Select(id => (id, id)).ToList();
        }

        if (request.SelectedCompanyIds.Count > 0)
        {
            // Selected ids that are not in the backup are ignored. Each selected company restores
            // into itself.
            return ids.Where(request.SelectedCompanyIds.Contains).Select(id => (id, id)).ToList();
        }

        // For example, if a backup of A is restored into B and B is not in the backup, the result
        // is (A, B). If B is in the backup, the result is (B, B). An empty id on either side
        // restores nothing.
        var target = request.CompanyId == Guid.Empty ? manifest.CompanyId : request.CompanyId;
        var source = ids.Contains(target) ? target : manifest.CompanyId;
        return source == Guid.Empty || target == Guid.Empty ? [] : [(source, target)];
    }

    /// <summary>
    /// The backup's row replaces the catalog row of the same company (the current owner is kept);
    /// restored into another company, that company's row stays. A company missing from the catalog
    /// is added from the backup's row, or registered as a recovered database under the backup's name.
    /// </summary>
    private async Task RestoreCompanyRowAsync(string backupAppDbPath, Guid source, Guid target, string name, CancellationToken cancellationToken)
    {
        Company? row = null;
        if (File.Exists(backupAppDbPath))
        {
            try
            {
                // With pooling off, no connection keeps the extracted file open, so the temp
                // folder can be deleted.
                await using var backupDb = new AppDbContext(CreateOptions($"Data Source={backupAppDbPath};Pooling=False"));
                row = await backupDb.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == source, cancellationToken);
            }
            catch
            {
                // An unreadable backup app database is treated like one without the row.
                row = null;
            }
        }

        await using var db = new AppDbContext(CreateOptions(DatabasePathHelper.GetSqliteConnectionString()));
        var existing = await db.Companies.FirstOrDefaultAsync(c => c.Id == target, cancellationToken);
        // An existing row is left untouched when the backup has no row, or when the backup is
        // restored into a different company.
        if (existing is not null && (row is null || source != target))
        {
            return;
        }

        if (row is not null)
        {
            // The backup's row is stored under the target id, so a copy into another company gets
            // its own row.
            row.Id = target;
            if (existing is null)
            {
                db.Companies.Add(row);
            }
            else
            {
                // The current owner survives SetValues, which would otherwise copy the backup's
                // owner.
                var owner = existing.PayrollAccountStoreId;
                db.Entry(existing).CurrentValues.SetValues(row);
                existing.PayrollAccountStoreId = owner;
            }

            await db.SaveChangesAsync(cancellationToken);
            if (existing is null)
            {
                // Only a newly added company is attached to the current account.
                await _companyService.AttachToCurrentAccountAsync(target, cancellationToken);
            }

            return;
        }

        // When registration returns null, a minimal active row is added, so the target still gets
        // a catalog row.
        if (await _companyService.RegisterOrphanDatabaseAsync(target, name, cancellationToken) is null)
        {
            db.Companies.Add(new Company
            {
                Id = target,
                Name = name,
                LegalName = name,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                IsActive = true
            });
            await db.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Zips the current databases of the companies about to be replaced, the app database and the
    /// settings into the RestoreSafetyBackups folder.
    /// </summary>
    private async Task<string> CreateSafetySnapshotAsync(List<Guid> companyIds, CancellationToken cancellationToken)
    {
        var temp = LocalBackupService.CreateTempFolder("zendeDex_safety_");
        try
        {
            var stage = Path.Combine(temp, "stage");
            var companies = new List<BackupManifestCompany>();
            foreach (var id in companyIds)
            {
                // Only companies whose database actually exists are listed in the snapshot
                // manifest.
                if (LocalBackupService.CopyDatabase(DatabasePathHelper.GetCompanyDatabaseFilePath(id), Path.Combine(stage, "data", $"company_{id:N}.db")))
                {
                    var company = await _companyService.GetByIdAsync(id, cancellationToken);
                    companies.Add(new BackupManifestCompany { CompanyId = id, CompanyName = company?.Name ?? id.ToString() });
                }
            }

            var hasAppDb = LocalBackupService.CopyDatabase(DatabasePathHelper.GetDatabaseFilePath(), Path.Combine(stage, "data", "app.db"));
            LocalBackupService.CopySettings(Path.Combine(stage, "settings"));
            var manifest = new BackupManifest
            {
                BackupId = Guid.NewGuid(),
                Version = LocalBackupService.FormatVersion,
                CompanyId = companyIds[0],
                CompanyName = companies.FirstOrDefault()?.CompanyName ?? string.Empty,
                CreatedAt = DateTime.UtcNow,
                CreatedBy = Environment.UserName,
                Notes = "Safety snapshot before restore",
                SourceMachineName = Environment.MachineName,
                IsEncrypted = false,
                IncludesAppDatabase = hasAppDb,
                IncludesCompanyDatabase = companies.Count > 0,
                IncludesDocuments = false,
                IncludesTaxFormExports = false,
                IncludesSettings = File.Exists(Path.Combine(stage, "settings", "settings.json")),
                IncludedCompanyIds = companies.Select(c => c.CompanyId).ToList(),
                IncludedCompanies = companies
            };
            Directory.CreateDirectory(stage);
            await File.WriteAllTextAsync(Path.Combine(stage, SafetyManifestEntryName), JsonSerializer.Serialize(manifest), cancellationToken);

            // This snapshot is an unencrypted zip, unlike regular backups, and
            // IsSafetySnapshotBackup recognises it by the safety manifest.
            var path = Path.Combine(DatabasePathHelper.GetRestoreSafetyBackupsFolder(), $"safety_{DateTime.UtcNow:yyyyMMdd_HHmmss_fff}.zip");
            ZipFile.CreateFromDirectory(stage, path, CompressionLevel.Optimal, includeBaseDirectory: false);
            return path;
        }
        finally
        {
            LocalBackupService.TryDeleteFolder(temp);
        }
    }

    private static async Task<string> DecryptAsync(string backupFilePath, string passcode, string temp, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(backupFilePath) || !File.Exists(backupFilePath))
        {
            throw new FileNotFoundException("Backup file not found.", backupFilePath);
        }

        // A blank passcode falls back to the saved backup passphrase, the one automatic backups use.
        if (string.IsNullOrWhiteSpace(passcode))
        {
            passcode = (await new SettingsService().LoadAsync(cancellationToken)).BackupEncryptionPassphrase ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(passcode))
        {
            throw new InvalidOperationException("Enter the backup passcode.");
        }

        var zipPath = Path.Combine(temp, "backup.zip");
        try
        {
            await BackupCrypto.DecryptFileAsync(backupFilePath, zipPath, passcode, cancellationToken);
        }
        catch (CryptographicException)
        {
            // A decryption error and the zip check below give the same message, because either one
            // can mean a wrong passcode.
            throw new InvalidDataException("The passcode is wrong or the backup file is damaged.");
        }

        // A wrong passcode can still end in valid padding; the result is then no zip.
        try
        {
            using (ZipFile.OpenRead(zipPath))
            {
            }
        }
        catch (InvalidDataException)
        {
            throw new InvalidDataException("The passcode is wrong or the backup file is damaged.");
        }

        return zipPath;
    }

    private static BackupManifest ReadManifest(ZipArchive archive, string entryName)
    {
        var entry = archive.GetEntry(entryName) ?? throw new InvalidDataException("The backup has no manifest.");
        using var stream = entry.Open();
        // Deserialize returns null for a manifest that is the JSON literal null.
        return JsonSerializer.Deserialize<BackupManifest>(stream) ?? throw new InvalidDataException("The backup manifest is empty.");
    }

    private static DbContextOptions<AppDbContext> CreateOptions(string connectionString)
        => new DbContextOptionsBuilder<AppDbContext>().UseSqlite(connectionString).UseCompiledAppModel().Options;
}

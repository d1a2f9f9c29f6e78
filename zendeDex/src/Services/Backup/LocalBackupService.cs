/*
 * Builds encrypted backups of company and app data, records each one in the app database, and
 * restores backups through RestoreService. CreateLocalBackupAsync picks the companies and fills
 * the manifest. It stages databases, documents, year-end files and settings in a temp folder, zips
 * that folder, encrypts the zip to the backup path, and then writes a BackupMetadata row.
 * CreateBackupAsync wraps it with a passcode fallback, local retention and an optional cloud
 * upload, and turns exceptions into a result. RestoreFromArchiveAsync checks the manifest's
 * company before restoring with the settings passphrase.
 */
using System.IO.Compression;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Services.Security;

namespace zendeDex.Services.Backup;

/// <summary>
/// Writes a backup as a zip (manifest.json, data/, documents/, yearend/, settings/) encrypted with
/// BackupCrypto into an .iqpbackup file, and records each one in the BackupMetadata table.
/// </summary>
public sealed class LocalBackupService : ILocalBackupService
{
    internal const string ManifestEntryName = "manifest.json";
    /// <summary>
    /// This is only written into each manifest as a label; the encryption itself is whatever
    /// BackupCrypto.EncryptFileAsync does.
    /// </summary>
    internal const string EncryptionAlgorithmName = "AES-256-CBC (PBKDF2-SHA256)";

    private readonly IDbContextFactory<AppDbContext> _appDbFactory;
    private readonly ICompanyService _companyService;
    /// <summary>
    /// Created here rather than injected; CreateBackupAsync hands this same instance to
    /// CloudBackupService.
    /// </summary>
    private readonly ISettingsService _settingsService = new SettingsService();

    public LocalBackupService(IDbContextFactory<AppDbContext> appDbFactory, ICompanyService companyService)
    {
        _appDbFactory = appDbFactory;
        _companyService = companyService;
    }

    public async Task<BackupCreateResult> CreateLocalBackupAsync(BackupCreateRequest request, CancellationToken cancellationToken = default)
    {
        // A blank passcode throws here instead of returning a failed result; CreateBackupAsync
        // catches such exceptions for its callers.
        if (string.IsNullOrWhiteSpace(request.EncryptionPasscode))
        {
            throw new InvalidOperationException("A backup passcode is required.");
        }

        var company = await _companyService.GetByIdAsync(request.CompanyId, cancellationToken);
        var companies = new List<Company>();
        if (company is not null)
        {
            companies.Add(company);
        }

        // Other companies are appended after the requested one, which is filtered out so it is not
        // listed twice.
        if (request.IncludeAllCompanyDatabases)
        {
            companies.AddRange((await _companyService.GetAllAsync(cancellationToken)).Where(c => c.Id != request.CompanyId));
        }

        // If no company was found at all, the requested id is still backed up on its own, and its
        // files are copied if they exist. If it was not found but other companies were added, it
        // is left out of companyIds.
        var companyIds = companies.Count == 0 ? [request.CompanyId] : companies.Select(c => c.Id).ToList();
        // Name order: the request's name, then the stored company name, then empty.
        var companyName = string.IsNullOrWhiteSpace(request.CompanyName) ? company?.Name ?? string.Empty : request.CompanyName;
        var includeDocuments = request.IncludeCompanyDocuments || request.IncludeDocuments;
        // IncludesDocuments is also set for year-end-only backups. CompanyPasscodeProtected stays
        // null when the company was not found. IncludedStores merges every company's StoreList,
        // dropping blanks and duplicates.
        var manifest = new BackupManifest
        {
            BackupId = Guid.NewGuid(),
            Version = FormatVersion,
            CompanyId = request.CompanyId,
            CompanyName = companyName,
            CreatedAt = DateTime.UtcNow,
            CreatedBy = string.IsNullOrWhiteSpace(request.CreatedBy) ? Environment.UserName : request.CreatedBy,
            Notes = request.Notes,
            SourceMachineName = Environment.MachineName,
            IsEncrypted = true,
            EncryptionAlgorithm = EncryptionAlgorithmName,
            CompanyPasscodeProtected = company?.RequirePasscodeOnOpen,
            IncludesAppDatabase = request.IncludeAppDatabase,
            IncludesCompanyDatabase = request.IncludeCompanyDatabase,
            IncludesDocuments = includeDocuments || request.IncludeYearEndDocuments,
            IncludesTaxFormExports = request.IncludeTaxFormExports,
            IncludesSettings = request.IncludeSettings,
            IncludedCompanyIds = companyIds,
            IncludedCompanies = companyIds
                .Select(id => new BackupManifestCompany { CompanyId = id, CompanyName = companies.FirstOrDefault(c => c.Id == id)?.Name ?? companyName })
                .ToList(),
            IncludedStores = companies.SelectMany(c => c.StoreList ?? []).Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList()
        };

        // A blank output directory falls back to Documents/zendeDex/Backups/<id in N format>.
        var folder = string.IsNullOrWhiteSpace(request.OutputDirectory)
            ? GetDefaultBackupFolder(request.CompanyId)
            : request.OutputDirectory.Trim();
        Directory.CreateDirectory(folder);
        // The file name is backup_<scope>_<UTC time to milliseconds>.iqpbackup, where scope is
        // fullenv or the company id in N format; only the id form matches ApplyLocalRetention's
        // pattern.
        var scope = request.IncludeAllCompanyDatabases ? "fullenv" : request.CompanyId.ToString("N");
        var backupPath = Path.Combine(folder, $"backup_{scope}_{DateTime.UtcNow:yyyyMMdd_HHmmss_fff}.iqpbackup");

        // Each call stages in its own uniquely named temp folder, and the finally block removes it
        // whether or not zipping or encryption fails.
        var tempRoot = CreateTempFolder("zendeDex_backup_");
        try
        {
            // The stage folder is not created yet: each copy helper creates the folders it writes
            // into, and the stage folder itself is created just before the manifest, so an empty
            // selection still zips.
            var stage = Path.Combine(tempRoot, "stage");
            var documentCount = 0;
            var yearEndCount = 0;
            foreach (var id in companyIds)
            {
                if (request.IncludeCompanyDatabase)
                {
                    // Databases go to data/company_<id N>.db; a missing company database is
                    // skipped without error.
                    CopyDatabase(DatabasePathHelper.GetCompanyDatabaseFilePath(id), Path.Combine(stage, "data", $"company_{id:N}.db"));
                }

                if (includeDocuments || request.IncludeTaxFormExports)
                {
                    // When documents are requested, the filter is null and every file is copied;
                    // with only tax form exports requested, just the files whose names pass
                    // LooksLikeTaxFormExport are copied. This folder keeps the dashed id form,
                    // unlike yearend's N form.
                    documentCount += CopyFolder(GetCompanyDocumentsFolder(id), Path.Combine(stage, "documents", id.ToString()), includeDocuments ? null : LooksLikeTaxFormExport);
                }

                if (request.IncludeYearEndDocuments || request.IncludeTaxFormExports)
                {
                    // The same rule applies to the year-end folder: IncludeYearEndDocuments copies
                    // all files, while tax form exports alone copy only the matching names.
                    yearEndCount += CopyFolder(GetYearEndFolder(id), Path.Combine(stage, "yearend", id.ToString("N")), request.IncludeYearEndDocuments ? null : LooksLikeTaxFormExport);
                }
            }

            if (request.IncludeAppDatabase)
            {
                // The app database is copied once, however many companies are included.
                CopyDatabase(DatabasePathHelper.GetDatabaseFilePath(), Path.Combine(stage, "data", "app.db"));
            }

            if (request.IncludeSettings)
            {
                CopySettings(Path.Combine(stage, "settings"));
            }

            // The counts are files actually copied after filtering, summed over all included
            // companies.
            manifest.CompanyDocumentFileCount = documentCount;
            manifest.YearEndDocumentFileCount = yearEndCount;
            Directory.CreateDirectory(stage);
            // The manifest is serialized only after the counts are set, and it is written at the
            // stage root so it sits at the zip root.
            await File.WriteAllTextAsync(Path.Combine(stage, ManifestEntryName), JsonSerializer.Serialize(manifest), cancellationToken);

            var zipPath = Path.Combine(tempRoot, "backup.zip");
            // includeBaseDirectory false puts data/, documents/ and the manifest at the archive
            // root rather than under a stage/ folder.
            ZipFile.CreateFromDirectory(stage, zipPath, CompressionLevel.Optimal, includeBaseDirectory: false);
            // The plain zip stays in the temp folder; only the encrypted file is written to the
            // output folder.
            await BackupCrypto.EncryptFileAsync(zipPath, backupPath, request.EncryptionPasscode, cancellationToken);
        }
        finally
        {
            TryDeleteFolder(tempRoot);
        }

        await using (var db = await _appDbFactory.CreateDbContextAsync(cancellationToken))
        {
            // The row is added only after the encrypted file exists. FileSize is the encrypted
            // file's size, and CompanyId is the requested company even for full-environment
            // backups.
            db.BackupMetadata.Add(new BackupMetadata
            {
                BackupId = manifest.BackupId,
                BackupType = BackupType.Local,
                CompanyId = request.CompanyId,
                CompanyName = companyName,
                CreatedAt = manifest.CreatedAt,
                CreatedBy = manifest.CreatedBy,
                FileSize = new FileInfo(backupPath).Length,
                Notes = request.Notes,
                Version = manifest.Version
            });
            await db.SaveChangesAsync(cancellationToken);
        }

        return new BackupCreateResult { Success = true, BackupFilePath = backupPath };
    }

    public async Task<IReadOnlyList<BackupMetadata>> GetHistoryAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        await using var db = await _appDbFactory.CreateDbContextAsync(cancellationToken);
        // Filters in the database, then sorts newest first in memory; CreateBackupAsync relies on
        // the first row being the newest.
        var rows = await db.BackupMetadata.AsNoTracking().Where(x => x.CompanyId == companyId).ToListAsync(cancellationToken);
        return rows.OrderByDescending(x => x.CreatedAt).ToList();
    }

    /// <summary>
    /// A failure comes back as Success false with the reason in CloudMessage; a failed upload still
    /// leaves the local backup in place.
    /// </summary>
    public async Task<BackupCreateResult> CreateBackupAsync(BackupCreateOptions options, CancellationToken cancellationToken = default)
    {
        try
        {
            var settings = await _settingsService.LoadAsync(cancellationToken);
            // Passcode order: the options' passcode, then the saved passphrase. If both are blank,
            // a result carrying only a message comes back.
            var passcode = string.IsNullOrWhiteSpace(options.Passcode) ? settings.BackupEncryptionPassphrase : options.Passcode;
            if (string.IsNullOrWhiteSpace(passcode))
            {
                return new BackupCreateResult { CloudMessage = "A backup passcode is required." };
            }

            var company = await _companyService.GetByIdAsync(options.CompanyId, cancellationToken);
            // No output directory or all-companies flag is passed, so the file lands in the
            // default company folder with the id scope that ApplyLocalRetention matches.
            var result = await CreateLocalBackupAsync(new BackupCreateRequest
            {
                CompanyId = options.CompanyId,
                CompanyName = company?.Name ?? string.Empty,
                CreatedBy = Environment.UserName,
                Notes = options.Notes,
                EncryptionPasscode = passcode,
                IncludeAppDatabase = options.IncludeAppDatabase,
                IncludeCompanyDatabase = options.IncludeCompanyDatabase,
                IncludeCompanyDocuments = options.IncludeCompanyDocuments,
                IncludeYearEndDocuments = options.IncludeYearEndDocuments,
                IncludeTaxFormExports = options.IncludeTaxFormExports,
                IncludeSettings = options.IncludeSettings
            }, cancellationToken);

            // Example: RetentionCount 3 with five matching files deletes the two oldest; 0 keeps
            // everything.
            ApplyLocalRetention(Path.GetDirectoryName(result.BackupFilePath)!, options.CompanyId, options.RetentionCount);

            if (options.UploadToCloud)
            {
                result.CloudAttempted = true;
                try
                {
                    // Takes the newest history row, which is the one just written unless another
                    // backup for the company has a later CreatedAt. The BackupType change is made
                    // on an untracked copy and is not saved here.
                    var metadata = (await GetHistoryAsync(options.CompanyId, cancellationToken)).First();
                    metadata.BackupType = BackupType.Cloud;
                    // Math.Max keeps at least one cloud backup: a retention count of 0 or less
                    // becomes 1.
                    await new CloudBackupService(_settingsService).UploadAsync(options.CompanyId, result.BackupFilePath, metadata, Math.Max(1, options.CompanyCloudRetentionCount), cancellationToken);
                    result.CloudUploaded = true;
                }
                catch (Exception ex)
                {
                    // An upload failure only sets CloudMessage; the local backup and its Success
                    // flag stand.
                    result.CloudMessage = ex.Message;
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            // Any other failure, including cancellation or the passcode check in
            // CreateLocalBackupAsync, becomes a result carrying just the message.
            return new BackupCreateResult { CloudMessage = ex.Message };
        }
    }

    public async Task<BackupRestoreResult> RestoreFromArchiveAsync(BackupRestoreContext context, CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken);
        // The passphrase comes only from settings and is empty when unset; the context carries no
        // passcode.
        var passphrase = settings.BackupEncryptionPassphrase ?? string.Empty;
        var restoreService = new RestoreService(_companyService);
        if (!context.SkipOwnershipPrecheck)
        {
            var manifest = await restoreService.ReadMetadataAsync(context.BackupFilePath, passphrase, cancellationToken);
            // The check passes if the backup's primary company matches or its IncludedCompanyIds
            // lists the target, so a full-environment backup that contains the company is
            // accepted.
            if (manifest.CompanyId != context.CompanyId && !manifest.IncludedCompanyIds.Contains(context.CompanyId))
            {
                return new BackupRestoreResult { Message = "This backup belongs to another company." };
            }
        }

        // The settings passphrase is sent as CompanyPasscode. With SkipOwnershipPrecheck set, the
        // backup is restored without comparing companies here.
        return await restoreService.RestoreAsync(new BackupRestoreRequest
        {
            BackupFilePath = context.BackupFilePath,
            CompanyId = context.CompanyId,
            CompanyPasscode = passphrase
        }, cancellationToken);
    }

    internal static string FormatVersion => typeof(LocalBackupService).Assembly.GetName().Version?.ToString() ?? "1.0.0.0";

    internal static string GetDefaultBackupFolder(Guid companyId)
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Backups", companyId.ToString("N"));

    /// <summary>
    /// Uses the dashed id form, while the backup and year-end folders use the N form; the staged
    /// documents/ path mirrors this.
    /// </summary>
    internal static string GetCompanyDocumentsFolder(Guid companyId)
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "Documents", "Companies", companyId.ToString());

    internal static string GetYearEndFolder(Guid companyId)
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "YearEnd", companyId.ToString("N"));

    internal static string CreateTempFolder(string prefix)
    {
        // The GUID suffix gives each backup its own staging folder, so concurrent runs do not
        // share files.
        var path = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    internal static void TryDeleteFolder(string path)
    {
        // This runs from a finally block, so swallowing errors keeps a cleanup failure from
        // replacing the backup's own exception; the temp folder may then be left behind.
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, recursive: true);
            }
        }
        catch
        {
            // best-effort cleanup of a temp folder
        }
    }

    /// <summary>
    /// Copies a SQLite file with its -wal and -shm companions, so committed pages not yet
    /// checkpointed travel with it. A missing source is skipped, and a target's stale companions
    /// are removed.
    /// </summary>
    internal static bool CopyDatabase(string source, string target)
    {
        if (!File.Exists(source))
        {
            // Callers ignore the false return, so a missing database just leaves its entry out of
            // the archive.
            return false;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        File.Copy(source, target, overwrite: true);
        // Example: a source with -wal but no -shm copies the -wal and deletes any -shm already at
        // the target.
        foreach (var suffix in new[] { "-wal", "-shm" })
        {
            if (File.Exists(source + suffix))
            {
                File.Copy(source + suffix, target + suffix, overwrite: true);
            }
            else if (File.Exists(target + suffix))
            {
                File.Delete(target + suffix);
            }
        }

        return true;
    }

    /// <summary>Copies every file under source (those the filter passes, if one is given); returns how many.</summary>
    internal static int CopyFolder(string source, string target, Func<string, bool>? fileNameFilter = null)
    {
        if (!Directory.Exists(source))
        {
            return 0;
        }

        var count = 0;
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            // The filter sees only the file name, not its folders, so a folder named like a tax
            // form does not admit its files.
            if (fileNameFilter is not null && !fileNameFilter(Path.GetFileName(file)))
            {
                continue;
            }

            // Keeps the subfolder layout under source, recreating each folder at the target.
            var destination = Path.Combine(target, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            File.Copy(file, destination, overwrite: true);
            count++;
        }

        return count;
    }

    /// <summary>settings.json and the local secrets file, as the maintenance backup stores them.</summary>
    internal static void CopySettings(string settingsFolder)
    {
        var settingsPath = SettingsService.GetSettingsFilePath();
        // Without settings.json nothing is copied, including the secrets file.
        if (!File.Exists(settingsPath))
        {
            return;
        }

        Directory.CreateDirectory(settingsFolder);
        File.Copy(settingsPath, Path.Combine(settingsFolder, "settings.json"), overwrite: true);
        LocalUserSecretsStore.TryCopySecretsIntoBackupSettingsFolder(settingsFolder);
    }

    /// <summary>The same name test the backup screen's size estimate uses for tax form exports.</summary>
    private static bool LooksLikeTaxFormExport(string fileName)
    {
        // Case-insensitive substring test: Form941_Q1.pdf lowercases to form941_q1.pdf, which
        // contains 941, so it passes. Any name containing one of these strings passes.
        var lower = fileName.ToLowerInvariant();
        return new[] { "941", "940", "nc-5", "nc5", "nc-3", "nc3", "w2", "w-2", "w3", "w-3", "1099" }.Any(lower.Contains);
    }

    /// <summary>Keeps the newest retentionCount backups of the company in the folder; 0 or less keeps all.</summary>
    private static void ApplyLocalRetention(string folder, Guid companyId, int retentionCount)
    {
        // 0 or less returns early and keeps every file.
        if (retentionCount < 1)
        {
            return;
        }

        // Names carry a fixed-width UTC timestamp, so descending ordinal order is newest first,
        // and Skip leaves the newest retentionCount files. Only backup_<id N>_ files match, so
        // fullenv backups in the folder are never deleted here.
        foreach (var old in Directory.GetFiles(folder, $"backup_{companyId:N}_*.iqpbackup").OrderByDescending(f => f, StringComparer.Ordinal).Skip(retentionCount))
        {
            File.Delete(old);
        }
    }
}

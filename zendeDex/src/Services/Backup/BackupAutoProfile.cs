/*
 * Turns the app's auto-backup settings into a backup request for one company. An environment scope
 * of FullEnvironment adds every company database, the settings switch is the only content flag
 * read from settings while the others are fixed on, and a blank output folder is passed as null.
 */
using zendeDex.Models;
using zendeDex.Models.Backup;

namespace zendeDex.Services.Backup;

public static class BackupAutoProfile
{
    public static BackupCreateRequest CreateRequest(
        Guid companyId,
        string companyName,
        string passcode,
        string outputDirectory,
        AppSettings settings,
        string notes)
    {
        var environmentScope = BackupEnvironmentScopeHelper.Parse(settings.AutoBackupEnvironmentScope);
        return new BackupCreateRequest
        {
            CompanyId = companyId,
            CompanyName = companyName,
            CreatedBy = Environment.UserName,
            Notes = notes,
            EncryptionPasscode = passcode,
            OutputDirectory = string.IsNullOrWhiteSpace(outputDirectory) ? null : outputDirectory,
            OutputDirectoryBookmark = settings.AutoBackupFolderBookmark,
            IncludeAllCompanyDatabases = environmentScope == BackupEnvironmentScope.FullEnvironment,
            IncludeAppDatabase = true,
            IncludeCompanyDatabase = true,
            IncludeCompanyDocuments = true,
            IncludeYearEndDocuments = true,
            IncludeTaxFormExports = true,
            IncludeSettings = settings.AutoBackupIncludeSettings,
            IncludeDocuments = true
        };
    }
}

/*
 * Resolves where the app keeps its SQLite files: a shared app.db and one file per company, both in
 * a zendeDex folder under the user's Documents, plus a RestoreSafetyBackups subfolder there. Each
 * method creates its folder before returning, so callers can open or write the path directly.
 */
namespace zendeDex.Database;

public static class DatabasePathHelper
{
    public static string GetDatabaseFilePath()
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex");

        Directory.CreateDirectory(folder);
        return Path.Combine(folder, "app.db");
    }

    public static string GetSqliteConnectionString()
    {
        return $"Data Source={GetDatabaseFilePath()}";
    }

    /// <summary>
    /// Returns the file path for a company's isolated database.
    /// </summary>
    public static string GetCompanyDatabaseFilePath(Guid companyId)
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex");

        Directory.CreateDirectory(folder);
        // The :N format writes the Guid as 32 hex digits with no hyphens, giving names like
        // company_ followed by those digits and .db.
        return Path.Combine(folder, $"company_{companyId:N}.db");
    }

    /// <summary>
    /// Returns the directory where safety backups of company databases are stored.
    /// </summary>
    public static string GetRestoreSafetyBackupsFolder()
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex",
            "RestoreSafetyBackups");

        Directory.CreateDirectory(folder);
        return folder;
    }
}

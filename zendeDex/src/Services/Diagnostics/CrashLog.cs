/*
 * Appends crash reports to a daily log file under the local application data folder, or under the
 * documents folder when that path is empty or cannot be created. Write builds each entry from a
 * UTC timestamp, a source label and the exception text, and takes a shared lock around the append;
 * any failure while logging is swallowed.
 */
namespace zendeDex.Services.Diagnostics;

public static class CrashLog
{
    public static string LogDirectory
    {
        get
        {
            var package = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (!string.IsNullOrWhiteSpace(package))
            {
                var packaged = Path.Combine(package, "zendeDex", "logs");
                try
                {
                    Directory.CreateDirectory(packaged);
                    return packaged;
                }
                catch { }
            }

            // This fallback is unguarded, so its failure reaches the caller, which in Write is
            // caught.
            var fallback = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "zendeDex", "logs");
            Directory.CreateDirectory(fallback);
            return fallback;
        }
    }

    public static void Write(string source, Exception ex)
    {
        try
        {
            var dir = LogDirectory;
            Directory.CreateDirectory(dir);
            // One file per UTC calendar day, so all entries from that day append to the same file.
            var path = Path.Combine(dir, $"crash-{DateTime.UtcNow:yyyyMMdd}.log");
            var line = $"[{DateTime.UtcNow:O}] {source}{Environment.NewLine}{ex}{Environment.NewLine}{Environment.NewLine}";
            lock (Gate)
                File.AppendAllText(path, line);
        }
        catch
        {
            // Crash logging must never hide or replace the original crash.
        }
    }

    private static readonly object Gate = new();
}

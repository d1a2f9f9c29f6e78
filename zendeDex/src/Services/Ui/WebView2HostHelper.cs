namespace zendeDex.Services.Ui;

/// <summary>
/// Resolves a per-host user data folder for embedded web content.
/// </summary>
public static class WebView2HostHelper
{
    /// <summary>
    /// Invalid file-name characters become '_'. For example, "a/b" gives the folder
    /// ".../zendeDex/WebView/a_b", which is created if missing.
    /// </summary>
    public static string GetUserDataFolder(string hostName)
    {
        var safe = string.IsNullOrWhiteSpace(hostName) ? "default" : hostName.Trim();
        foreach (var c in Path.GetInvalidFileNameChars())
            safe = safe.Replace(c, '_');

        var root = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "zendeDex",
            "WebView",
            safe);

        Directory.CreateDirectory(root);
        return root;
    }
}

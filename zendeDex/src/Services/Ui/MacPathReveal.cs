/*
 * Runs the macOS open command on a path, either opening the path itself or, with selectFile,
 * revealing and selecting it in Finder through -R. Blank paths are ignored.
 */
using System.Diagnostics;

namespace zendeDex.Services.Ui;

/// <summary>Reveals files and folders in Finder on macOS.</summary>
internal static class MacPathReveal
{
    internal static void OpenInFinder(string targetPath, bool selectFile)
    {
        if (string.IsNullOrWhiteSpace(targetPath))
            return;

        var startInfo = new ProcessStartInfo
        {
            FileName = "open",
            UseShellExecute = false
        };

        if (selectFile)
            startInfo.ArgumentList.Add("-R");
        startInfo.ArgumentList.Add(targetPath);

        Process.Start(startInfo);
    }
}

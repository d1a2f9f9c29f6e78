/*
 * Builds a sorted list of printer names, with duplicates removed regardless of case, by running
 * lpstat twice: once for all printers and once for the system default. The list always starts with
 * a literal "Default" entry. Each lpstat run goes through TryRunProcess, which turns any failure
 * into null, so an error just leaves the list with whatever was found, at least "Default".
 */
using System.Diagnostics;
using System.Text;

namespace zendeDex.Services.Ui;

/// <summary>Discovers installed printer names on Mac Catalyst via CUPS commands.</summary>
public static class MacPrinterDiscovery
{
    public static IReadOnlyList<string> GetInstalledPrinters()
    {
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Default" };

        foreach (var name in ReadLpstatPrinters())
            names.Add(name);

        var defaultPrinter = ReadDefaultPrinterName();
        if (!string.IsNullOrWhiteSpace(defaultPrinter))
            names.Add(defaultPrinter.Trim());

        return names.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static IEnumerable<string> ReadLpstatPrinters()
    {
        var output = TryRunProcess("lpstat", "-p");
        if (string.IsNullOrWhiteSpace(output))
            return [];

        var list = new List<string>();
        foreach (var raw in output.Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            // Only lines whose first token is "printer" count, and the second whitespace-separated
            // token is taken as the name.
            var parts = raw.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2
                && parts[0].Equals("printer", StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(parts[1]))
            {
                list.Add(parts[1]);
            }
        }

        return list;
    }

    private static string? ReadDefaultPrinterName()
    {
        var output = TryRunProcess("lpstat", "-d");
        if (string.IsNullOrWhiteSpace(output))
            return null;

        // e.g. "system default destination: Brother_HL_L2325DW_series"
        foreach (var raw in output.Split('\n', StringSplitOptions.RemoveEmptyEntries))
        {
            var line = raw.Trim();
            const string prefix = "system default destination:";
            var idx = line.IndexOf(prefix, StringComparison.OrdinalIgnoreCase);
            if (idx < 0)
                continue;

            // The value is the text after the prefix. The first line holding the prefix decides
            // the result, and an empty value there returns null without checking later lines.
            var value = line[(idx + prefix.Length)..].Trim();
            if (!string.IsNullOrWhiteSpace(value))
                return value;

            return null;
        }

        return null;
    }

    private static string? TryRunProcess(string fileName, string arguments)
    {
        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8
            };

            using var process = Process.Start(psi);
            if (process is null)
                return null;

            // The output is read to the end before waiting, which drains the redirected stream.
            // The wait for exit after that is capped at three seconds.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit(3_000);
            return output;
        }
        catch
        {
            return null;
        }
    }
}

namespace zendeDex.Services;

/// <summary>
/// Finds the bundled blank government PDFs (Resources/Raw/OfficialFormsPdfs beside the program),
/// copies each to the local app-data folder on first use, and hands out that copy's path or file
/// URI. A form whose PDF is not bundled gives null.
/// </summary>
public sealed class OfficialGovernmentFormPdfService : IOfficialGovernmentFormPdfService
{
    public static string BundledDirectory => Path.Combine(AppContext.BaseDirectory, "Resources", "Raw", "OfficialFormsPdfs");

    public static string LocalDirectory =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "zendeDex",
            "OfficialForms");

    public async Task<string?> GetLocalIrsBlankPdfPathAsync(OfficialFormPdfKind kind, CancellationToken cancellationToken = default)
    {
        var fileName = kind switch
        {
            OfficialFormPdfKind.Form941 => "f941.pdf",
            OfficialFormPdfKind.Form940 => "f940.pdf",
            OfficialFormPdfKind.Nc5 => "nc5.pdf",
            OfficialFormPdfKind.Nc3 => "nc3.pdf",
            _ => null,
        };
        if (fileName is null)
            return null;

        var source = Path.Combine(BundledDirectory, fileName);
        if (!File.Exists(source))
            return null;

        var target = Path.Combine(LocalDirectory, fileName);
        // The copy is refreshed whenever the bundled file changes size or is newer.
        if (!File.Exists(target)
            || new FileInfo(target).Length != new FileInfo(source).Length
            || File.GetLastWriteTimeUtc(source) > File.GetLastWriteTimeUtc(target))
        {
            Directory.CreateDirectory(LocalDirectory);
            await using var input = File.OpenRead(source);
            await using var output = File.Create(target);
            await input.CopyToAsync(output, cancellationToken);
        }

        return target;
    }

    public async Task<string?> GetNavigateUriAsync(OfficialFormPdfKind kind, CancellationToken cancellationToken = default)
    {
        var path = await GetLocalIrsBlankPdfPathAsync(kind, cancellationToken);
        return path is null ? null : new Uri(path).AbsoluteUri;
    }
}

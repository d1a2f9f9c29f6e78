using zendeDex.Models;

namespace zendeDex.Services;

/// <summary>
/// Fills AcroForm text (and net-cap) fields in the bundled government blank PDFs,
/// then returns a file URI so Maui can open the fillable document.
/// </summary>
public interface IOfficialFormPdfPrefillService
{
    /// <summary>
    /// <paramref name="blankPdfFullPath"/> must be an absolute path to an official PDF on disk
    /// (e.g. extracted from MauiAsset). Writes an edited copy under the app data folder
    /// and returns its URI. Returns <c>null</c> if <paramref name="formFieldMapKey"/> is
    /// not a bundled full-government map or prefill fails.
    /// </summary>
    Task<string?> TryPrefillAndGetFileUriAsync(
        string blankPdfFullPath,
        string formFieldMapKey,
        IReadOnlyDictionary<string, string> values,
        CancellationToken cancellationToken = default);
}

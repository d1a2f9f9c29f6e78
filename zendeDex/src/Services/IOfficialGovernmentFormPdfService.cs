namespace zendeDex.Services;

/// <summary>
/// Copies blank PDFs from <c>Resources/Raw/OfficialFormsPdfs/</c> to local app-data, then returns a
/// file URI so Maui can launch the native fillable PDF viewer.
/// </summary>
public interface IOfficialGovernmentFormPdfService
{
    /// <summary>
    /// Absolute path on disk to the IRS Raw blank for 941 / 940 / W-2 / W-3 / 1099-NEC / 1099-MISC / 1096,
    /// or null if the file is missing from the package.
    /// </summary>
    Task<string?> GetLocalIrsBlankPdfPathAsync(OfficialFormPdfKind kind, CancellationToken cancellationToken = default);

    /// <summary>File URI to the cached PDF for the given form kind, or null if the asset is missing from the bundle.</summary>
    Task<string?> GetNavigateUriAsync(OfficialFormPdfKind kind, CancellationToken cancellationToken = default);
}

namespace zendeDex.Services;

/// <summary>
/// Exports payroll surfaces and per-employee form overlays to PDF.
/// </summary>
public interface IPdfExportService
{
    /// <summary>
    /// surface is untyped, so the implementation decides which kinds of object it can export.
    /// </summary>
    Task ExportReportAsync(object surface, string filePath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Use when the caller has already built the overlay (e.g. Forms dialog) so state is not recomputed
    /// from parent view models that may not have finished binding.
    /// </summary>
    Task ExportOverlayAsync(
        object overlay,
        string filePath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Prints one surface; PrintReportAsync also accepts a printer and paper size.
    /// </summary>
    void PrintReport(object surface, string documentDescription);

    /// <summary>
    /// Prints several surfaces together under one document description.
    /// </summary>
    void PrintReports(IReadOnlyList<object> surfaces, string documentDescription);

    /// <summary>
    /// A null printerName or paperSize leaves the choice to the implementation.
    /// </summary>
    Task PrintReportAsync(
        object surface,
        string documentDescription,
        string? printerName = null,
        string? paperSize = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Works like PrintReportAsync but for several surfaces.
    /// </summary>
    Task PrintReportsAsync(
        IReadOnlyList<object> surfaces,
        string documentDescription,
        string? printerName = null,
        string? paperSize = null,
        CancellationToken cancellationToken = default);
}

namespace zendeDex.Services.Ui;

/// <summary>
/// PDF printing through the platform print UI.
/// </summary>
public interface IPrintService
{
    /// <summary>Opens native print UI for a PDF on supported platforms.</summary>
    /// <param name="pdfFilePath">Absolute path to a PDF file on disk.</param>
    /// <param name="jobName">Optional print job title.</param>
    /// <param name="printerName">
    /// Optional device name from the OS (macOS: CUPS queue name). Empty or whitespace uses the print
    /// controller's current printer selection.
    /// </param>
    /// <param name="paperSize">Optional macOS NSPrinter.PaperSizes image name (e.g. NSPrinterPaperA4). Empty leaves the selected printer's current paper size unchanged.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Task.</returns>
    Task PrintPdfAsync(string pdfFilePath, string jobName, string? printerName = null, string? paperSize = null, CancellationToken cancellationToken = default);
}

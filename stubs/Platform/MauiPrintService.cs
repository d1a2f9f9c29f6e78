// Stand-in for the Mac Catalyst print sheet (UIKit UIPrintInteractionController), which this machine
// lacks; the UIKit version (Services/Ui/MauiPrintService.cs) stays out of the build. Like the UIKit
// version when no print controller exists, the PDF is handed to the system viewer through the
// launcher and the call counts as done.
namespace zendeDex.Services.Ui
{
    public sealed class MauiPrintService : IPrintService
    {
        public async Task PrintPdfAsync(
            string pdfFilePath,
            string jobName,
            string? printerName = null,
            string? paperSize = null,
            CancellationToken cancellationToken = default)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(pdfFilePath);
            cancellationToken.ThrowIfCancellationRequested();

            if (!File.Exists(pdfFilePath))
            {
                throw new FileNotFoundException("PDF not found for printing.", pdfFilePath);
            }

            await Launcher.OpenAsync(new OpenFileRequest(string.IsNullOrWhiteSpace(jobName) ? "Print" : jobName, new ReadOnlyFile(pdfFilePath)))
                .ConfigureAwait(false);
        }
    }
}

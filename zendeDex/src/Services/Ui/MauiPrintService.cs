/*
 * Prints a PDF through the shared UIKit print interaction controller. The path is checked first,
 * then all UIKit work runs on the main thread. A TaskCompletionSource carries the controller's
 * completion callback back to the awaiting caller, so the returned task finishes when the print
 * sheet is dismissed or fails.
 */
using zendeDex.Services.Ui.Compat;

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
            // A blank path throws ArgumentException and a missing file throws
            // FileNotFoundException before any UI is shown; cancellation is checked here and again
            // on the main thread, but not once the sheet is up.
            ArgumentException.ThrowIfNullOrWhiteSpace(pdfFilePath);
            cancellationToken.ThrowIfCancellationRequested();

            if (!File.Exists(pdfFilePath))
            {
                throw new FileNotFoundException("PDF not found for printing.", pdfFilePath);
            }

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var controller = global::UIKit.UIPrintInteractionController.SharedPrintController;
                    if (controller is null)
                    {
                        // Without a print controller the file goes to the system opener without
                        // being awaited, and the job counts as done.
                        _ = Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(pdfFilePath) });
                        tcs.TrySetResult(true);
                        return;
                    }

                    var printInfo = global::UIKit.UIPrintInfo.PrintInfo;
                    // An empty or whitespace job name falls back to "Print"; the job is always
                    // portrait, single-sided, general output.
                    printInfo.JobName = string.IsNullOrWhiteSpace(jobName) ? "Print" : jobName;
                    printInfo.OutputType = global::UIKit.UIPrintInfoOutputType.General;
                    printInfo.Orientation = global::UIKit.UIPrintInfoOrientation.Portrait;
                    printInfo.Duplex = global::UIKit.UIPrintInfoDuplex.None;
                    controller.PrintInfo = printInfo;
                    controller.PrintingItem = global::Foundation.NSUrl.FromFilename(pdfFilePath);

                    controller.Present(
                        true,
                        delegate(global::UIKit.UIPrintInteractionController _, bool completed, global::Foundation.NSError error)
                        {
                            // The callback result is posted back to the main thread. An NSError
                            // becomes an InvalidOperationException carrying its localized
                            // description. Otherwise the completed flag is stored, which is false
                            // when the user dismisses the sheet without printing and is not passed
                            // on to the caller.
                            MainThread.BeginInvokeOnMainThread(delegate
                            {
                                if (error != null)
                                {
                                    tcs.TrySetException(new InvalidOperationException(error.LocalizedDescription));
                                    return;
                                }

                                tcs.TrySetResult(completed);
                            });
                        });
                }
                catch (Exception ex)
                {
                    // Exceptions raised while configuring or presenting are stored in the task, so
                    // they rethrow at the final await rather than inside the main-thread call.
                    tcs.TrySetException(ex);
                }
            }).ConfigureAwait(true);

            await tcs.Task.ConfigureAwait(true);
        }
    }
}

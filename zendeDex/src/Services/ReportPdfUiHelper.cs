/*
 * Runs PDF export and printing of report surfaces and turns failures into user alerts. The report
 * variants stop with an alert when no report exists or the surface is null, while the overlay
 * variants throw on a null overlay. Export writes into a per-company, per-year reports directory,
 * which it creates first, under a sanitized file name. Errors from the export service are caught
 * and alerted rather than rethrown.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using zendeDex.Services.Ui;
namespace zendeDex.Services;

/// <summary>
/// Shared UI helpers for exporting and printing report surfaces.
/// <para>This type only coordinates alerts plus save-path conventions; the actual export and printing go through <see cref="IPdfExportService"/>.</para>
/// </summary>
internal static class ReportPdfUiHelper
{
    public static async Task TryExportPdfAsync(
        object? surface,
        bool hasReport,
        IPdfExportService pdf,
        Models.Company company,
        int year,
        string suggestedFileName,
        string title)
    {
        if (!hasReport || surface is null)
        {
            await UiServiceLocator.Dialog.ShowAlertAsync(title, "Generate the report first.", "OK");
            return;
        }

        string dir = ReportOutputPaths.GetDefaultReportsDirectory(company.Name, year);
        // CreateDirectory does nothing when the folder already exists, so repeated exports reuse
        // it; failures here or in path building fall outside the try and reach the caller.
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, ReportOutputPaths.SanitizeFileName(suggestedFileName));
        try
        {
            // A default token means the export cannot be cancelled from this helper.
            await pdf.ExportReportAsync(surface, path, default(CancellationToken));
        }
        catch (Exception ex)
        {
            // Unlike printing, the export alert includes the exception message.
            await UiServiceLocator.Dialog.ShowAlertAsync(title, "Failed to export PDF: " + ex.Message, "OK");
        }
    }

    public static void TryPrint(object? surface, bool hasReport, IPdfExportService pdf, string printDescription, string title)
    {
        if (!hasReport || surface is null)
        {
            // TryPrint is synchronous, so the alert task is discarded and the method returns
            // before the user dismisses it.
            _ = UiServiceLocator.Dialog.ShowAlertAsync(title, "Generate the report first.", "OK");
            return;
        }

        try
        {
            pdf.PrintReport(surface, printDescription);
        }
        catch (Exception)
        {
            _ = UiServiceLocator.Dialog.ShowAlertAsync(title, "Failed to print report.", "OK");
        }
    }

    /// <summary>Variant for overlay surfaces that are not produced by a generated report.</summary>
    public static async Task TryExportOverlayAsync(
        object overlay,
        IPdfExportService pdf,
        Models.Company company,
        int year,
        string suggestedFileName,
        string title)
    {
        // Overlays have no generated-report precondition, so only null is rejected, by throwing
        // rather than alerting.
        System.ArgumentNullException.ThrowIfNull(overlay);
        string dir = ReportOutputPaths.GetDefaultReportsDirectory(company.Name, year);
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, ReportOutputPaths.SanitizeFileName(suggestedFileName));
        try
        {
            await pdf.ExportOverlayAsync(overlay, path, default(CancellationToken));
        }
        catch (Exception ex)
        {
            await UiServiceLocator.Dialog.ShowAlertAsync(title, "Failed to export PDF: " + ex.Message, "OK");
        }
    }

    public static void TryPrintOverlay(object overlay, IPdfExportService pdf, string printDescription, string title)
    {
        System.ArgumentNullException.ThrowIfNull(overlay);
        try
        {
            // Overlays are printed through the same PrintReport call as report surfaces.
            pdf.PrintReport(overlay, printDescription);
        }
        catch (Exception)
        {
            _ = UiServiceLocator.Dialog.ShowAlertAsync(title, "Failed to print report.", "OK");
        }
    }
}

using System.IO;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.YearEnd;
using zendeDex.Services;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.YearEnd;

/// <summary>
/// View model for previewing, exporting and printing the company's W-3 transmittal for one year.
/// </summary>
public sealed class W3PreviewViewModel : ViewModelBase
{
    private readonly W3Model _model;
    private readonly Company _company;
    private readonly IFormOverlayService _overlayService;
    private readonly IPdfExportService _pdfExportService;

    public W3PreviewViewModel(
        W3Model model,
        Company company,
        IFormOverlayService overlayService,
        IPdfExportService pdfExportService,
        Action closeWindow)
    {
        _model = model;
        _company = company;
        _overlayService = overlayService;
        _pdfExportService = pdfExportService;

        ExportCommand = new AsyncRelayCommand(ExportAsync);
        PrintCommand = new AsyncRelayCommand(PrintAsync);
        CloseCommand = new RelayCommand(closeWindow);
    }

    /// <summary>
    /// Each read calls the overlay service again, so the binding, the export and the print each get
    /// a freshly built spec from the same model.
    /// </summary>
    public object OverlayContent => BuildOverlay();

    public ICommand ExportCommand { get; }

    public ICommand PrintCommand { get; }

    public ICommand CloseCommand { get; }

    private FormOverlayRenderSpec BuildOverlay() => _overlayService.BuildW3Overlay(_model);

    private async Task ExportAsync()
    {
        var defaultDir = YearEndOutputPaths.GetDefaultYearEndDirectory(_company.Name, _model.Year);
        Directory.CreateDirectory(defaultDir);
        var defaultFileName = $"W3_{_model.Year}.pdf";

        var pickSave = UiServiceLocator.FilePicker;
        string? path;
        // With no file picker registered, the PDF goes straight to the default folder under the
        // default name, and the user is not asked for a path.
        if (pickSave != null)
        {
            path = await pickSave.PickSaveFileAsync(
                    "Export W-3 PDF",
                    defaultFileName,
                    [("PDF", new[] { "pdf" })],
                    defaultDir)
                .ConfigureAwait(true);
        }
        else
        {
            path = Path.Combine(defaultDir, defaultFileName);
        }

        // A cancelled picker gives a null or blank path, and nothing is exported.
        if (string.IsNullOrWhiteSpace(path))
            return;

        try
        {
            await _pdfExportService.ExportOverlayAsync(BuildOverlay(), path).ConfigureAwait(true);
            await UiDialogHelper.ShowInfoAsync("W-3 Preview", $"PDF exported to:\n{path}").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("W-3 Preview", $"Failed to export PDF: {ex.Message}").ConfigureAwait(true);
        }
    }

    private async Task PrintAsync()
    {
        try
        {
            // A print failure is shown to the user instead of escaping the command; a successful
            // print shows no message.
            await _pdfExportService.PrintReportAsync(BuildOverlay(), "W-3").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("W-3 Preview", $"Failed to print W-3: {ex.Message}").ConfigureAwait(true);
        }
    }
}

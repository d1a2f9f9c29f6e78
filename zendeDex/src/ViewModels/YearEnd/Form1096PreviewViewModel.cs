/*
 * Previews one Form 1096. The overlay spec is built from the model by IFormOverlayService, and
 * IPdfExportService either exports it to PDF or prints it. OverlayContent builds a new spec on
 * every read, and export and print each build their own, so all three reflect the model at the
 * time they are called.
 */
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.YearEnd;
using zendeDex.Services;
using zendeDex.Services.Ui;
using System.IO;
using Microsoft.Win32;
using zendeDex.ViewModels;

namespace zendeDex.ViewModels.YearEnd;

public sealed class Form1096PreviewViewModel : ViewModelBase
{
    private readonly Form1096Model _model;
    private readonly Company _company;
    private readonly IFormOverlayService _overlayService;
    private readonly IPdfExportService _pdfExportService;

    public Form1096PreviewViewModel(Form1096Model model, Company company, IFormOverlayService overlayService, IPdfExportService pdfExportService, Action closeWindow)
    {
        _model = model;
        _company = company;
        _overlayService = overlayService;
        _pdfExportService = pdfExportService;
        ExportCommand = new AsyncRelayCommand(ExportAsync);
        PrintCommand = new AsyncRelayCommand(PrintAsync);
        CloseCommand = new RelayCommand(closeWindow);
    }

    public object? OverlayContent => BuildOverlay();

    public ICommand ExportCommand { get; }
    public ICommand PrintCommand { get; }
    public ICommand CloseCommand { get; }

    private FormOverlayRenderSpec BuildOverlay() => _overlayService.Build1096Overlay(_model);

    /// <summary>
    /// If UiServiceLocator provides a file picker, the user chooses the path, starting in the
    /// year-end folder. Without a picker, the file goes straight to the default path with no
    /// prompt. For year 2024 that file is 1096_2024.pdf. An empty or whitespace path, such as from
    /// a cancelled picker, stops before export.
    /// </summary>
    private async Task ExportAsync()
    {
        var defaultDir = YearEndOutputPaths.GetDefaultYearEndDirectory(_company.Name, _model.Year);
        Directory.CreateDirectory(defaultDir);
        var defaultFile = $"1096_{_model.Year}.pdf";

        var picker = UiServiceLocator.FilePicker;
        string? path;
        if (picker is not null)
        {
            path = await picker.PickSaveFileAsync(
                "Export Form 1096 PDF",
                defaultFile,
                [("PDF", ["pdf"])],
                defaultDir).ConfigureAwait(true);
        }
        else
        {
            path = Path.Combine(defaultDir, defaultFile);
        }

        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        try
        {
            await _pdfExportService.ExportOverlayAsync(
                BuildOverlay(),
                path).ConfigureAwait(true);
            await UiDialogHelper.ShowInfoAsync("1096 Preview", "PDF exported to:\n" + path).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("1096 Preview", "Failed to export PDF: " + ex.Message).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Prints under the title "Form 1096" with the last two arguments null. A print failure is
    /// shown in a message and not rethrown.
    /// </summary>
    private async Task PrintAsync()
    {
        try
        {
            await _pdfExportService.PrintReportAsync(
                BuildOverlay(),
                "Form 1096",
                null,
                null).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("1096 Preview", "Failed to print: " + ex.Message).ConfigureAwait(true);
        }
    }
}

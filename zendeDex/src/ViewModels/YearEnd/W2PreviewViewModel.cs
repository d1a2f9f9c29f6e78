/*
 * Backs a preview window for one W-2 form, working like the 1099-NEC preview. The selected copy
 * letter goes with the model to the overlay service, whose render spec feeds the on-screen view,
 * PDF export and printing. Five copies are offered, A, B, C, 2 and D, starting on A. Export asks
 * for a save path through a registered file picker or falls back to the default year-end folder.
 * Errors from export or print end up in an info dialog.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.YearEnd;
using zendeDex.Services;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.YearEnd;

public sealed class W2PreviewViewModel : ViewModelBase
{
    private readonly W2Model _model;
    private readonly Company _company;
    private readonly IFormOverlayService _overlayService;
    private readonly IPdfExportService _pdfExportService;

    private string _selectedCopy = "A";

    public W2PreviewViewModel(
        W2Model model,
        Company company,
        IFormOverlayService overlayService,
        IPdfExportService pdfExportService,
        Action closeWindow)
    {
        _model = model;
        _company = company;
        _overlayService = overlayService;
        _pdfExportService = pdfExportService;

        CopyTypes = new ObservableCollection<string>
        {
            "A",
            "B",
            "C",
            "2",
            "D"
        };

        ExportCommand = new AsyncRelayCommand(ExportAsync);
        PrintCommand = new AsyncRelayCommand(PrintAsync);
        CloseCommand = new RelayCommand(closeWindow);
    }

    public ObservableCollection<string> CopyTypes { get; }

    public string SelectedCopy
    {
        get => _selectedCopy;
        set
        {
            // Re-announcing OverlayContent makes the view rebuild the overlay for the new copy
            // letter.
            if (SetProperty(ref _selectedCopy, value))
                OnPropertyChanged(nameof(OverlayContent));
        }
    }

    public object OverlayContent => BuildOverlay();

    public ICommand ExportCommand { get; }

    public ICommand PrintCommand { get; }

    public ICommand CloseCommand { get; }

    private FormOverlayRenderSpec BuildOverlay()
    {
        return _overlayService.BuildW2Overlay(_model, SelectedCopy);
    }

    private async Task ExportAsync()
    {
        var defaultDir = YearEndOutputPaths.GetDefaultYearEndDirectory(_company.Name, _model.Year);
        // Creating the folder first means the picker's start folder and the direct fallback path
        // both exist.
        Directory.CreateDirectory(defaultDir);
        // Spaces in the employee name become underscores ahead of sanitizing, giving names like
        // W2_{name}_{Year}_CopyD.pdf.
        var safeEmp = ReportOutputPaths.SanitizeFileName(_model.EmployeeName.Replace(' ', '_'));
        var defaultFileName = $"W2_{safeEmp}_{_model.Year}_Copy{SelectedCopy}.pdf";

        var pickSave = UiServiceLocator.FilePicker;
        string? path;
        if (pickSave != null)
        {
            path = await pickSave.PickSaveFileAsync(
                    "Export W-2 PDF",
                    defaultFileName,
                    [("PDF", new[] { "pdf" })],
                    defaultDir)
                .ConfigureAwait(true);
        }
        else
        {
            path = Path.Combine(defaultDir, defaultFileName);
        }
        // A blank path from the picker stops the export with nothing written.
        if (string.IsNullOrWhiteSpace(path))
            return;

        try
        {
            await _pdfExportService.ExportOverlayAsync(BuildOverlay(), path).ConfigureAwait(true);
            await UiDialogHelper.ShowInfoAsync("W-2 Preview", $"PDF exported to:\n{path}").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("W-2 Preview", $"Failed to export PDF: {ex.Message}").ConfigureAwait(true);
        }
    }

    private async Task PrintAsync()
    {
        try
        {
            // The print job title carries the copy letter, for example "W-2 Copy B".
            await _pdfExportService.PrintReportAsync(BuildOverlay(), $"W-2 Copy {SelectedCopy}").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("W-2 Preview", $"Failed to print W-2: {ex.Message}").ConfigureAwait(true);
        }
    }
}

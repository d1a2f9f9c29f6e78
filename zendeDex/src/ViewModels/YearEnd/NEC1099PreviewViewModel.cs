/*
 * Backs a preview window for one 1099-NEC form. The user picks a copy letter, and the overlay
 * service turns the model and that letter into a render spec. The view shows that spec, and export
 * and print reuse it. OverlayContent is rebuilt on every read, so a change to SelectedCopy raises
 * its change notice and the view fetches a fresh overlay. Export builds a default folder and file
 * name, asks for a save path when a file picker is registered, and writes the PDF. Both export and
 * print report failures in an info dialog instead of throwing.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.YearEnd;
using zendeDex.Services;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.YearEnd;

public sealed class NEC1099PreviewViewModel : ViewModelBase
{
    private readonly NEC1099Model _model;
    private readonly Company _company;
    private readonly IFormOverlayService _overlayService;
    private readonly IPdfExportService _pdfExportService;

    /// <summary>
    /// Starts on copy A, which is also the first entry in CopyTypes.
    /// </summary>
    private string _selectedCopy = "A";

    public NEC1099PreviewViewModel(
        NEC1099Model model,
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
            "2"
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
            // Only a real change re-announces OverlayContent. That computed property has no field
            // of its own, so without this the preview would keep showing the old copy.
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
        return _overlayService.Build1099NecOverlay(_model, SelectedCopy);
    }

    private async Task ExportAsync()
    {
        var defaultDir = YearEndOutputPaths.GetDefaultYearEndDirectory(_company.Name, _model.Year);
        // The default folder is created up front, so both the picker and the direct fallback point
        // at an existing directory.
        Directory.CreateDirectory(defaultDir);
        // A null vendor name falls back to "Vendor", and spaces become underscores ahead of
        // sanitizing, so "Acme Co" turns into "Acme_Co" for a name like
        // 1099NEC_Acme_Co_{Year}_CopyB.pdf.
        var safeVendor = ReportOutputPaths.SanitizeFileName((_model.VendorName ?? "Vendor").Replace(' ', '_'));
        var defaultFileName = $"1099NEC_{safeVendor}_{_model.Year}_Copy{SelectedCopy}.pdf";

        var pickSave = UiServiceLocator.FilePicker;
        string? path;
        // Without a registered picker, the file goes straight into the default folder under the
        // default name, with no prompt.
        if (pickSave != null)
        {
            path = await pickSave.PickSaveFileAsync(
                    "Export 1099-NEC PDF",
                    defaultFileName,
                    [("PDF", new[] { "pdf" })],
                    defaultDir)
                .ConfigureAwait(true);
        }
        else
        {
            path = Path.Combine(defaultDir, defaultFileName);
        }
        // A blank path from the picker ends the export with nothing written.
        if (string.IsNullOrWhiteSpace(path))
            return;

        try
        {
            await _pdfExportService.ExportOverlayAsync(BuildOverlay(), path).ConfigureAwait(true);
            await UiDialogHelper.ShowInfoAsync("1099-NEC Preview", $"PDF exported to:\n{path}").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("1099-NEC Preview", $"Failed to export PDF: {ex.Message}").ConfigureAwait(true);
        }
    }

    private async Task PrintAsync()
    {
        try
        {
            await _pdfExportService.PrintReportAsync(BuildOverlay(), $"1099-NEC Copy {SelectedCopy}").ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("1099-NEC Preview", $"Failed to print: {ex.Message}").ConfigureAwait(true);
        }
    }
}

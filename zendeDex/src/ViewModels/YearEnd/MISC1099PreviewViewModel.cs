/*
 * Previews one vendor's 1099-MISC for a chosen copy. Changing SelectedCopy raises a change
 * notification for OverlayContent, so a bound preview rebuilds the overlay for that copy. The
 * overlay service receives the selected copy label as it stands. Export and print also build their
 * overlay from the current copy, and the PDF file name and print title include that copy.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.YearEnd;
using zendeDex.Services;
using zendeDex.Services.Ui;
using System.IO;
using Microsoft.Win32;
using zendeDex.ViewModels;

namespace zendeDex.ViewModels.YearEnd;

public sealed class MISC1099PreviewViewModel : ViewModelBase
{
    private readonly MISC1099Model _model;
    private readonly Company _company;
    private readonly IFormOverlayService _overlayService;
    private readonly IPdfExportService _pdfExportService;
    /// <summary>
    /// Starts as "A", the first entry in CopyTypes, so the first preview shows Copy A.
    /// </summary>
    private string _selectedCopy = "A";

    public MISC1099PreviewViewModel(MISC1099Model model, Company company, IFormOverlayService overlayService, IPdfExportService pdfExportService, Action closeWindow)
    {
        _model = model;
        _company = company;
        _overlayService = overlayService;
        _pdfExportService = pdfExportService;
        // This fixed list supplies the copy labels the user can pick. Each label goes unchanged
        // into the overlay service, the file name and the print title.
        CopyTypes = new ObservableCollection<string> { "A", "B", "C", "2" };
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
            if (SetProperty(ref _selectedCopy, value))
            {
                OnPropertyChanged(nameof(OverlayContent));
            }
        }
    }

    public object? OverlayContent => BuildOverlay();
    public ICommand ExportCommand { get; }
    public ICommand PrintCommand { get; }
    public ICommand CloseCommand { get; }

    private FormOverlayRenderSpec BuildOverlay() => _overlayService.Build1099MiscOverlay(_model, SelectedCopy);

    private async Task ExportAsync()
    {
        var defaultDir = YearEndOutputPaths.GetDefaultYearEndDirectory(_company.Name, _model.Year);
        Directory.CreateDirectory(defaultDir);
        // A null vendor name becomes "Vendor", and spaces become underscores before sanitizing.
        // For example, vendor "Acme Supply" in year 2024 with copy B gives 1099MISC_<sanitized
        // Acme_Supply>_2024_CopyB.pdf.
        var safeVendor = ReportOutputPaths.SanitizeFileName((_model.VendorName ?? "Vendor").Replace(' ', '_'));
        var defaultFile = $"1099MISC_{safeVendor}_{_model.Year}_Copy{SelectedCopy}.pdf";

        // If no file picker is available, the file is written straight to the default path without
        // asking. An empty or whitespace result ends the export.
        var picker = UiServiceLocator.FilePicker;
        string? path;
        if (picker is not null)
        {
            path = await picker.PickSaveFileAsync(
                "Export 1099-MISC PDF",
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
            await UiDialogHelper.ShowInfoAsync("1099-MISC Preview", "PDF exported to:\n" + path).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("1099-MISC Preview", "Failed to export PDF: " + ex.Message).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// The print title carries the copy, for example "1099-MISC Copy B". Failures appear in a
    /// message instead of propagating.
    /// </summary>
    private async Task PrintAsync()
    {
        try
        {
            await _pdfExportService.PrintReportAsync(
                BuildOverlay(),
                "1099-MISC Copy " + SelectedCopy,
                null,
                null).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("1099-MISC Preview", "Failed to print: " + ex.Message).ConfigureAwait(true);
        }
    }
}

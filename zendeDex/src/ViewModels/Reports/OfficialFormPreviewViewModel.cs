/*
 * Holds the shared state and commands for an official-form preview window: the rendered overlay,
 * the form's field values and map key, and header text built from the company. Export and print of
 * the overlay go through ReportPdfUiHelper using the file name, description and dialog title given
 * at construction. Printing the official PDF depends on a handler that the view registers later
 * through SetOfficialWebViewPrintHandler, and until then that command stays disabled. The
 * constructor is protected, so only derived classes can create an instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Services;

namespace zendeDex.ViewModels.Reports;

public class OfficialFormPreviewViewModel : ViewModelBase
{
    /// <summary>
    /// Null until the view registers a handler, and PrintOfficialPdfCommand can execute only while
    /// it is set.
    /// </summary>
    private Func<Task>? _officialWebViewPrintAsync;
    private readonly IPdfExportService _pdfExportService;
    private readonly Company _company;
    private readonly int _year;
    private readonly string _suggestedPdfFileName;
    private readonly string _printDocumentDescription;
    private readonly string _dialogTitle;
    private string _officialSourceStatus = string.Empty;

    protected OfficialFormPreviewViewModel(
        object overlayContent,
        IPdfExportService pdfExportService,
        Company company,
        int year,
        string suggestedPdfFileName,
        string printDocumentDescription,
        string dialogTitle,
        string formDisplayName,
        string reportContextLine,
        IReadOnlyDictionary<string, string> pdfFieldValues,
        string formFieldMapKey,
        Action closeWindow)
    {
        OverlayContent = overlayContent;
        _pdfExportService = pdfExportService;
        _company = company;
        _year = year;
        _suggestedPdfFileName = suggestedPdfFileName;
        _dialogTitle = dialogTitle;
        _printDocumentDescription = printDocumentDescription;
        FormDisplayName = formDisplayName;
        ReportContextLine = reportContextLine;
        CompanyLine = BuildCompanyLine(company);
        PdfFieldValues = pdfFieldValues;
        FormFieldMapKey = formFieldMapKey;
        // Export, print and close are always executable; only the official-PDF print depends on
        // the registered handler.
        ExportCommand = new AsyncRelayCommand(ExportAsync, null);
        PrintCommand = new RelayCommand(Print, null);
        PrintOfficialPdfCommand = new AsyncRelayCommand(PrintOfficialPdfAsync, _ => _officialWebViewPrintAsync != null);
        CloseCommand = new RelayCommand(closeWindow, null);
    }

    public object OverlayContent { get; }

    public IReadOnlyDictionary<string, string> PdfFieldValues { get; }

    public string FormFieldMapKey { get; }

    public string FormDisplayName { get; }

    public string ReportContextLine { get; }

    public string CompanyLine { get; }

    public string OfficialSourceStatus
    {
        get => _officialSourceStatus;
        set => SetProperty(ref _officialSourceStatus, value, nameof(OfficialSourceStatus));
    }

    public ICommand ExportCommand { get; }

    public ICommand PrintCommand { get; }

    public ICommand PrintOfficialPdfCommand { get; }

    public void SetOfficialWebViewPrintHandler(Func<Task> printAsync)
    {
        _officialWebViewPrintAsync = printAsync;
        // Forces a re-query so the official print button enables as soon as the handler arrives.
        CommandManager.InvalidateRequerySuggested();
    }

    public ICommand CloseCommand { get; }

    private static string BuildCompanyLine(Company c)
    {
        // For example, a company with no EIN or address yields "Name   |   EIN: —   |   —".
        string ein = string.IsNullOrWhiteSpace(c.EIN) ? "—" : c.EIN;
        string address = string.IsNullOrWhiteSpace(c.Address) ? "—" : c.Address;
        return $"{c.Name}   |   EIN: {ein}   |   {address}";
    }

    private async Task ExportAsync()
    {
        await ReportPdfUiHelper.TryExportOverlayAsync(OverlayContent, _pdfExportService, _company, _year, _suggestedPdfFileName, _dialogTitle);
    }

    private void Print()
    {
        ReportPdfUiHelper.TryPrintOverlay(OverlayContent, _pdfExportService, _printDocumentDescription, _dialogTitle);
    }

    private async Task PrintOfficialPdfAsync()
    {
        // Checks again for a missing handler in case the command runs without its CanExecute being
        // re-queried.
        if (_officialWebViewPrintAsync == null)
            return;

        // ConfigureAwait(true) keeps the continuation on the UI context that started the print.
        await _officialWebViewPrintAsync.Invoke().ConfigureAwait(true);
    }
}

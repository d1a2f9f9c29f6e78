/*
 * Drives the NC-3 annual summary screen for one company. It loads the years that have report data
 * and builds an Nc3Report for the selected year through the report service. From that report it
 * offers PDF export, print, an official-form preview, e-file XML, transmission packaging and
 * submission. Report is the shared state: preview, e-file, transmission and submission stop or
 * stay disabled until it is set. The zip path saved by the transmission step is later handed to
 * the submission window, so the user must package a transmission before submitting for that window
 * to receive a path.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Models.Reports;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.EFile;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.Reports;

public class Nc3ViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IReportService _reportService;
    private readonly IPdfExportService _pdfExportService;
    private readonly IFormOverlayService _formOverlayService;
    private readonly IEFileService _eFileService;
    private readonly ITransmissionService _transmissionService;
    private readonly ISubmissionSimulatorService _submissionSimulatorService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Visual element registered through SetReportContainer; while it is null, export and print
    /// fall back to a text spec built from the report.
    /// </summary>
    private FrameworkElement? _reportContainer;

    private Nc3Report? _report;
    /// <summary>
    /// Holds the zip path from the latest successful GenerateTransmissionAsync; it starts empty and
    /// is passed unchanged to the submission window.
    /// </summary>
    private string _lastTransmissionZipPath = string.Empty;
    /// <summary>
    /// Starts at the current calendar year; LoadYearsAsync switches it to the first available year
    /// when the current year has no data.
    /// </summary>
    private int _selectedYear = DateTime.Today.Year;

    public Nc3ViewModel(
        Guid companyId,
        IReportService reportService,
        IPdfExportService pdfExportService,
        IFormOverlayService formOverlayService,
        IEFileService eFileService,
        ITransmissionService transmissionService,
        ISubmissionSimulatorService submissionSimulatorService,
        ISettingsService settingsService,
        Company company)
    {
        _companyId = companyId;
        _reportService = reportService;
        _pdfExportService = pdfExportService;
        _formOverlayService = formOverlayService;
        _eFileService = eFileService;
        _transmissionService = transmissionService;
        _submissionSimulatorService = submissionSimulatorService;
        _settingsService = settingsService;

        Company = company;

        AvailableYears = new ObservableCollection<int>();

        GenerateReportCommand = new AsyncRelayCommand(GenerateAsync);
        ExportCommand = new AsyncRelayCommand(ExportPdfAsync);
        PrintCommand = new RelayCommand(Print);
        // Preview, e-file, transmission and submission are enabled only with a report, while
        // Export and Print stay enabled and pass HasReport to ReportPdfUiHelper instead.
        PreviewOfficialFormCommand = new RelayCommand(PreviewOfficialForm, () => HasReport);
        GenerateEFileCommand = new AsyncRelayCommand(GenerateEFileAsync, _ => HasReport);
        GenerateTransmissionCommand = new AsyncRelayCommand(GenerateTransmissionAsync, _ => HasReport);
        SubmitTransmissionCommand = new RelayCommand(OpenSubmissionWindow, () => HasReport);
        OpenCalibrationCommand = new RelayCommand(OpenCalibrationWindow);

        // Started without awaiting, so the constructor returns at once and AvailableYears fills in
        // when the service call completes.
        _ = LoadYearsAsync();
    }

    public Company Company { get; }

    public ObservableCollection<int> AvailableYears { get; }

    public int SelectedYear
    {
        get => _selectedYear;
        set => SetProperty(ref _selectedYear, value);
    }

    public Nc3Report? Report
    {
        get => _report;
        private set
        {
            // SetProperty returns true only when the value changed; only then is HasReport raised
            // and WPF asked to requery CanExecute, so the report-dependent commands enable or
            // disable.
            if (SetProperty(ref _report, value))
            {
                OnPropertyChanged(nameof(HasReport));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool HasReport => Report != null;

    public ICommand GenerateReportCommand { get; }
    public ICommand ExportCommand { get; }
    public ICommand PrintCommand { get; }
    public ICommand PreviewOfficialFormCommand { get; }
    public ICommand GenerateEFileCommand { get; }
    public ICommand GenerateTransmissionCommand { get; }
    public ICommand SubmitTransmissionCommand { get; }
    public ICommand OpenCalibrationCommand { get; }
    public bool IsFormCalibrationSupported => PlatformFeatures.SupportsFormCalibration;


    public void SetReportContainer(FrameworkElement element)
    {
        _reportContainer = element;
    }

    /// <summary>
    /// Replaces the year list with the service result. SelectedYear changes only when the list is
    /// non-empty and lacks the current choice: with today in 2025 and years [2024, 2023] it becomes
    /// 2024, the first item in service order. An empty list leaves the year untouched.
    /// </summary>
    private async Task LoadYearsAsync() {
        System.Collections.Generic.IReadOnlyList<int> years = await _reportService.GetAvailableReportYearsAsync(_companyId);
        AvailableYears.Clear();
        foreach (int year in years)
        {
            AvailableYears.Add(year);
        }

        if (AvailableYears.Count > 0 && !AvailableYears.Contains(SelectedYear))
        {
            SelectedYear = AvailableYears[0];
        }
    }

    /// <summary>
    /// On success the new report replaces the old one; on failure the previous Report is kept and
    /// only the exception message is shown in a warning box.
    /// </summary>
    private async Task GenerateAsync() {
        try {
            Nc3Report report = await _reportService.GenerateNc3Async(_companyId, SelectedYear);
            Report = report;
        } catch (Exception ex) {
            MessageBox.Show(ex.Message, "NC-3 Summary", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private async Task ExportPdfAsync()
    {
        // Prefers the generated report's year, so changing the year picker after generating does
        // not rename the file: a 2023 report with SelectedYear 2024 still exports NC3_2023.pdf.
        int year = Report?.Year ?? SelectedYear;
        string fileName = $"NC3_{year}.pdf";
        await ReportPdfUiHelper.TryExportPdfAsync(
            GetExportSurface(),
            HasReport,
            _pdfExportService,
            Company,
            year,
            fileName,
            "NC-3 Summary");
    }

    private void Print()
    {
        ReportPdfUiHelper.TryPrint(
            GetExportSurface(),
            HasReport,
            _pdfExportService,
            "NC-3 Summary",
            "NC-3 Summary");
    }

    /// <summary>
    /// The on-screen visual when the view has registered one; otherwise the results as a plain
    /// text PDF spec, as the NC-5 screen does (nothing calls SetReportContainer today).
    /// </summary>
    private object? GetExportSurface()
    {
        // Returns the container whenever one is set, and null when there is neither report nor
        // container; the text spec is built only with a report and no container.
        if (Report is null || _reportContainer is not null)
            return _reportContainer;
        // Amounts use the current culture's currency format (:C), and the empty line separates the
        // figures from the disclaimer.
        return new PdfTextDocumentSpec
        {
            Title = AppResources.Nc3_InternalTitle,
            Lines =
            [
                Company?.Name ?? string.Empty,
                $"{AppResources.Common_Year}: {Report.Year}",
                $"{AppResources.Nc3_TotalNcWithholding}: {Report.TotalStateWithholding:C}",
                $"{AppResources.Nc3_TotalWages}: {Report.TotalWages:C}",
                $"{AppResources.Nc3_EmployeesWithPay}: {Report.EmployeeCount}",
                string.Empty,
                AppResources.Nc3_Disclaimer
            ]
        };
    }

    private void PreviewOfficialForm()
    {
        if (Report == null) {
            return;
        }

        // The overlay is built before the modal opens and handed to the preview with the same
        // report and company; ShowAsync is not awaited, so this method returns right away.
        FormOverlayRenderSpec overlay = _formOverlayService.BuildNc3Overlay(Report, Company);
        ModalModuleHost.ShowAsync("NC-3 (official overlay)", close =>
            new Nc3PreviewViewModel(overlay, _pdfExportService, _formOverlayService, Company, Report, close));
    }

    private async Task GenerateEFileAsync()
    {
        if (Report == null) {
            return;
        }

        try {
            // Sets the company on the shared e-file service before each generation; the
            // transmission path repeats this step.
            _eFileService.SetCompanyContext(Company);
            string xml = await _eFileService.GenerateNc3XmlAsync(Report);
            // The schema is resolved under Resources/Schemas beside the running application's base
            // directory.
            string schemaPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Schemas", "NC3.xsd");
            bool valid = await _eFileService.ValidateXmlAsync(xml, schemaPath);
            // Invalid XML is reported with every entry of ValidationErrors on its own line, and
            // nothing is previewed or offered for saving.
            if (!valid)
            {
                string errors = string.Join(Environment.NewLine, _eFileService.ValidationErrors);
                MessageBox.Show(
                    $"XML validation failed:{Environment.NewLine}{errors}",
                    "NC-3 E-File",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // The XML preview receives a default folder derived from company name and report year,
            // plus NC3.xml, as save suggestions.
            string defaultDir = EFileOutputPaths.GetDefaultEFileDirectory(Company.Name, Report.Year);
            string defaultFile = "NC3.xml";
            ModalModuleHost.ShowAsync("NC-3 E-File XML", close =>
                new XmlPreviewViewModel(xml, "NC-3 E-File XML", _eFileService, defaultDir, defaultFile, close));
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"Failed to generate e-file XML: {ex.Message}",
                "NC-3 E-File",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Repeats the generation and schema check of GenerateEFileAsync, then wraps the payload in an
    /// envelope, asks for a zip location and packages both files. Every early return (invalid XML,
    /// declined confirmation, cancelled save dialog) leaves _lastTransmissionZipPath unchanged.
    /// </summary>
    private async Task GenerateTransmissionAsync()
    {
        if (Report == null) {
            return;
        }

        try
        {
            _eFileService.SetCompanyContext(Company);
            string payloadXml = await _eFileService.GenerateNc3XmlAsync(Report);
            string schemaPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Schemas", "NC3.xsd");
            bool valid = await _eFileService.ValidateXmlAsync(payloadXml, schemaPath);
            if (!valid)
            {
                string errors = string.Join(Environment.NewLine, _eFileService.ValidationErrors);
                await UiDialogHelper.ShowInfoAsync(
                    "NC-3 Transmission",
                    $"XML validation failed:{Environment.NewLine}{errors}");
                return;
            }

            // Timestamped in UTC at build time; the ERO name, ID and PIN begin as the fixed
            // strings shown here.
            var meta = new TransmissionMetadata
            {
                TimestampUtc = DateTime.UtcNow,
                SoftwareId = "zendeDex",
                SoftwareVersion = ServiceBureauTransmissionHelper.ResolveSoftwareVersion(),
                EmployerEIN = Company.EIN ?? string.Empty,
                EmployerName = Company.Name,
                EmployerAddress = Company.Address ?? string.Empty,
                ReturnType = "NC3",
                TaxYear = Report.Year,
                Period = "Annual",
                EroName = "ERO_PLACEHOLDER",
                EroId = "ERO_ID_PLACEHOLDER",
                EmployerPin = "PIN_PLACEHOLDER"
            };

            AppSettings appSettings = await _settingsService.LoadAsync();
            string? irsSoftwareId = await ServiceBureauTransmissionHelper.GetIrsSoftwareIdFromVaultAsync(
                App.CredentialVaultService,
                _companyId);
            // Runs after meta is fully initialized, so the values from settings and the
            // vault-stored software ID are applied onto the finished object.
            ServiceBureauTransmissionHelper.ApplyFromAppSettings(appSettings, meta, irsSoftwareId);

            // If the ERO fields still match the fixed values, the user must answer Yes to go on;
            // No ends the method before any envelope or file is created.
            if (ServiceBureauTransmissionHelper.UsesPlaceholderEro(meta))
            {
                if (!await UiDialogHelper.ShowYesNoAsync(
                        AppResources.ServiceBureau_TransmissionEroNotConfiguredTitle,
                        AppResources.ServiceBureau_TransmissionEroNotConfiguredPrompt))
                {
                    return;
                }
            }

            string envelopeXml = await _transmissionService.BuildNcEnvelopeAsync(payloadXml, meta);
            string startFolder = TransmissionOutputPaths.GetDefaultTransmissionDirectory(Company.Name, Report.Year);
            // Makes sure the start folder exists before the save dialog opens in it; an existing
            // folder is left as it is.
            Directory.CreateDirectory(startFolder);

            string? zipPath = await TransmissionDialogHelper.PickSaveZipAsync(
                "NC-3 Transmission", "NC3_Transmission.zip", startFolder);
            // A cancelled or blank dialog result stops the method before anything is packaged.
            if (string.IsNullOrWhiteSpace(zipPath))
            {
                return;
            }

            // The path returned by PackageAsZipAsync replaces the picked one and is kept for
            // OpenSubmissionWindow.
            zipPath = await _transmissionService.PackageAsZipAsync(envelopeXml, payloadXml, zipPath);
            _lastTransmissionZipPath = zipPath;

            await UiDialogHelper.ShowInfoAsync(
                "NC-3 Transmission",
                $"Transmission package created:{Environment.NewLine}{zipPath}");

            ModalModuleHost.ShowAsync("NC-3 Transmission Preview", close =>
                new TransmissionPreviewViewModel("NC-3 Transmission Preview", envelopeXml, payloadXml, meta, zipPath, close));
        }
        catch (Exception ex)
        {
            // Any failure, whether in XML generation, settings loading, vault lookup or zip
            // writing, is shown in the same info dialog used for success.
            await UiDialogHelper.ShowInfoAsync(
                "NC-3 Transmission",
                $"Failed to generate transmission package: {ex.Message}");
        }
    }

    private void OpenSubmissionWindow()
    {
        if (Report == null) {
            return;
        }

        try {
            // Passes the remembered zip path, which stays empty unless a package was created
            // during this view model's lifetime, along with the NC3 form code and the report year.
            ModalModuleHost.ShowAsync(AppResources.SubmissionWindow_Title, close =>
                new SubmissionViewModel(
                    _companyId,
                    Company,
                    _submissionSimulatorService,
                    _eFileService,
                    _lastTransmissionZipPath,
                    "NC3",
                    Report.Year,
                    "Annual",
                    close));
        }
        catch (Exception ex)
        {
            string msg = ex.InnerException?.Message ?? ex.Message;
            MessageBox.Show(
                $"Unable to open submission window: {msg}",
                "NC-3 Submission",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void OpenCalibrationWindow()
    {
        // Uses the app-wide field map service when one is set, otherwise a new
        // FormFieldMapService; the calibration view is keyed by form code NC3.
        IFormFieldMapService mapService = App.FormFieldMapService ?? new FormFieldMapService();
        ModalModuleHost.ShowAsync("NC-3 calibration", close =>
            new zendeDex.ViewModels.Calibration.FormCalibrationViewModel("NC3", "NC-3", mapService, close));
    }
}

/*
 * Backs the NC-5 summary screen. The user picks a year and either a month or a quarter, and
 * GenerateAsync asks the report service for an Nc5Report. Once Report is set, the export, print,
 * official-form preview, e-file XML, transmission and submission commands become executable. Each
 * picker option property is derived from its raw selection, and the two raise change notifications
 * for each other. The e-file and transmission paths both build and schema-check the same NC-5 XML
 * before opening a modal, and the transmission path records the zip path it writes so the
 * submission window can receive it later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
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
using zendeDex.ViewModels.Calibration;

namespace zendeDex.ViewModels.Reports;

public partial class Nc5ViewModel : ViewModelBase
{
    /// <summary>
    /// Scopes the year list, report generation, vault lookup and submission; it is kept separately
    /// from the Company object, which supplies names, EIN and address.
    /// </summary>
    private readonly Guid _companyId;
    private readonly IReportService _reportService;
    private readonly IPdfExportService _pdfExportService;
    private readonly IFormOverlayService _formOverlayService;
    private readonly IEFileService _eFileService;
    private readonly ITransmissionService _transmissionService;
    private readonly ISubmissionSimulatorService _submissionSimulatorService;
    private readonly ISettingsService _settingsService;
    /// <summary>
    /// Supplied by the view through SetReportContainer; while it is null, export and print fall
    /// back to the plain-text spec from BuildPdfDocumentSpec.
    /// </summary>
    private FrameworkElement? _reportContainer;
    private Nc5PeriodKind _periodKind;
    private Nc5Report? _report;
    private bool _isBusy;
    /// <summary>
    /// Empty until GenerateTransmissionAsync writes a package, and passed as it stands to the
    /// submission window.
    /// </summary>
    private string _lastTransmissionZipPath = string.Empty;
    private int _selectedYear = DateTime.Today.Year;
    private int _selectedMonth = DateTime.Today.Month;
    /// <summary>
    /// Integer division maps months 1–3 to quarter 1, and so on; for example, August (8) gives
    /// (8-1)/3 = 2, plus 1, which is quarter 3.
    /// </summary>
    private int _selectedQuarter = (DateTime.Today.Month - 1) / 3 + 1;
    private string _statusMessage = string.Empty;

    /// <summary>
    /// Holds the raw enum choices; PeriodTypeOptions carries the same two values paired with
    /// localized labels.
    /// </summary>
    public Nc5PeriodKind[] PeriodKindOptions { get; } = { Nc5PeriodKind.Month, Nc5PeriodKind.Quarter };

    public Nc5ViewModel(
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
        PeriodTypeOptions =
        [
            new Nc5PickerOption<Nc5PeriodKind>(Nc5PeriodKind.Month, AppResources.Nc5_PeriodMonthly),
            new Nc5PickerOption<Nc5PeriodKind>(Nc5PeriodKind.Quarter, AppResources.Nc5_PeriodQuarterly)
        ];
        MonthOptions = BuildMonthOptions();
        QuarterOptions = BuildQuarterOptions();
        // Generation is blocked only while busy, and the remaining commands only need a report.
        // They re-evaluate when the Report or IsBusy setters call
        // CommandManager.InvalidateRequerySuggested.
        GenerateReportCommand = new AsyncRelayCommand(GenerateAsync, _ => !IsBusy);
        ExportCommand = new AsyncRelayCommand(ExportPdfAsync, _ => HasReport);
        PrintCommand = new RelayCommand(Print, () => HasReport);
        PreviewOfficialFormCommand = new RelayCommand(PreviewOfficialForm, () => HasReport);
        GenerateEFileCommand = new AsyncRelayCommand(GenerateEFileAsync, _ => HasReport);
        GenerateTransmissionCommand = new AsyncRelayCommand(GenerateTransmissionAsync, _ => HasReport);
        SubmitTransmissionCommand = new RelayCommand(OpenSubmissionWindow, () => HasReport);
        // With no predicate, the command is always executable.
        OpenCalibrationCommand = new RelayCommand(OpenCalibrationWindow, null);
        // The returned task is not awaited, so the constructor returns before AvailableYears is
        // filled.
        LoadYearsAsync();
    }

    public IReadOnlyList<Nc5PickerOption<Nc5PeriodKind>> PeriodTypeOptions { get; }

    public IReadOnlyList<Nc5PickerOption<int>> MonthOptions { get; }

    public IReadOnlyList<Nc5PickerOption<int>> QuarterOptions { get; }

    public Company Company { get; }

    public ObservableCollection<int> AvailableYears { get; }

    public string CompanyDisplay => Company.Name;

    /// <summary>
    /// The same dash stands in for a blank EIN in the PDF text spec built below.
    /// </summary>
    public string CompanyEinDisplay => !string.IsNullOrWhiteSpace(Company.EIN) ? Company.EIN : "—";

    public bool IsMonthPeriod => PeriodKind == Nc5PeriodKind.Month;

    public bool IsQuarterPeriod => PeriodKind == Nc5PeriodKind.Quarter;

    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);

    public int SelectedYear
    {
        get => _selectedYear;
        set => SetProperty(ref _selectedYear, value, nameof(SelectedYear));
    }

    public Nc5PeriodKind PeriodKind
    {
        get => _periodKind;
        set
        {
            // Dependent notifications fire only when SetProperty reports that the value actually
            // changed.
            if (!SetProperty(ref _periodKind, value, nameof(PeriodKind)))
                return;

            OnPropertyChanged(nameof(IsMonthPeriod));
            OnPropertyChanged(nameof(IsQuarterPeriod));
            OnPropertyChanged(nameof(SelectedPeriodTypeOption));
        }
    }

    public Nc5PickerOption<Nc5PeriodKind>? SelectedPeriodTypeOption
    {
        // Computed from PeriodKind rather than stored, so the combo box selection cannot drift
        // from the raw value.
        get => PeriodTypeOptions.FirstOrDefault(option => option.Value == PeriodKind);
        set
        {
            // A null selection is ignored, and an unchanged value is skipped to avoid re-raising
            // notifications.
            if (value is null || PeriodKind == value.Value)
                return;

            PeriodKind = value.Value;
            OnPropertyChanged(nameof(SelectedPeriodTypeOption));
        }
    }

    public int SelectedMonth
    {
        get => _selectedMonth;
        set
        {
            if (!SetProperty(ref _selectedMonth, value, nameof(SelectedMonth)))
                return;

            OnPropertyChanged(nameof(SelectedMonthOption));
        }
    }

    public Nc5PickerOption<int>? SelectedMonthOption
    {
        // Month values run 1–12, so every valid SelectedMonth finds its option here; any other
        // value yields null.
        get => MonthOptions.FirstOrDefault(option => option.Value == SelectedMonth);
        set
        {
            if (value is null || SelectedMonth == value.Value)
                return;

            SelectedMonth = value.Value;
            OnPropertyChanged(nameof(SelectedMonthOption));
        }
    }

    public int SelectedQuarter
    {
        get => _selectedQuarter;
        set
        {
            if (!SetProperty(ref _selectedQuarter, value, nameof(SelectedQuarter)))
                return;

            OnPropertyChanged(nameof(SelectedQuarterOption));
        }
    }

    public Nc5PickerOption<int>? SelectedQuarterOption
    {
        get => QuarterOptions.FirstOrDefault(option => option.Value == SelectedQuarter);
        set
        {
            if (value is null || SelectedQuarter == value.Value)
                return;

            SelectedQuarter = value.Value;
            OnPropertyChanged(nameof(SelectedQuarterOption));
        }
    }

    public Nc5Report? Report
    {
        get => _report;
        private set
        {
            // Only a real change notifies HasReport and forces WPF to re-query CanExecute, so
            // report-dependent buttons enable or disable as soon as a report appears or is
            // cleared.
            if (SetProperty(ref _report, value, nameof(Report)))
            {
                OnPropertyChanged(nameof(HasReport));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool HasReport => Report != null;

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // Re-querying here re-enables GenerateReportCommand when a run finishes.
            if (SetProperty(ref _isBusy, value, nameof(IsBusy)))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set
        {
            if (SetProperty(ref _statusMessage, value, nameof(StatusMessage)))
                OnPropertyChanged(nameof(HasStatusMessage));
        }
    }

    public ICommand GenerateReportCommand { get; }

    public ICommand ExportCommand { get; }

    public ICommand PrintCommand { get; }

    public ICommand PreviewOfficialFormCommand { get; }

    public ICommand GenerateEFileCommand { get; }

    public ICommand GenerateTransmissionCommand { get; }

    public ICommand SubmitTransmissionCommand { get; }

    public ICommand OpenCalibrationCommand { get; }

    public bool IsFormCalibrationSupported => PlatformFeatures.SupportsFormCalibration;

    /// <summary>
    /// The view calls this to hand over its rendered report element, which exports and prints then
    /// use instead of the text spec.
    /// </summary>
    public void SetReportContainer(FrameworkElement element)
    {
        _reportContainer = element;
    }

    private static IReadOnlyList<Nc5PickerOption<int>> BuildMonthOptions()
    {
        // Month names follow the current culture at the time the view model is built; the option
        // values stay 1–12 whatever the language.
        var culture = CultureInfo.CurrentCulture;
        return Enumerable.Range(1, 12)
            .Select(month => new Nc5PickerOption<int>(month, culture.DateTimeFormat.GetMonthName(month)))
            .ToArray();
    }

    private static IReadOnlyList<Nc5PickerOption<int>> BuildQuarterOptions()
    {
        return
        [
            new Nc5PickerOption<int>(1, "Q1 (Jan–Mar)"),
            new Nc5PickerOption<int>(2, "Q2 (Apr–Jun)"),
            new Nc5PickerOption<int>(3, "Q3 (Jul–Sep)"),
            new Nc5PickerOption<int>(4, "Q4 (Oct–Dec)")
        ];
    }

    /// <summary>
    /// Replaces the year list with the years the service returns. If the current SelectedYear is
    /// not among them, the first returned year is selected instead. An empty result leaves
    /// SelectedYear at today's year.
    /// </summary>
    private async Task LoadYearsAsync()
    {
        var years = await _reportService.GetAvailableReportYearsAsync(_companyId, CancellationToken.None);
        AvailableYears.Clear();
        foreach (var year in years)
            AvailableYears.Add(year);

        if (AvailableYears.Count > 0 && !AvailableYears.Contains(SelectedYear))
            SelectedYear = AvailableYears[0];
    }

    private async Task GenerateAsync()
    {
        // Acts as a second guard besides CanExecute, so an overlapping call returns at once.
        if (IsBusy)
            return;

        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            // Only the selection that matches the period kind is sent, month 1–12 or quarter 1–4;
            // the other one is ignored.
            var period = PeriodKind == Nc5PeriodKind.Month
                ? new Nc5Period(Nc5PeriodKind.Month, SelectedMonth)
                : new Nc5Period(Nc5PeriodKind.Quarter, SelectedQuarter);
            var report = await _reportService.GenerateNc5Async(_companyId, SelectedYear, period, CancellationToken.None);
            Report = report;
            // A null report leaves the status blank; otherwise the status shows the localized
            // results label followed by the report's period text.
            StatusMessage = Report == null ? string.Empty : AppResources.Common_Results + ": " + Report.Period;
        }
        catch (Exception ex)
        {
            // Clearing Report on failure disables every report-dependent command, so nothing can
            // act on a previous result.
            Report = null;
            StatusMessage = ex.Message;
            await UiDialogHelper.ShowInfoAsync("NC-5 Summary", ex.Message).ConfigureAwait(true);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The name is built from the current picker selections, not from the report's own year and
    /// period. Changing the pickers after generating therefore changes the suggested name. Months
    /// are zero-padded, so month 3 gives M03, while quarter 2 gives Q2.
    /// </summary>
    private string SuggestedNc5FileName()
    {
        string periodPart = PeriodKind == Nc5PeriodKind.Month ? $"M{SelectedMonth:00}" : $"Q{SelectedQuarter}";
        return $"NC5_{SelectedYear}_{periodPart}.pdf";
    }

    /// <summary>
    /// Uses the same period part as the PDF name and differs only in its .xml extension.
    /// </summary>
    private string SuggestedNc5XmlFileName()
    {
        string periodPart = PeriodKind == Nc5PeriodKind.Month ? $"M{SelectedMonth:00}" : $"Q{SelectedQuarter}";
        return $"NC5_{SelectedYear}_{periodPart}.xml";
    }

    /// <summary>
    /// Adds the Official prefix so the overlay PDF does not collide with the summary PDF of the
    /// same period.
    /// </summary>
    private string SuggestedNc5OfficialFileName()
    {
        string periodPart = PeriodKind == Nc5PeriodKind.Month ? $"M{SelectedMonth:00}" : $"Q{SelectedQuarter}";
        return $"NC5_Official_{SelectedYear}_{periodPart}.pdf";
    }

    /// <summary>
    /// Prefers the on-screen element so the output matches what the user sees, and returns null
    /// when there is no report to export.
    /// </summary>
    private object? GetExportSurface()
    {
        if (Report == null)
            return null;

        if (_reportContainer != null)
            return _reportContainer;

        return BuildPdfDocumentSpec();
    }

    private PdfTextDocumentSpec BuildPdfDocumentSpec()
    {
        var culture = CultureInfo.CurrentCulture;
        // The null-forgiving access on Report relies on GetExportSurface returning before this
        // call whenever Report is null; the currency is formatted with the current culture.
        return new PdfTextDocumentSpec
        {
            Title = AppResources.Nc5_InternalTitle,
            Lines =
            [
                Company.Name,
                "EIN: " + CompanyEinDisplay,
                string.Empty,
                $"{AppResources.Common_Year}: {Report!.Year}",
                AppResources.Common_Period + ": " + Report.Period,
                AppResources.Nc5_TotalNcWithholding + ": " + Report.TotalStateWithholding.ToString("C", culture),
                string.Empty,
                AppResources.Nc5_Disclaimer
            ]
        };
    }

    private async Task ExportPdfAsync()
    {
        // HasReport is passed along with the surface, and the year argument comes from the picker
        // rather than from the report.
        await ReportPdfUiHelper.TryExportPdfAsync(GetExportSurface(), HasReport, _pdfExportService, Company, SelectedYear, SuggestedNc5FileName(), "NC-5 Summary");
    }

    private void Print()
    {
        ReportPdfUiHelper.TryPrint(GetExportSurface(), HasReport, _pdfExportService, "NC-5 Summary", "NC-5 Summary");
    }

    private void PreviewOfficialForm()
    {
        if (Report == null)
            return;

        // The overlay is built once from the current report and company, and the preview view
        // model then receives it together with the report itself.
        FormOverlayRenderSpec overlay = _formOverlayService.BuildNc5Overlay(Report, Company);
        // ShowAsync takes a factory that receives the window's close action, so the preview view
        // model can close its own window.
        ModalModuleHost.ShowAsync("NC-5 (official overlay)", close =>
            new Nc5PreviewViewModel(overlay, _pdfExportService, _formOverlayService, Company, SelectedYear, SuggestedNc5OfficialFileName(), Report.Period, Report, close));
    }

    private async Task GenerateEFileAsync()
    {
        if (Report == null)
            return;

        try
        {
            // The e-file service keeps the company context as state, so it is set before each
            // generation call, both here and in the transmission path.
            _eFileService.SetCompanyContext(Company);
            string xml = await _eFileService.GenerateNc5XmlAsync(Report);
            // The schema is resolved relative to the application's base directory.
            string schemaPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Schemas", "NC5.xsd");
            if (!await _eFileService.ValidateXmlAsync(xml, schemaPath))
            {
                // ValidationErrors is read from the service after the failed validation call and
                // shown one error per line; no preview opens.
                string errors = string.Join(Environment.NewLine, _eFileService.ValidationErrors);
                await UiDialogHelper.ShowInfoAsync("NC-5 E-File", "XML validation failed:" + Environment.NewLine + errors).ConfigureAwait(true);
                return;
            }

            // The default folder uses the report's year, while the file name uses the picker
            // selections.
            string defaultDir = EFileOutputPaths.GetDefaultEFileDirectory(Company.Name, Report.Year);
            string defaultFile = SuggestedNc5XmlFileName();
            ModalModuleHost.ShowAsync("NC-5 E-File XML", close =>
                new XmlPreviewViewModel(xml, "NC-5 E-File XML", _eFileService, defaultDir, defaultFile, close));
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("NC-5 E-File", "Failed to generate e-file XML: " + ex.Message).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Validates the NC-5 XML, wraps it in the NC envelope with the service bureau metadata and
    /// packages both into the zip the user picks; the submission window sends that zip.
    /// </summary>
    private async Task GenerateTransmissionAsync()
    {
        if (Report == null)
            return;

        try
        {
            _eFileService.SetCompanyContext(Company);
            // Builds and validates the same payload as the e-file path, and a failed validation
            // stops before any metadata or envelope is built.
            string payloadXml = await _eFileService.GenerateNc5XmlAsync(Report);
            string schemaPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Schemas", "NC5.xsd");
            if (!await _eFileService.ValidateXmlAsync(payloadXml, schemaPath))
            {
                string errors = string.Join(Environment.NewLine, _eFileService.ValidationErrors);
                await UiDialogHelper.ShowInfoAsync("NC-5 Transmission", "XML validation failed:" + Environment.NewLine + errors).ConfigureAwait(true);
                return;
            }

            // The three ERO and PIN fields start with fixed marker strings. ApplyFromAppSettings
            // may overwrite fields from the settings and from the vault-stored software ID, after
            // which UsesPlaceholderEro decides whether the user must confirm.
            var meta = new TransmissionMetadata
            {
                TimestampUtc = DateTime.UtcNow,
                SoftwareId = "zendeDex",
                SoftwareVersion = ServiceBureauTransmissionHelper.ResolveSoftwareVersion(),
                EmployerEIN = Company.EIN ?? string.Empty,
                EmployerName = Company.Name,
                EmployerAddress = Company.Address ?? string.Empty,
                ReturnType = "NC5",
                TaxYear = Report.Year,
                Period = Report.Period,
                EroName = "ERO_PLACEHOLDER",
                EroId = "ERO_ID_PLACEHOLDER",
                EmployerPin = "PIN_PLACEHOLDER"
            };

            AppSettings appSettings = await _settingsService.LoadAsync();
            // The software ID is looked up per company in the app's credential vault; it may be
            // null and is passed on as such.
            string? irsSoftwareId = await ServiceBureauTransmissionHelper.GetIrsSoftwareIdFromVaultAsync(App.CredentialVaultService, _companyId);
            ServiceBureauTransmissionHelper.ApplyFromAppSettings(appSettings, meta, irsSoftwareId);
            // Declining the prompt returns before the envelope is built or any folder or file is
            // created.
            if (ServiceBureauTransmissionHelper.UsesPlaceholderEro(meta)
                && !await UiDialogHelper.ShowYesNoAsync(
                    AppResources.ServiceBureau_TransmissionEroNotConfiguredTitle,
                    AppResources.ServiceBureau_TransmissionEroNotConfiguredPrompt))
            {
                return;
            }

            string envelopeXml = await _transmissionService.BuildNcEnvelopeAsync(payloadXml, meta);
            string startFolder = TransmissionOutputPaths.GetDefaultTransmissionDirectory(Company.Name, Report.Year);
            // Ensures the save dialog can open in the default folder; the call has no effect if
            // the folder already exists.
            Directory.CreateDirectory(startFolder);
            string? zipPath = await TransmissionDialogHelper.PickSaveZipAsync("NC-5 Transmission", "NC5_Transmission.zip", startFolder);
            // A cancelled save dialog ends the command without writing anything.
            if (string.IsNullOrWhiteSpace(zipPath))
                return;

            // The path returned by the service replaces the picked one, and that returned path is
            // what gets stored, shown and previewed.
            zipPath = await _transmissionService.PackageAsZipAsync(envelopeXml, payloadXml, zipPath);
            // The submission window opened later receives this path.
            _lastTransmissionZipPath = zipPath;
            await UiDialogHelper.ShowInfoAsync("NC-5 Transmission", $"Transmission package created:{Environment.NewLine}{zipPath}").ConfigureAwait(true);
            ModalModuleHost.ShowAsync("NC-5 Transmission Preview", close =>
                new TransmissionPreviewViewModel("NC-5 Transmission Preview", envelopeXml, payloadXml, meta, zipPath, close));
        }
        catch (Exception ex)
        {
            await UiDialogHelper.ShowInfoAsync("NC-5 Transmission", "Failed to generate transmission package: " + ex.Message).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Passes _lastTransmissionZipPath, which is empty if no package has been built by this view
    /// model yet.
    /// </summary>
    private void OpenSubmissionWindow()
    {
        if (Report == null)
            return;

        try
        {
            ModalModuleHost.ShowAsync(AppResources.SubmissionWindow_Title, close =>
                new SubmissionViewModel(_companyId, Company, _submissionSimulatorService, _eFileService, _lastTransmissionZipPath, "NC5", Report.Year, Report.Period, close));
        }
        catch (Exception ex)
        {
            // An inner exception's message is preferred, since a failure inside the factory may
            // surface wrapped.
            string message = ex.InnerException?.Message ?? ex.Message;
            UiDialogHelper.ShowInfoAsync("NC-5 Submission", "Unable to open submission window: " + message);
        }
    }

    private void OpenCalibrationWindow()
    {
        // Uses the app-wide map service when one exists, and otherwise a new FormFieldMapService.
        IFormFieldMapService mapService = App.FormFieldMapService ?? new FormFieldMapService();
        ModalModuleHost.ShowAsync("NC-5 calibration", close =>
            new FormCalibrationViewModel("NC5", "NC-5", mapService, close));
    }
}

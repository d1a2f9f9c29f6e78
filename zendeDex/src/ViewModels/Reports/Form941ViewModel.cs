/*
 * Drives the Form 941 quarterly summary screen. It loads the company's report years, asks the
 * report service for a Form 941 report for the selected year and quarter, and from that report
 * offers PDF export and printing, an official-form overlay preview, schema-validated e-file XML, a
 * zipped transmission package and a submission window. Actions after generation read the Report
 * property, and four commands are enabled only while it is non-null. The Report setter re-queries
 * those commands when the report changes. The transmission step stores the zip path it created,
 * which the submission window later receives. Failures are caught and shown in dialogs.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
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
using zendeDex.Services.Ui.Compat;
using zendeDex.ViewModels.Calibration;

namespace zendeDex.ViewModels.Reports;

/// <summary>
/// Each instance keeps its own selected year and quarter, generated report and last transmission
/// path.
/// </summary>
public class Form941ViewModel : ViewModelBase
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
    /// Set by the view through SetReportContainer; when present, export and print use this visual
    /// instead of a text spec.
    /// </summary>
    private FrameworkElement? _reportContainer;
    private Form941Report? _report;
    /// <summary>
    /// Empty until a transmission zip is packaged; then it holds the path returned by the
    /// transmission service.
    /// </summary>
    private string _lastTransmissionZipPath = string.Empty;
    private int _selectedYear = DateTime.Today.Year;
    /// <summary>
    /// Current calendar quarter from the month: August gives ((8 - 1) / 3) + 1 = 2 + 1 = 3, and
    /// December gives (11 / 3) + 1 = 4.
    /// </summary>
    private int _selectedQuarter = ((DateTime.Today.Month - 1) / 3) + 1;

    public Form941ViewModel(
        Guid companyId,
        IReportService reportService,
        IPdfExportService pdfExportService,
        IFormOverlayService formOverlayService,
        IEFileService eFileService,
        ITransmissionService transmissionService,
        ISubmissionSimulatorService submissionSimulatorService,
        ISettingsService settingsService,
        Company? company)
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
        // Fixed list of quarters 1 to 4; unlike years, it is not loaded from the service.
        AvailableQuarters = new ObservableCollection<int> { 1, 2, 3, 4 };
        GenerateReportCommand = new AsyncRelayCommand(GenerateAsync);
        ExportCommand = new AsyncRelayCommand(ExportPdfAsync);
        PrintCommand = new RelayCommand(Print);
        PreviewOfficialFormCommand = new RelayCommand(PreviewOfficialForm, () => HasReport);
        // The preview, e-file, transmission and submit commands are enabled only while HasReport
        // is true and are re-queried when Report changes.
        GenerateEFileCommand = new AsyncRelayCommand(GenerateEFileAsync, _ => HasReport);
        GenerateTransmissionCommand = new AsyncRelayCommand(GenerateTransmissionAsync, _ => HasReport);
        SubmitTransmissionCommand = new RelayCommand(OpenSubmissionWindow, () => HasReport);
        // Calibration has no CanExecute gate and works without a report.
        OpenCalibrationCommand = new RelayCommand(OpenCalibrationWindow);

        // Not awaited, so the constructor returns before the years arrive; the collection raises
        // change notifications as it fills.
        _ = LoadYearsAsync();
    }

    public Company? Company { get; }
    public ObservableCollection<int> AvailableYears { get; }
    public ObservableCollection<int> AvailableQuarters { get; }

    public int SelectedYear
    {
        get => _selectedYear;
        set => SetProperty(ref _selectedYear, value);
    }

    public int SelectedQuarter
    {
        get => _selectedQuarter;
        // Changing the quarter does not regenerate or clear an existing report; GenerateAsync
        // reads it on the next run.
        set => SetProperty(ref _selectedQuarter, value);
    }

    public Form941Report? Report
    {
        get => _report;
        private set
        {
            // Only a real change of report raises HasReport and refreshes the command states;
            // assigning the same report does nothing.
            if (SetProperty(ref _report, value))
            {
                OnPropertyChanged(nameof(HasReport));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool HasReport => Report is not null;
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
    /// Once the view registers its visual, GetExportSurface returns it instead of the text spec.
    /// </summary>
    public void SetReportContainer(FrameworkElement element) => _reportContainer = element;

    private async Task LoadYearsAsync()
    {
        var years = await _reportService.GetAvailableReportYearsAsync(_companyId);
        AvailableYears.Clear();
        foreach (var year in years)
            AvailableYears.Add(year);
        // Example: with years 2024 and 2023 returned and 2025 selected, SelectedYear becomes 2024,
        // the first entry in service order; an empty list keeps the current year.
        if (AvailableYears.Count > 0 && !AvailableYears.Contains(SelectedYear))
            SelectedYear = AvailableYears[0];
    }

    private async Task GenerateAsync()
    {
        try
        {
            // The continuation stays on the UI context for the Report setter; Report is assigned
            // only after success, so an exception keeps the earlier report.
            var report = await _reportService.GenerateForm941Async(_companyId, SelectedYear, SelectedQuarter).ConfigureAwait(true);
            Report = report;
            // A null result clears Report; the preview opens through the dispatcher only for a
            // non-null report when a WPF application is running.
            if (Report is not null && WpfApplication.Current is { } app)
                await app.Dispatcher.InvokeAsync(PreviewOfficialForm);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Form 941 Summary", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }

    private async Task ExportPdfAsync()
    {
        var year = Report?.Year ?? SelectedYear;
        // Year and quarter come from the report when there is one, else from the pickers; for
        // example, Q3 of 2024 gives "Form941_2024_Q3.pdf".
        var defaultFile = $"Form941_{year}_Q{Report?.Quarter ?? SelectedQuarter}.pdf";
        await ReportPdfUiHelper.TryExportPdfAsync(
            GetExportSurface(),
            HasReport,
            _pdfExportService,
            Company,
            year,
            defaultFile,
            "Form 941 Summary").ConfigureAwait(true);
    }

    private void Print()
    {
        // Printing uses the same surface choice as export.
        ReportPdfUiHelper.TryPrint(
            GetExportSurface(),
            HasReport,
            _pdfExportService,
            "Form 941 Summary",
            "Form 941 Summary");
    }

    /// <summary>
    /// The on-screen visual when the view has registered one; otherwise the results as a plain
    /// text PDF spec, as the NC-5 screen does.
    /// </summary>
    private object? GetExportSurface()
    {
        // Without a report this returns the container, which may be null; with a container it
        // returns the container even when a report exists; only a report without a container
        // builds the text spec.
        if (Report is null || _reportContainer is not null)
            return _reportContainer;
        // Money values use the current culture's currency format; the employee count is printed as
        // a plain number.
        return new PdfTextDocumentSpec
        {
            Title = AppResources.Form941_InternalTitle,
            Lines =
            [
                Company?.Name ?? string.Empty,
                $"{AppResources.Form941_QuarterYear}: Q{Report.Quarter} {Report.Year}",
                $"{AppResources.Form941_NumberOfEmployees}: {Report.NumberOfEmployees}",
                $"{AppResources.Form941_TotalWages}: {Report.TotalWages:C}",
                $"{AppResources.Form941_FederalWithholding}: {Report.FederalWithholding:C}",
                $"{AppResources.Form941_SocialSecurityWages}: {Report.SocialSecurityWages:C}",
                $"{AppResources.Form941_SocialSecurityTax}: {Report.SocialSecurityTax:C}",
                $"{AppResources.Form941_MedicareWages}: {Report.MedicareWages:C}",
                $"{AppResources.Form941_MedicareTax}: {Report.MedicareTax:C}",
                $"{AppResources.Form941_Adjustments}: {Report.Adjustments:C}",
                $"{AppResources.Form941_TotalTaxLiabilityInternal}: {Report.TotalTaxLiability:C}",
                string.Empty,
                AppResources.Form941_Disclaimer
            ]
        };
    }

    private void PreviewOfficialForm()
    {
        // Also reached directly from GenerateAsync through the dispatcher, where no CanExecute
        // check applies.
        if (Report is null)
            return;
        // The overlay is rebuilt from the current report and company on every call.
        var overlay = _formOverlayService.BuildForm941Overlay(Report, Company);
        ModalModuleHost.ShowAsync("Form 941 (official overlay)", close => new Form941PreviewViewModel(
            overlay,
            _pdfExportService,
            _formOverlayService,
            Company!,
            Report!,
            close));
    }

    private async Task GenerateEFileAsync()
    {
        if (Report is null)
            return;

        try
        {
            // The company context is set before generation because the XML is produced from the
            // service's state as well as from the report.
            _eFileService.SetCompanyContext(Company);
            var xml = await _eFileService.Generate941XmlAsync(Report);
            // The 941 schema sits under the application base directory, in Resources/Schemas.
            var schemaPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Schemas", "IRS941.xsd");
            var valid = await _eFileService.ValidateXmlAsync(xml, schemaPath);
            if (!valid)
            {
                // Each validation error is placed on its own line of the message.
                var validationErrors = string.Join(Environment.NewLine, _eFileService.ValidationErrors);
                MessageBox.Show(
                    "XML validation failed:" + Environment.NewLine + validationErrors,
                    "Form 941 E-File",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            var defaultDir = EFileOutputPaths.GetDefaultEFileDirectory(Company!.Name, Report.Year);
            // The suggested file name carries the quarter, so quarters of one year get distinct
            // names in the same default folder, for example "Form941_Q1.xml".
            var defaultFile = $"Form941_Q{Report.Quarter}.xml";
            ModalModuleHost.ShowAsync("Form 941 E-File XML", close => new XmlPreviewViewModel(xml, "Form 941 E-File XML", _eFileService, defaultDir, defaultFile, close));
        }
        catch (Exception ex)
        {
            // Errors from generation, validation or path lookup are reported here, and no preview
            // opens.
            MessageBox.Show(
                "Failed to generate e-file XML: " + ex.Message,
                "Form 941 E-File",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Same order as for the e-file: generate and validate the payload, build metadata, merge
    /// settings and the vault software id, confirm the ERO, build the envelope, choose a path, then
    /// package. An early return writes no zip.
    /// </summary>
    private async Task GenerateTransmissionAsync()
    {
        if (Report is null)
            return;
        try
        {
            _eFileService.SetCompanyContext(Company);
            var payloadXml = await _eFileService.Generate941XmlAsync(Report);
            var schemaPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Schemas", "IRS941.xsd");
            if (!await _eFileService.ValidateXmlAsync(payloadXml, schemaPath))
            {
                var validationErrors = string.Join(Environment.NewLine, _eFileService.ValidationErrors);
                await UiDialogHelper.ShowInfoAsync("Form 941 Transmission", "XML validation failed:" + Environment.NewLine + validationErrors).ConfigureAwait(true);
                return;
            }
            // The ERO name, ERO id and PIN start as fixed markers; UsesPlaceholderEro is checked
            // only after ApplyFromAppSettings has received the metadata.
            var meta = new TransmissionMetadata
            {
                TimestampUtc = DateTime.UtcNow,
                SoftwareId = "zendeDex",
                SoftwareVersion = ServiceBureauTransmissionHelper.ResolveSoftwareVersion(),
                EmployerEIN = Company!.EIN ?? string.Empty,
                EmployerName = Company.Name,
                EmployerAddress = Company.Address ?? string.Empty,
                ReturnType = "Form941",
                TaxYear = Report.Year,
                Period = $"Q{Report.Quarter}",
                EroName = "ERO_PLACEHOLDER",
                EroId = "ERO_ID_PLACEHOLDER",
                EmployerPin = "PIN_PLACEHOLDER"
            };
            var appSettings = await _settingsService.LoadAsync().ConfigureAwait(true);
            var irsSoftwareId = await ServiceBureauTransmissionHelper.GetIrsSoftwareIdFromVaultAsync(App.CredentialVaultService, _companyId).ConfigureAwait(true);
            // Settings and the vault software id are loaded first, so the metadata is complete
            // before the ERO check and the envelope build.
            ServiceBureauTransmissionHelper.ApplyFromAppSettings(appSettings, meta, irsSoftwareId);
            if (ServiceBureauTransmissionHelper.UsesPlaceholderEro(meta))
            {
                var go = await UiDialogHelper.ShowYesNoAsync(
                        AppResources.ServiceBureau_TransmissionEroNotConfiguredTitle,
                        AppResources.ServiceBureau_TransmissionEroNotConfiguredPrompt,
                        "Yes",
                        "No")
                    .ConfigureAwait(true);
                // If the user declines, the method stops before anything is built or written.
                if (!go)
                    return;
            }

            var envelopeXml = await _transmissionService.BuildIrsMeFEnvelopeAsync(payloadXml, meta);
            var defaultDir = TransmissionOutputPaths.GetDefaultTransmissionDirectory(Company.Name, Report.Year);
            // The default folder is created so the save dialog can open in it; an existing folder
            // is left as is.
            Directory.CreateDirectory(defaultDir);
            var zipPath = await TransmissionDialogHelper.PickSaveZipAsync(
                    "Form 941 Transmission",
                    $"Form941_Q{Report.Quarter}_Transmission.zip",
                    defaultDir)
                .ConfigureAwait(true);
            // A null or whitespace path from the dialog is treated as a cancel.
            if (string.IsNullOrWhiteSpace(zipPath))
                return;

            // The returned path may differ from the chosen one, and only the returned path is
            // stored and shown.
            zipPath = await _transmissionService.PackageAsZipAsync(envelopeXml, payloadXml, zipPath);
            _lastTransmissionZipPath = zipPath;
            await UiDialogHelper.ShowInfoAsync("Form 941 Transmission", "Transmission package created:" + Environment.NewLine + zipPath).ConfigureAwait(true);
            ModalModuleHost.ShowAsync(
                "Form 941 Transmission Preview",
                close => new TransmissionPreviewViewModel(
                    "Form 941 Transmission Preview",
                    envelopeXml,
                    payloadXml,
                    meta,
                    zipPath,
                    close));
        }
        catch (Exception ex)
        {
            // Any exception in these steps, including file I/O, ends in this info dialog.
            await UiDialogHelper.ShowInfoAsync("Form 941 Transmission", "Failed to generate transmission package: " + ex.Message).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Opens the submission dialog for the current quarter, passing the last packaged zip path, or
    /// an empty string if none has been packaged by this instance.
    /// </summary>
    private void OpenSubmissionWindow()
    {
        if (Report is null)
            return;
        try
        {
            ModalModuleHost.ShowAsync(
                AppResources.SubmissionWindow_Title,
                close => new SubmissionViewModel(
                    _companyId,
                    Company,
                    _submissionSimulatorService,
                    _eFileService,
                    _lastTransmissionZipPath,
                    "Form941",
                    Report.Year,
                    $"Q{Report.Quarter}",
                    close));
        }
        catch (Exception ex)
        {
            // The inner exception's message is preferred when one exists.
            var inner = ex.InnerException?.Message ?? ex.Message;
            MessageBox.Show(
                "Unable to open submission window: " + inner,
                "Form 941 Submission",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void OpenCalibrationWindow()
    {
        // Falls back to a new FormFieldMapService when the application has none set.
        var mapService = App.FormFieldMapService ?? new FormFieldMapService();
        ModalModuleHost.ShowAsync("Form 941 calibration", close => new FormCalibrationViewModel("Form941", "Form 941", mapService, close));
    }
}

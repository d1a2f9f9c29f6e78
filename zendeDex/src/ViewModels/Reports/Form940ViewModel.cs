/*
 * Drives the Form 940 annual summary screen. It loads the company's report years and asks the
 * report service for a Form 940 report for the selected year. From that report it offers PDF
 * export and printing, an official-form overlay preview, schema-validated e-file XML, a zipped
 * transmission package and a submission window. Every action after generation reads the Report
 * property, and four commands are enabled only while it is non-null; the Report setter re-queries
 * those commands whenever the report changes. The transmission step records the zip path it
 * produced, and the submission window later receives that path. Errors from each action are caught
 * and shown in a dialog instead of propagating.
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
/// All state is per instance, including the selected year, the generated report and the last
/// transmission path, so each screen keeps its own.
/// </summary>
public class Form940ViewModel : ViewModelBase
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
    /// Visual registered by the view through SetReportContainer; once set, export and print use it
    /// instead of building a text spec.
    /// </summary>
    private FrameworkElement? _reportContainer;
    private Form940Report? _report;
    /// <summary>
    /// Empty until GenerateTransmissionAsync packages a zip; after that it holds the path returned
    /// by the transmission service, which OpenSubmissionWindow passes on.
    /// </summary>
    private string _lastTransmissionZipPath = string.Empty;
    /// <summary>
    /// Starts at the current calendar year; LoadYearsAsync replaces it when that year is not among
    /// the available ones.
    /// </summary>
    private int _selectedYear = DateTime.Today.Year;

    public Form940ViewModel(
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
        // Generate, export and print have no CanExecute gate; export and print instead receive
        // HasReport as an argument.
        GenerateReportCommand = new AsyncRelayCommand(GenerateAsync);
        ExportCommand = new AsyncRelayCommand(ExportPdfAsync);
        PrintCommand = new RelayCommand(Print);
        // These four commands test HasReport and are re-evaluated when the Report setter calls
        // CommandManager.InvalidateRequerySuggested.
        PreviewOfficialFormCommand = new RelayCommand(PreviewOfficialForm, () => HasReport);
        GenerateEFileCommand = new AsyncRelayCommand(GenerateEFileAsync, _ => HasReport);
        GenerateTransmissionCommand = new AsyncRelayCommand(GenerateTransmissionAsync, _ => HasReport);
        SubmitTransmissionCommand = new RelayCommand(OpenSubmissionWindow, () => HasReport);
        // Calibration does not depend on a report, so it is available before anything is
        // generated.
        OpenCalibrationCommand = new RelayCommand(OpenCalibrationWindow);

        // Started without awaiting, so the constructor returns at once and AvailableYears fills in
        // later through the collection's change notifications.
        _ = LoadYearsAsync();
    }

    public Company? Company { get; }
    public ObservableCollection<int> AvailableYears { get; }
    public int SelectedYear
    {
        get => _selectedYear;
        set => SetProperty(ref _selectedYear, value);
    }

    public Form940Report? Report
    {
        get => _report;
        private set
        {
            // SetProperty returns true only when the value actually changes, so reassigning the
            // same report raises nothing; on a real change, bindings to HasReport and the
            // CanExecute state of the gated commands are refreshed.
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
    /// <summary>
    /// Platform flag exposed so the view can show or hide the calibration action.
    /// </summary>
    public bool IsFormCalibrationSupported => PlatformFeatures.SupportsFormCalibration;
    /// <summary>
    /// Called by the view once its visual exists; from then on GetExportSurface returns this
    /// element.
    /// </summary>
    public void SetReportContainer(FrameworkElement element) => _reportContainer = element;

    private async Task LoadYearsAsync()
    {
        // The await continues on the captured synchronization context, so the collection is edited
        // on the calling thread when that thread has one.
        var years = await _reportService.GetAvailableReportYearsAsync(_companyId);
        AvailableYears.Clear();
        foreach (var year in years)
            AvailableYears.Add(year);

        // Example: if the service returns 2023 and 2022 while SelectedYear is 2025, SelectedYear
        // becomes 2023, the first entry in service order; if the list is empty, the current year
        // is kept.
        if (AvailableYears.Count > 0 && !AvailableYears.Contains(SelectedYear))
            SelectedYear = AvailableYears[0];
    }

    private async Task GenerateAsync()
    {
        try
        {
            // ConfigureAwait(true) keeps the continuation on the UI context, which the Report
            // setter needs for its notifications; the assignment happens only after success, so a
            // failure leaves the previous report in place.
            var report = await _reportService.GenerateForm940Async(_companyId, SelectedYear).ConfigureAwait(true);
            Report = report;
            // A null result still clears Report and disables the gated commands; the preview opens
            // through the dispatcher only when a report came back and a WPF application exists.
            if (Report is not null && WpfApplication.Current is { } app)
                await app.Dispatcher.InvokeAsync(PreviewOfficialForm);
        }
        catch (Exception ex)
        {
            // The summary title doubles as the dialog caption; no exception rethrows out of the
            // command.
            MessageBox.Show(ex.Message, "Form 940 Summary", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }

    private async Task ExportPdfAsync()
    {
        // Example: a report for 2024 gives "Form940_2024.pdf".
        var year = Report?.Year ?? SelectedYear;
        var defaultFile = $"Form940_{year}.pdf";
        // The surface may be the registered visual, a text spec, or null when there is neither a
        // report nor a visual; HasReport is passed separately.
        await ReportPdfUiHelper.TryExportPdfAsync(
            GetExportSurface(),
            HasReport,
            _pdfExportService,
            Company,
            year,
            defaultFile,
            "Form 940 Summary").ConfigureAwait(true);
    }

    private void Print()
    {
        // Printing uses the same surface choice as export, so a registered visual is printed in
        // preference to the text spec.
        ReportPdfUiHelper.TryPrint(
            GetExportSurface(),
            HasReport,
            _pdfExportService,
            "Form 940 Summary",
            "Form 940 Summary");
    }

    /// <summary>
    /// The on-screen visual when the view has registered one; otherwise the results as a plain
    /// text PDF spec, as the NC-5 screen does.
    /// </summary>
    private object? GetExportSurface()
    {
        // Cases: without a report this returns the container, which may be null; with a report and
        // a container it returns the container; only a report without a container reaches the text
        // spec below.
        if (Report is null || _reportContainer is not null)
            return _reportContainer;
        // Amounts use the current culture's currency format and the rate uses percent with two
        // decimals; for example, 0.006 prints as 0.60% in an en-US culture.
        return new PdfTextDocumentSpec
        {
            Title = AppResources.Form940_InternalTitle,
            Lines =
            [
                Company?.Name ?? string.Empty,
                $"{AppResources.Common_Year}: {Report.Year}",
                $"{AppResources.Form940_TotalFutaWages}: {Report.TotalFUTAWages:C}",
                $"{AppResources.Form940_FutaTaxRate}: {Report.FUTATaxRate:P2}",
                $"{AppResources.Form940_FutaTax}: {Report.FUTATax:C}",
                $"{AppResources.Form940_CreditReduction}: {Report.CreditReduction:C}",
                $"{AppResources.Form940_TotalDueInternal}: {Report.TotalDue:C}",
                string.Empty,
                AppResources.Form940_Disclaimer
            ]
        };
    }

    private void PreviewOfficialForm()
    {
        // Guards against the direct call from GenerateAsync as well as the command, which is
        // already gated by HasReport.
        if (Report is null)
            return;
        // The overlay is built from the current report and company on every call, so a newly
        // generated report is reflected the next time the preview is opened.
        var overlay = _formOverlayService.BuildForm940Overlay(Report, Company);
        ModalModuleHost.ShowAsync("Form 940 (official overlay)", close => new Form940PreviewViewModel(
            overlay,
            _pdfExportService,
            _formOverlayService,
            Company!,
            Report!,
            close));
    }

    /// <summary>
    /// Produces the Form 940 XML, validates it against the bundled schema and opens a preview
    /// dialog with a suggested save location; nothing is written here.
    /// </summary>
    private async Task GenerateEFileAsync()
    {
        if (Report is null)
            return;

        try
        {
            // The company context is set before generation because the XML is produced from the
            // service's state as well as from the report.
            _eFileService.SetCompanyContext(Company);
            var xml = await _eFileService.Generate940XmlAsync(Report);
            // The schema is looked up under the application's base directory, in
            // Resources/Schemas.
            var schemaPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Schemas", "IRS940.xsd");
            var valid = await _eFileService.ValidateXmlAsync(xml, schemaPath);
            if (!valid)
            {
                // ValidationErrors is read right after ValidateXmlAsync, one error per line, so
                // the message lists what that validation reported.
                var validationErrors = string.Join(Environment.NewLine, _eFileService.ValidationErrors);
                MessageBox.Show(
                    "XML validation failed:" + Environment.NewLine + validationErrors,
                    "Form 940 E-File",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            // The default folder is derived from the company name and report year; the preview
            // gets the e-file service and this location so it can save from there.
            var defaultDir = EFileOutputPaths.GetDefaultEFileDirectory(Company!.Name, Report.Year);
            var defaultFile = "Form940.xml";
            ModalModuleHost.ShowAsync("Form 940 E-File XML", close => new XmlPreviewViewModel(xml, "Form 940 E-File XML", _eFileService, defaultDir, defaultFile, close));
        }
        catch (Exception ex)
        {
            // Any failure in generation, validation or path lookup ends here, with the exception
            // message appended.
            MessageBox.Show(
                "Failed to generate e-file XML: " + ex.Message,
                "Form 940 E-File",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Steps must run in order: generate and validate the payload, build metadata, merge settings
    /// and the vault's software id, confirm the ERO, build the envelope, choose a path, then
    /// package. Leaving the method early at any step writes no zip.
    /// </summary>
    private async Task GenerateTransmissionAsync()
    {
        if (Report is null)
            return;
        try
        {
            _eFileService.SetCompanyContext(Company);
            var payloadXml = await _eFileService.Generate940XmlAsync(Report);
            var schemaPath = Path.Combine(AppContext.BaseDirectory, "Resources", "Schemas", "IRS940.xsd");
            if (!await _eFileService.ValidateXmlAsync(payloadXml, schemaPath))
            {
                var validationErrors = string.Join(Environment.NewLine, _eFileService.ValidationErrors);
                // Unlike the e-file path, this method reports through UiDialogHelper, and awaits
                // each dialog before continuing.
                await UiDialogHelper.ShowInfoAsync("Form 940 Transmission", "XML validation failed:" + Environment.NewLine + validationErrors).ConfigureAwait(true);
                return;
            }
            // The ERO and PIN fields start as fixed markers; ApplyFromAppSettings receives the
            // metadata afterwards, and UsesPlaceholderEro is then asked whether they still count
            // as unset.
            var meta = new TransmissionMetadata
            {
                TimestampUtc = DateTime.UtcNow,
                SoftwareId = "zendeDex",
                SoftwareVersion = ServiceBureauTransmissionHelper.ResolveSoftwareVersion(),
                EmployerEIN = Company!.EIN ?? string.Empty,
                EmployerName = Company.Name,
                EmployerAddress = Company.Address ?? string.Empty,
                ReturnType = "Form940",
                TaxYear = Report.Year,
                Period = "Annual",
                EroName = "ERO_PLACEHOLDER",
                EroId = "ERO_ID_PLACEHOLDER",
                EmployerPin = "PIN_PLACEHOLDER"
            };
            var appSettings = await _settingsService.LoadAsync().ConfigureAwait(true);
            var irsSoftwareId = await ServiceBureauTransmissionHelper.GetIrsSoftwareIdFromVaultAsync(App.CredentialVaultService, _companyId).ConfigureAwait(true);
            // The settings and the vault software id are both loaded before this call, so the
            // metadata is complete before the ERO check and the envelope build.
            ServiceBureauTransmissionHelper.ApplyFromAppSettings(appSettings, meta, irsSoftwareId);
            if (ServiceBureauTransmissionHelper.UsesPlaceholderEro(meta))
            {
                var go = await UiDialogHelper.ShowYesNoAsync(
                        AppResources.ServiceBureau_TransmissionEroNotConfiguredTitle,
                        AppResources.ServiceBureau_TransmissionEroNotConfiguredPrompt,
                        "Yes",
                        "No")
                    .ConfigureAwait(true);
                // Declining stops before any envelope or file is produced.
                if (!go)
                    return;
            }

            var envelopeXml = await _transmissionService.BuildIrsMeFEnvelopeAsync(payloadXml, meta);
            var defaultDir = TransmissionOutputPaths.GetDefaultTransmissionDirectory(Company.Name, Report.Year);
            // Creating the folder first lets the save dialog open in it; CreateDirectory does
            // nothing if the folder already exists.
            Directory.CreateDirectory(defaultDir);
            var zipPath = await TransmissionDialogHelper.PickSaveZipAsync(
                    "Form 940 Transmission",
                    "Form940_Transmission.zip",
                    defaultDir)
                .ConfigureAwait(true);
            // A null or blank path means the dialog was cancelled.
            if (string.IsNullOrWhiteSpace(zipPath))
                return;

            // The path returned by packaging replaces the chosen one, and that returned path is
            // what gets stored and shown.
            zipPath = await _transmissionService.PackageAsZipAsync(envelopeXml, payloadXml, zipPath);
            // Stored for the submission window; each new package overwrites the previous path.
            _lastTransmissionZipPath = zipPath;
            await UiDialogHelper.ShowInfoAsync("Form 940 Transmission", "Transmission package created:" + Environment.NewLine + zipPath).ConfigureAwait(true);
            ModalModuleHost.ShowAsync(
                "Form 940 Transmission Preview",
                close => new TransmissionPreviewViewModel(
                    "Form 940 Transmission Preview",
                    envelopeXml,
                    payloadXml,
                    meta,
                    zipPath,
                    close));
        }
        catch (Exception ex)
        {
            // Exceptions from settings, the vault, envelope building, packaging or file I/O all
            // end in this info dialog.
            await UiDialogHelper.ShowInfoAsync("Form 940 Transmission", "Failed to generate transmission package: " + ex.Message).ConfigureAwait(true);
        }
    }

    /// <summary>
    /// Opens the submission dialog for the current report, handing over the last packaged zip path,
    /// which is an empty string if no transmission has been created in this view model.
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
                    "Form940",
                    Report.Year,
                    "Annual",
                    close));
        }
        catch (Exception ex)
        {
            // When the exception wraps another, the inner message is shown, since it usually names
            // the underlying cause.
            var inner = ex.InnerException?.Message ?? ex.Message;
            MessageBox.Show(
                "Unable to open submission window: " + inner,
                "Form 940 Submission",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void OpenCalibrationWindow()
    {
        // Uses the application-wide field map service when one is set, otherwise a new instance
        // just for this dialog.
        var mapService = App.FormFieldMapService ?? new FormFieldMapService();
        // The key "Form940" and the display name "Form 940" are passed separately to the
        // calibration view model.
        ModalModuleHost.ShowAsync("Form 940 calibration", close => new FormCalibrationViewModel("Form940", "Form 940", mapService, close));
    }
}

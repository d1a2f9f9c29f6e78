/*
 * Backs a year-end forms screen for one company: it loads the company's employees and vendors into
 * bindable lists, tracks the chosen employee, vendor and tax year, and turns those choices into
 * form output. Single-record and summary commands ask a year-end service for a model and open a
 * preview module built from it. The bulk commands build overlay PDFs for each copy letter and
 * write them into a per-company, per-year folder. Launcher commands open the EFW2, 1099 filing
 * center, run year-end and history modules; some read their services from static App properties
 * and show a message instead when any of them is null.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Services;
using zendeDex.Services.YearEnd;
using zendeDex.Services.Ui;
using zendeDex.Resources.Strings;
using zendeDex.Services.Backup;
using zendeDex.Services.Portal;

namespace zendeDex.ViewModels.YearEnd
{
    public sealed class YearEndHomeViewModel : ViewModelBase
    {
        /// <summary>
        /// Scopes every service query and every module opened from here to one company.
        /// </summary>
        private readonly Guid _companyId;
        /// <summary>
        /// Supplies the company name for output folders and is passed to each preview module.
        /// </summary>
        private readonly Company _company;
        private readonly IEmployeeService _employeeService;
        private readonly IYearEndSummaryService _yearEndService;
        private readonly IYearEnd1099SummaryService _yearEnd1099Service;
        private readonly IVendor1099DataService _vendor1099DataService;
        private readonly IFIREGeneratorService _fireGeneratorService;
        private readonly IIRISGeneratorService _irisGeneratorService;
        private readonly IFormOverlayService _overlayService;
        private readonly IPdfExportService _pdfExportService;
        private readonly ICompanyService _companyService;
        private readonly IYearEndAutomationService _yearEndAutomationService;
        private readonly IAutoBackupScheduler _autoBackupScheduler;
        private readonly IPortalManagementService _portalManagementService;

        /// <summary>
        /// Backing fields are written through SetProperty so bindings get change notifications;
        /// _selectedYear alone is also set directly in the constructor.
        /// </summary>
        private Employee? _selectedEmployee;
        private Vendor? _selectedVendor;
        private int _selectedYear;
        private bool _isBusy;
        private string _statusMessage = string.Empty;

        public ObservableCollection<Employee> Employees { get; }
        public ObservableCollection<Vendor> Vendors { get; }
        public ObservableCollection<int> AvailableYears { get; }

        public Employee? SelectedEmployee
        {
            get => _selectedEmployee;
            // Forcing a requery makes WPF re-evaluate CanExecute right away, so
            // GenerateW2ForEmployeeCommand turns on or off as soon as an employee is picked or the
            // list reloads.
            set { if (SetProperty(ref _selectedEmployee, value)) { System.Windows.Input.CommandManager.InvalidateRequerySuggested(); } }
        }

        public Vendor? SelectedVendor
        {
            get => _selectedVendor;
            // Both single-vendor 1099 commands test SelectedVendor in CanExecute, so a change here
            // must trigger the requery.
            set { if (SetProperty(ref _selectedVendor, value)) { System.Windows.Input.CommandManager.InvalidateRequerySuggested(); } }
        }

        public int SelectedYear
        {
            get => _selectedYear;
            // No CanExecute reads the year, so there is no requery here; every command reads
            // SelectedYear when it runs, not when it was enabled.
            set => SetProperty(ref _selectedYear, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            // Only this class writes the status; the view just shows it.
            private set => SetProperty(ref _statusMessage, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // GenerateAllW2sCommand's CanExecute reads IsBusy, so the requery greys that
                // button out during a bulk run and enables it again in its finally block.
                if (SetProperty(ref _isBusy, value)) { System.Windows.Input.CommandManager.InvalidateRequerySuggested(); }
            }
        }

        public ICommand GenerateW2ForEmployeeCommand { get; }
        public ICommand GenerateAllW2sCommand { get; }
        public ICommand GenerateW3Command { get; }
        public ICommand OpenEfw2GenerationCommand { get; }
        public ICommand ManageVendor1099DataCommand { get; }
        public ICommand Generate1099NecCommand { get; }
        public ICommand GenerateAll1099NecCommand { get; }
        public ICommand Generate1099MiscCommand { get; }
        public ICommand GenerateAll1099MiscCommand { get; }
        public ICommand Generate1096Command { get; }
        public ICommand GenerateFireCommand { get; }
        public ICommand GenerateIrisCommand { get; }
        public ICommand OpenForms1099FilingCenterCommand { get; }
        public ICommand RunYearEndCommand { get; }
        public ICommand OpenYearEndHistoryCommand { get; }

        public YearEndHomeViewModel(
            Guid companyId,
            Company company,
            IEmployeeService employeeService,
            IYearEndSummaryService yearEndService,
            IYearEnd1099SummaryService yearEnd1099Service,
            IVendor1099DataService vendor1099DataService,
            IFIREGeneratorService fireGeneratorService,
            IIRISGeneratorService irisGeneratorService,
            IFormOverlayService overlayService,
            IPdfExportService pdfExportService,
            ICompanyService companyService,
            IYearEndAutomationService yearEndAutomationService,
            IAutoBackupScheduler autoBackupScheduler,
            IPortalManagementService portalManagementService)
        {
            _companyId = companyId;
            _company = company;
            _employeeService = employeeService;
            _yearEndService = yearEndService;
            _yearEnd1099Service = yearEnd1099Service;
            _vendor1099DataService = vendor1099DataService;
            _fireGeneratorService = fireGeneratorService;
            _irisGeneratorService = irisGeneratorService;
            _overlayService = overlayService;
            _pdfExportService = pdfExportService;
            _companyService = companyService;
            _yearEndAutomationService = yearEndAutomationService;
            _autoBackupScheduler = autoBackupScheduler;
            _portalManagementService = portalManagementService;

            Employees = new ObservableCollection<Employee>();
            Vendors = new ObservableCollection<Vendor>();
            // Offers the current calendar year and the two before it, newest first; if today's
            // year is Y the list is Y, Y-1, Y-2.
            AvailableYears = new ObservableCollection<int>
            {
                DateTime.Today.Year,
                DateTime.Today.Year - 1,
                DateTime.Today.Year - 2
            };
            // Writing the field skips change notification during construction and makes the newest
            // year the default.
            _selectedYear = AvailableYears[0];

            // Enablement checks only the selection; the method checks again because a command can
            // run without going through CanExecute.
            GenerateW2ForEmployeeCommand = new AsyncRelayCommand(
                GenerateW2ForEmployeeAsync,
                _ => SelectedEmployee != null);

            // This is the only command tied to IsBusy; the other generators stay enabled during a
            // bulk W-2 run.
            GenerateAllW2sCommand = new AsyncRelayCommand(
                GenerateAllW2sAsync,
                _ => !IsBusy);

            // Commands built without a predicate are always enabled; these generate company-wide
            // forms and need no selection.
            GenerateW3Command = new AsyncRelayCommand(GenerateW3Async);
            OpenEfw2GenerationCommand = new RelayCommand(OpenEfw2Generation);

            ManageVendor1099DataCommand = new AsyncRelayCommand(OpenVendorManageAsync);

            Generate1099NecCommand = new AsyncRelayCommand(
                Generate1099NecAsync,
                _ => SelectedVendor != null);

            GenerateAll1099NecCommand = new AsyncRelayCommand(GenerateAll1099NecAsync);

            Generate1099MiscCommand = new AsyncRelayCommand(
                Generate1099MiscAsync,
                _ => SelectedVendor != null);

            GenerateAll1099MiscCommand = new AsyncRelayCommand(GenerateAll1099MiscAsync);
            Generate1096Command = new AsyncRelayCommand(Generate1096Async);

            GenerateFireCommand = new AsyncRelayCommand(GenerateFireAsync);
            GenerateIrisCommand = new AsyncRelayCommand(GenerateIrisAsync);
            OpenForms1099FilingCenterCommand = new RelayCommand(OpenForms1099FilingCenter);
            RunYearEndCommand = new AsyncRelayCommand(OpenRunYearEndWindowAsync);
            OpenYearEndHistoryCommand = new RelayCommand(OpenYearEndHistoryWindow);

            // Both loads are fire-and-forget and show a failure in StatusMessage; the lists may
            // still be empty right after construction.
            _ = LoadEmployeesAsync();
            _ = LoadVendorsAsync();
        }

        // ── W-2 ───────────────────────────────────────────────────────────────

        private async Task LoadEmployeesAsync()
        {
            try
            {
                // Contents are replaced in place rather than with a new collection, because the
                // property has no setter and bindings hold this instance.
                var employees = await _employeeService.GetAllAsync(_companyId);
                Employees.Clear();
                foreach (var emp in employees) { Employees.Add(emp); }
                // Picking the first entry enables the single-employee command; an empty result
                // leaves SelectedEmployee as it was.
                if (Employees.Count > 0) { SelectedEmployee = Employees[0]; }
            }
            catch (Exception ex)
            {
                StatusMessage = "Failed to load employees: " + ex.Message;
            }
        }

        private async Task LoadVendorsAsync()
        {
            try
            {
                // Reloaded after the manage dialog closes, so edits made there appear here.
                var vendors = await _vendor1099DataService.GetVendorsAsync(_companyId);
                Vendors.Clear();
                foreach (var vendor in vendors) { Vendors.Add(vendor); }
                // A reload always resets the selection to the first vendor when there is at least
                // one.
                if (Vendors.Count > 0) { SelectedVendor = Vendors[0]; }
            }
            catch (Exception ex)
            {
                StatusMessage = "Failed to load vendors: " + ex.Message;
            }
        }

        private async Task OpenVendorManageAsync()
        {
            // The dialog gets the current year as its starting point, and awaiting it delays the
            // reload until the user closes it.
            await ModalModuleHost.ShowDialogAsync(
                "Manage Vendor 1099 Data",
                close => new Vendor1099ManageViewModel(_companyId, _vendor1099DataService, SelectedYear, close));
            await LoadVendorsAsync();
        }

        private async Task GenerateW2ForEmployeeAsync()
        {
            if (SelectedEmployee == null) return;
            try
            {
                // The model is built for the selected employee's Id and the selected year; any
                // failure from the service or the preview setup goes to the catch below.
                var w2 = await _yearEndService.GenerateW2Async(SelectedEmployee.Id, SelectedYear);
                // The preview module receives the overlay and PDF export services, so saving or
                // printing happens there and not in this method.
                ModalModuleHost.ShowAsync(
                    AppResources.YearEnd_W2PreviewTitle,
                    close => new W2PreviewViewModel(w2, _company, _overlayService, _pdfExportService, close));
                StatusMessage = $"W-2 ready for {w2.EmployeeName}.";
            }
            catch (Exception ex)
            {
                await UiDialogHelper.ShowInfoAsync("Year-End Forms", "Failed to generate W-2: " + ex.Message).ConfigureAwait(true);
            }
        }

        private async Task GenerateAllW2sAsync()
        {
            // A second guard alongside CanExecute blocks re-entry when the command is run
            // directly.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                StatusMessage = "Generating W-2 PDFs...";
                // Yielding lets the dispatcher process pending work, so the status text can render
                // before the service call starts.
                await Task.Yield();
                // ConfigureAwait(true) keeps the empty-result branch below on the UI thread, so
                // StatusMessage and the dialog call there run on the UI side.
                var models = await _yearEndService.GenerateAllW2sAsync(_companyId, SelectedYear).ConfigureAwait(true);
                if (models.Count == 0)
                {
                    StatusMessage = "No employees found for W-2 generation.";
                    await UiDialogHelper.ShowInfoAsync(
                        "Year-End Forms",
                        "No employees found. Add employees and run payroll for the selected tax year first.").ConfigureAwait(true);
                    return;
                }

                // Every bulk W-2, 1099-NEC and 1099-MISC run writes into this same folder for the
                // company and year.
                var dir = YearEndOutputPaths.GetDefaultYearEndDirectory(_company.Name, SelectedYear);
                Directory.CreateDirectory(dir);
                // Each employee gets one PDF per copy letter, so three employees produce 15 files.
                var copies = new[] { "A", "B", "C", "2", "D" };
                var pdfCount = 0;
                // Names are compared ignoring case, so two names that differ only in letter case
                // get distinct file names on a case-insensitive file system.
                var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Building overlays and writing files run on a pool thread to keep the UI
                // responsive; usedNames and pdfCount are touched only inside this one delegate,
                // one step at a time.
                await Task.Run(async () =>
                {
                    foreach (var model in models)
                    {
                        // Spaces become underscores before sanitizing, and a null name falls
                        // back to "Employee"; a repeated name gets a numeric suffix so each
                        // employee keeps its own files.
                        var baseName = ReportOutputPaths.SanitizeFileName((model.EmployeeName ?? "Employee").Replace(' ', '_'));
                        var safe = baseName;
                        var n = 1;
                        // The first use of a name keeps it and later ones get _2, _3 and so on;
                        // two employees with no name become "Employee" and "Employee_2".
                        while (!usedNames.Add(safe)) { safe = $"{baseName}_{++n}"; }
                        foreach (var copy in copies)
                        {
                            var spec = _overlayService.BuildW2Overlay(model, copy);
                            // With safe = "Employee_2" and copy "B", the file is
                            // W2_Employee_2_<year>_CopyB.pdf in dir.
                            var path = Path.Combine(dir, $"W2_{safe}_{SelectedYear}_Copy{copy}.pdf");
                            await _pdfExportService.ExportOverlayAsync(spec, path).ConfigureAwait(false);
                            pdfCount++;
                        }
                    }
                }).ConfigureAwait(true);

                // pdfCount equals models.Count times the five copies unless an export throws, in
                // which case the catch reports the error instead.
                StatusMessage = $"Generated {models.Count} W-2 set(s) ({pdfCount} PDF files) in {dir}.";
                await UiDialogHelper.ShowInfoAsync("Year-End Forms", StatusMessage).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                StatusMessage = "Failed to generate all W-2s: " + ex.Message;
                await UiDialogHelper.ShowInfoAsync("Year-End Forms", StatusMessage).ConfigureAwait(true);
            }
            finally { IsBusy = false; }
        }

        private async Task GenerateW3Async()
        {
            try
            {
                // The W-3 model covers the whole company for the selected year, so no employee
                // selection is needed.
                var w3 = await _yearEndService.GenerateW3Async(_companyId, SelectedYear);
                ModalModuleHost.ShowAsync(
                    AppResources.YearEnd_W3PreviewTitle,
                    close => new W3PreviewViewModel(w3, _company, _overlayService, _pdfExportService, close));
                StatusMessage = "W-3 ready for preview.";
            }
            catch (Exception ex)
            {
                await UiDialogHelper.ShowInfoAsync("Year-End Forms", "Failed to generate W-3: " + ex.Message).ConfigureAwait(true);
            }
        }

        private void OpenEfw2Generation()
        {
            // The EFW2 services come from static App properties; if either is null the module is
            // not opened.
            if (App.Efw2GeneratorService == null || App.W3SummaryService == null)
            {
                _ = UiDialogHelper.ShowInfoAsync("W-2 / W-3 E-File (EFW2)", "EFW2 services are not initialized.");
                return;
            }
            // The dialog task is discarded, so this synchronous command returns at once; the year
            // is copied in when the module opens, and later changes on this screen do not reach
            // it.
            _ = ModalModuleHost.ShowDialogAsync(
                "W-2 / W-3 E-File (EFW2)",
                close => new EFW2.Efw2GenerationViewModel(
                    _companyService,
                    App.Efw2GeneratorService!,
                    App.W3SummaryService!,
                    close,
                    _companyId)
                {
                    SelectedYear = SelectedYear
                });
        }

        // ── 1099-NEC ──────────────────────────────────────────────────────────

        private async Task Generate1099NecAsync()
        {
            if (SelectedVendor == null) return;
            try
            {
                // Generated for the selected vendor and year, then shown in a preview that handles
                // export.
                var model = await _yearEnd1099Service.Generate1099NecAsync(_companyId, SelectedVendor.Id, SelectedYear);
                ModalModuleHost.ShowAsync(
                    AppResources.YearEnd_1099NecPreviewTitle,
                    close => new NEC1099PreviewViewModel(model, _company, _overlayService, _pdfExportService, close));
                StatusMessage = $"1099-NEC ready for {model.VendorName}.";
            }
            catch (Exception ex)
            {
                await UiDialogHelper.ShowInfoAsync("Year-End Forms", "Failed to generate 1099-NEC: " + ex.Message).ConfigureAwait(true);
            }
        }

        private async Task GenerateAll1099NecAsync()
        {
            try
            {
                // An empty result means no vendor has 1099-NEC data for the year, which is
                // reported as information rather than as an error.
                var models = await _yearEnd1099Service.GenerateAll1099NecAsync(_companyId, SelectedYear);
                if (models.Count == 0)
                {
                    await UiDialogHelper.ShowInfoAsync(
                        "1099-NEC",
                        "No 1099-NEC data for this year. Use \"Manage vendor 1099 data\" to add vendors and payments.").ConfigureAwait(true);
                    return;
                }

                var dir = YearEndOutputPaths.GetDefaultYearEndDirectory(_company.Name, SelectedYear);
                Directory.CreateDirectory(dir);
                // Four copies per vendor, one fewer than the W-2 set.
                var copies = new[] { "A", "B", "C", "2" };
                // Unlike the W-2 run, this loop runs on the calling context without Task.Run,
                // awaits each export in turn, and is not guarded by IsBusy.
                foreach (var model in models)
                {
                    foreach (var copy in copies)
                    {
                        var spec = _overlayService.Build1099NecOverlay(model, copy);
                        var safe = ReportOutputPaths.SanitizeFileName(model.VendorName.Replace(' ', '_'));
                        // The vendor name goes through the same space-to-underscore and sanitize
                        // steps as W-2 names to build the file name.
                        var path = Path.Combine(dir, $"1099NEC_{safe}_{SelectedYear}_Copy{copy}.pdf");
                        await _pdfExportService.ExportOverlayAsync(spec, path);
                    }
                }

                // The count is the number of vendor sets; the file count is four times that.
                StatusMessage = $"Generated {models.Count} 1099-NEC set(s) (copies A/B/C/2) in {dir}.";
                await UiDialogHelper.ShowInfoAsync("1099-NEC", StatusMessage).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await UiDialogHelper.ShowInfoAsync("1099-NEC", "Failed: " + ex.Message).ConfigureAwait(true);
            }
        }

        // ── 1099-MISC ─────────────────────────────────────────────────────────

        private async Task Generate1099MiscAsync()
        {
            if (SelectedVendor == null) return;
            try
            {
                var model = await _yearEnd1099Service.Generate1099MiscAsync(_companyId, SelectedVendor.Id, SelectedYear);
                ModalModuleHost.ShowAsync(
                    AppResources.YearEnd_1099MiscPreviewTitle,
                    close => new MISC1099PreviewViewModel(model, _company, _overlayService, _pdfExportService, close));
                StatusMessage = $"1099-MISC ready for {model.VendorName}.";
            }
            catch (Exception ex)
            {
                await UiDialogHelper.ShowInfoAsync("Year-End Forms", "Failed to generate 1099-MISC: " + ex.Message).ConfigureAwait(true);
            }
        }

        private async Task GenerateAll1099MiscAsync()
        {
            try
            {
                // Same flow as the bulk 1099-NEC run, but it uses the MISC overlay builder and a
                // 1099MISC_ file prefix.
                var models = await _yearEnd1099Service.GenerateAll1099MiscAsync(_companyId, SelectedYear);
                if (models.Count == 0)
                {
                    await UiDialogHelper.ShowInfoAsync(
                        "1099-MISC",
                        "No 1099-MISC data for this year. Use \"Manage vendor 1099 data\" to add vendors and payments.").ConfigureAwait(true);
                    return;
                }

                var dir = YearEndOutputPaths.GetDefaultYearEndDirectory(_company.Name, SelectedYear);
                Directory.CreateDirectory(dir);
                var copies = new[] { "A", "B", "C", "2" };
                foreach (var model in models)
                {
                    foreach (var copy in copies)
                    {
                        var spec = _overlayService.Build1099MiscOverlay(model, copy);
                        var safe = ReportOutputPaths.SanitizeFileName(model.VendorName.Replace(' ', '_'));
                        var path = Path.Combine(dir, $"1099MISC_{safe}_{SelectedYear}_Copy{copy}.pdf");
                        // Each copy is written before the next starts; an exception stops the loop
                        // and files already written stay in dir.
                        await _pdfExportService.ExportOverlayAsync(spec, path);
                    }
                }

                StatusMessage = $"Generated {models.Count} 1099-MISC set(s) (copies A/B/C/2) in {dir}.";
                await UiDialogHelper.ShowInfoAsync("1099-MISC", StatusMessage).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                await UiDialogHelper.ShowInfoAsync("1099-MISC", "Failed: " + ex.Message).ConfigureAwait(true);
            }
        }

        // ── 1096 ──────────────────────────────────────────────────────────────

        private async Task Generate1096Async()
        {
            try
            {
                // A 1096 model covers the company and year as a whole and is only previewed here;
                // nothing is written to disk by this method.
                var model = await _yearEnd1099Service.Generate1096Async(_companyId, SelectedYear);
                ModalModuleHost.ShowAsync(
                    AppResources.YearEnd_Form1096PreviewTitle,
                    close => new Form1096PreviewViewModel(model, _company, _overlayService, _pdfExportService, close));
                StatusMessage = "1096 ready for preview.";
            }
            catch (Exception ex)
            {
                await UiDialogHelper.ShowInfoAsync("Year-End Forms", "Failed to generate 1096: " + ex.Message).ConfigureAwait(true);
            }
        }

        // ── FIRE ──────────────────────────────────────────────────────────────

        private async Task GenerateFireAsync()
        {
            try
            {
                // The FIRE content is handed to the preview module, which handles saving; this
                // method writes no file.
                var content = await _fireGeneratorService.GenerateFIREAsync(_companyId, SelectedYear);
                ModalModuleHost.ShowAsync(
                    AppResources.YearEnd_FirePreviewTitle,
                    close => new FIREPreviewViewModel(_company, SelectedYear, content, close));
                StatusMessage = "FIRE file generated — review and save from preview.";
            }
            catch (Exception ex)
            {
                await UiDialogHelper.ShowInfoAsync("FIRE", "Failed to generate FIRE: " + ex.Message).ConfigureAwait(true);
            }
        }

        // ── IRIS ──────────────────────────────────────────────────────────────

        private async Task GenerateIrisAsync()
        {
            try
            {
                // As with FIRE, the generated XML is only passed to a preview for review and
                // saving.
                var xml = await _irisGeneratorService.GenerateIRISAsync(_companyId, SelectedYear);
                ModalModuleHost.ShowAsync(
                    AppResources.YearEnd_IrisPreviewTitle,
                    close => new IRISPreviewViewModel(_company, SelectedYear, xml, close));
                StatusMessage = "IRIS XML generated — review and save from preview.";
            }
            catch (Exception ex)
            {
                await UiDialogHelper.ShowInfoAsync("IRIS", "Failed to generate IRIS XML: " + ex.Message).ConfigureAwait(true);
            }
        }

        private void OpenForms1099FilingCenter()
        {
            // All six filing services must be set on App; if any is null the dashboard does not
            // open.
            if (App.Forms1099DataMapper == null || App.FireFileGenerator == null || App.IrisXmlGenerator == null ||
                App.FireSubmissionService == null || App.IrisSubmissionService == null || App.EFileErrorInterpreter == null)
            {
                _ = UiDialogHelper.ShowInfoAsync("1099 Filing Center", "1099 filing services are not initialized.");
                return;
            }
            // Opened fire-and-forget with the current year copied in, like the EFW2 module.
            _ = ModalModuleHost.ShowDialogAsync(
                "1099 Filing Center",
                close => new Forms1099.Forms1099DashboardViewModel(
                    _companyService,
                    App.Forms1099DataMapper!,
                    App.FireFileGenerator!,
                    App.IrisXmlGenerator!,
                    App.FireSubmissionService!,
                    App.IrisSubmissionService!,
                    App.EFileErrorInterpreter!,
                    close,
                    _companyId)
                {
                    SelectedYear = SelectedYear
                });
        }

        private async Task OpenRunYearEndWindowAsync()
        {
            // The snapshot is taken only when App.SnapshotService is set; without it this step is
            // skipped silently.
            if (App.SnapshotService != null)
            {
                await App.SnapshotService.CreateFullCompanySnapshotAsync(
                    _companyId,
                    "Automatic snapshot before year-end processing.",
                    "Pre-YearEnd",
                    Environment.UserName);
            }

            // The backup runs after the snapshot and before the dialog; this method has no catch,
            // so an exception from either step stops the Run Year-End dialog from opening.
            await _autoBackupScheduler.RunForTriggerAsync(
                _companyId,
                _company.Name,
                "",
                Models.Backup.BackupTrigger.BeforeYearEndRun);

            // Awaited so the command's task finishes only when the user closes the year-end
            // window.
            await ModalModuleHost.ShowDialogAsync(
                "Run Year-End",
                close => new RunYearEndViewModel(
                    _companyId,
                    _companyService,
                    _yearEndAutomationService,
                    _portalManagementService,
                    close));
        }

        private void OpenYearEndHistoryWindow()
        {
            // The history module shares the automation service with Run Year-End and opens
            // fire-and-forget.
            _ = ModalModuleHost.ShowDialogAsync(
                "Year-End History",
                close => new YearEndHistoryViewModel(_companyId, _yearEndAutomationService, close));
        }
    }
}

using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Models.Printing;
using zendeDex.Resources.Strings;
using zendeDex.Services.Payroll;
using zendeDex.Services.Printing;
using zendeDex.Services.Ui;
using zendeDex.Views.Maui.Modules;

namespace zendeDex.ViewModels.Payroll;

/// <summary>
/// Check printing for one payroll batch: the queue of paychecks (check numbers, which checks and
/// stubs to print), the check face preview and its layout design, the employer signature, the
/// print jobs, and the printed-check and printed-stub registers with their reprints.
/// </summary>
public sealed class CheckPrintingViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly IPayrollBatchService _payrollBatchService;
    private readonly IPaycheckService _paycheckService;
    private readonly IEmployeeService _employeeService;
    private readonly ICompanyService _companyService;
    private readonly ICheckLayoutService _checkLayoutService;
    private readonly ISettingsService _settingsService;
    private readonly IPdfExportService _pdfExportService;
    private readonly IYtdCalculator _ytdCalculator = new YtdCalculator(new CompanyDbContextFactory());
    private readonly Guid _batchId;
    private readonly Func<string, Task<bool>> _validatePasscodeAsync;
    private readonly Action _close;
    private readonly Action? _onPrinted;
    private readonly bool _returnHomeAfterPrint;
    private readonly Func<Paycheck, Task>? _openPayStubAfterClose;
    private readonly bool _isReprint;
    private readonly Dictionary<Guid, string> _employeeNames = new();
    private readonly HashSet<Guid> _printedCheckIds = new();
    private readonly HashSet<Guid> _printedStubIds = new();
    private readonly List<CheckHistoryDisplayRow> _historyRows = new();
    private readonly List<PrintedPayStubHistory> _stubHistory = new();

    private Func<byte[]?, Task<SignatureCaptureResult>>? _signatureCapturePresenter;
    private byte[]? _signaturePngBytes;
    private CheckLayoutSnapshot _layout = new();
    private string _layoutTemplateName;
    private CheckPrintPreviewPage _previewPage = new();
    private CheckPrintQueueItem? _selectedQueueItem;
    private CheckPrintPreviewField? _selectedPreviewField;
    private CheckHistoryDisplayRow? _selectedHistoryRow;
    private PrintedPayStubHistory? _selectedStubHistory;
    private bool _isDesignModeEnabled;
    private bool _isBusy;
    private int _startingCheckNumber = 1001;
    private string _passcode = string.Empty;
    private string _printerName = string.Empty;
    private string _payStubLayout;
    private string _historySearchQuery = string.Empty;
    private string _stubHistorySearchQuery = string.Empty;
    private string _statusMessage = string.Empty;
    private string _previewSummary = string.Empty;

    public CheckPrintingViewModel(
        Guid companyId,
        Company company,
        IPayrollBatchService payrollBatchService,
        IPaycheckService paycheckService,
        IEmployeeService employeeService,
        ICompanyService companyService,
        ICheckLayoutService checkLayoutService,
        ISettingsService settingsService,
        IPdfExportService pdfExportService,
        IReadOnlyList<Paycheck> paychecks,
        Guid batchId,
        Func<string, Task<bool>> validatePasscodeAsync,
        Action close,
        Action? onPrinted = null,
        bool returnHomeAfterPrint = false,
        Func<Paycheck, Task>? openPayStubAfterClose = null,
        IReadOnlyList<Paycheck>? reprint = null,
        bool settingsNavigateToCheckPrintingSetupOnly = false)
    {
        _companyId = companyId;
        _company = company;
        _payrollBatchService = payrollBatchService;
        _paycheckService = paycheckService;
        _employeeService = employeeService;
        _companyService = companyService;
        _checkLayoutService = checkLayoutService;
        _settingsService = settingsService;
        _pdfExportService = pdfExportService;
        _batchId = batchId;
        _validatePasscodeAsync = validatePasscodeAsync;
        _close = close;
        _onPrinted = onPrinted;
        _returnHomeAfterPrint = returnHomeAfterPrint;
        _openPayStubAfterClose = openPayStubAfterClose;
        // A reprint request prints the given (already printed) checks again and marks them reprinted.
        _isReprint = reprint is { Count: > 0 };
        _layoutTemplateName = PaycheckCheckPreviewRenderer.ResolveCompanyLayoutTemplateName(company);
        _payStubLayout = "Single";
        _signaturePngBytes = DecodeSignature(company.CheckSignatureImageEncrypted);
        // Setup-only opens on the layout designer.
        _isDesignModeEnabled = settingsNavigateToCheckPrintingSetupOnly;

        foreach (var paycheck in _isReprint ? reprint! : paychecks)
        {
            FilteredPrintQueue.Add(new CheckPrintQueueItem
            {
                Paycheck = paycheck,
                PrintCheck = !paycheck.IsDirectDeposit && !paycheck.IsVoid,
                PrintPayStub = !paycheck.IsVoid
            });
        }

        var firstNumber = FilteredPrintQueue.Select(x => x.Paycheck.CheckNumber ?? 0).Where(x => x > 0).DefaultIfEmpty(0).Min();
        if (firstNumber > 0)
            _startingCheckNumber = firstNumber;

        PrintPaychecksCommand = new AsyncRelayCommand(PrintPaychecksAsync, _ => !IsBusy);
        PrintPayStubsCommand = new AsyncRelayCommand(PrintPayStubsAsync, _ => !IsBusy);
        ApplyStartNumbersCommand = new RelayCommand(ApplyStartNumbers);
        SelectAllPrintTargetsCommand = new RelayCommand(SelectAllPrintTargets);
        RefreshPreviewCommand = new AsyncRelayCommand(RefreshPreviewAsync);
        OpenPreviewWindowCommand = new AsyncRelayCommand(OpenPreviewWindowAsync);
        OpenPayStubPreviewCommand = new AsyncRelayCommand(OpenPayStubPreviewAsync, _ => SelectedQueueItem is not null);
        ToggleDesignModeCommand = new RelayCommand(() => IsDesignModeEnabled = !IsDesignModeEnabled);
        HideSelectedFieldCommand = new AsyncRelayCommand(HideSelectedFieldAsync, _ => SelectedPreviewField is not null);
        DrawSignatureCommand = new AsyncRelayCommand(DrawSignatureAsync, _ => _signatureCapturePresenter is not null);
        ClearSignatureCommand = new AsyncRelayCommand(ClearSignatureAsync, _ => HasSignature);
        RefreshHistoryCommand = new AsyncRelayCommand(RefreshHistoryAsync);
        ClearHistorySearchCommand = new RelayCommand(() => HistorySearchQuery = string.Empty);
        ClearStubHistorySearchCommand = new RelayCommand(() => StubHistorySearchQuery = string.Empty);
        ReprintMarkedChecksCommand = new AsyncRelayCommand(ReprintMarkedChecksAsync, _ => !IsBusy);
        ReprintMarkedStubsCommand = new AsyncRelayCommand(ReprintMarkedStubsAsync, _ => !IsBusy);
        CloseCommand = new AsyncRelayCommand(CloseAsync);

        SelectedQueueItem = FilteredPrintQueue.FirstOrDefault();
        _ = LoadAsync();
    }

    /// <summary>Raised when <see cref="PreviewPage"/> is rebuilt.</summary>
    public event EventHandler? PreviewPageChanged;

    public ObservableCollection<CheckPrintQueueItem> FilteredPrintQueue { get; } = new();
    public ObservableCollection<CheckHistoryDisplayRow> FilteredHistoryRows { get; } = new();
    public ObservableCollection<PrintedPayStubHistory> FilteredStubHistory { get; } = new();

    public string Subtitle => string.Format(CultureInfo.CurrentCulture, "{0} | {1}", _company.Name, _isReprint ? AppResources.CheckPrinting_Reprint : AppResources.CheckPrinting_BatchPrintChecks);

    public CheckPrintQueueItem? SelectedQueueItem
    {
        get => _selectedQueueItem;
        set
        {
            if (!SetProperty(ref _selectedQueueItem, value))
                return;
            CommandManager.InvalidateRequerySuggested();
            _ = RefreshPreviewAsync();
        }
    }

    public CheckPrintPreviewPage PreviewPage
    {
        get => _previewPage;
        private set
        {
            _previewPage = value;
            OnPropertyChanged();
            PreviewPageChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public CheckPrintPreviewField? SelectedPreviewField
    {
        get => _selectedPreviewField;
        private set
        {
            if (SetProperty(ref _selectedPreviewField, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>While on, preview fields show their boxes and can be dragged; each drop saves the layout.</summary>
    public bool IsDesignModeEnabled
    {
        get => _isDesignModeEnabled;
        set
        {
            if (SetProperty(ref _isDesignModeEnabled, value))
                PreviewPageChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public int StartingCheckNumber
    {
        get => _startingCheckNumber;
        set => SetProperty(ref _startingCheckNumber, Math.Clamp(value, 1, 9_999_999));
    }

    /// <summary>Company passcode, asked when the signature is password protected and for reprints.</summary>
    public string Passcode
    {
        get => _passcode;
        set => SetProperty(ref _passcode, value);
    }

    public string PrinterName
    {
        get => _printerName;
        set => SetProperty(ref _printerName, value ?? string.Empty);
    }

    public IReadOnlyList<string> PayStubLayouts { get; } = ["Single", "ThreePerPage"];

    public string PayStubLayout
    {
        get => _payStubLayout;
        set => SetProperty(ref _payStubLayout, string.IsNullOrWhiteSpace(value) ? "Single" : value);
    }

    public bool HasSignature => _signaturePngBytes is { Length: > 0 };

    public ImageSource? SignatureImage => HasSignature ? ImageSource.FromStream(() => new MemoryStream(_signaturePngBytes!)) : null;

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>The selected paycheck's pay stub as text, for the stub preview window.</summary>
    public string PreviewSummary
    {
        get => _previewSummary;
        private set => SetProperty(ref _previewSummary, value);
    }

    public double PayStubPreviewFontSize => PayStubDocumentBuilder.ResolvePreviewFontSize(PayStubDisplayOptions.FromCompany(_company));

    public string PrintQueueSummary => string.Format(
        CultureInfo.CurrentCulture,
        AppResources.CheckPrinting_PrintQueueSummaryFormat,
        $"{PendingChecks().Count} check(s), {PendingStubs().Count} stub(s) to print of {FilteredPrintQueue.Count} paycheck(s)");

    /// <summary>Checks or stubs marked to print that have not gone to the printer in this window.</summary>
    public bool HasPendingPrintTasks => PendingChecks().Count > 0 || PendingStubs().Count > 0;

    public string PendingPrintSummary
    {
        get
        {
            var parts = new List<string>();
            var checks = PendingChecks();
            var stubs = PendingStubs();
            if (checks.Count > 0)
                parts.Add($"Paychecks not printed: {string.Join(", ", checks.Select(x => x.EmployeeName))}");
            if (stubs.Count > 0)
                parts.Add($"Pay stubs not printed: {string.Join(", ", stubs.Select(x => x.EmployeeName))}");
            return string.Join("\n", parts);
        }
    }

    public string HistorySearchQuery
    {
        get => _historySearchQuery;
        set
        {
            if (SetProperty(ref _historySearchQuery, value ?? string.Empty))
                ApplyHistoryFilter();
        }
    }

    public string StubHistorySearchQuery
    {
        get => _stubHistorySearchQuery;
        set
        {
            if (SetProperty(ref _stubHistorySearchQuery, value ?? string.Empty))
                ApplyStubHistoryFilter();
        }
    }

    public string HistorySummary => string.Format(
        CultureInfo.CurrentCulture,
        AppResources.CheckPrinting_HistorySummaryFormat,
        $"{FilteredHistoryRows.Count} of {_historyRows.Count} printed check(s), {_historyRows.Count(x => x.ReprintedAt.HasValue)} reprinted");

    public CheckHistoryDisplayRow? SelectedHistoryRow
    {
        get => _selectedHistoryRow;
        set => SetProperty(ref _selectedHistoryRow, value);
    }

    public PrintedPayStubHistory? SelectedStubHistory
    {
        get => _selectedStubHistory;
        set => SetProperty(ref _selectedStubHistory, value);
    }

    public ICommand PrintPaychecksCommand { get; }
    public ICommand PrintPayStubsCommand { get; }
    public ICommand ApplyStartNumbersCommand { get; }
    public ICommand SelectAllPrintTargetsCommand { get; }
    public ICommand RefreshPreviewCommand { get; }
    public ICommand OpenPreviewWindowCommand { get; }
    public ICommand OpenPayStubPreviewCommand { get; }
    public ICommand ToggleDesignModeCommand { get; }
    public ICommand HideSelectedFieldCommand { get; }
    public ICommand DrawSignatureCommand { get; }
    public ICommand ClearSignatureCommand { get; }
    public ICommand RefreshHistoryCommand { get; }
    public ICommand ClearHistorySearchCommand { get; }
    public ICommand ClearStubHistorySearchCommand { get; }
    public ICommand ReprintMarkedChecksCommand { get; }
    public ICommand ReprintMarkedStubsCommand { get; }
    public ICommand CloseCommand { get; }

    /// <summary>The host hands in the view's signature pad.</summary>
    public void SetSignatureCapturePresenter(Func<byte[]?, Task<SignatureCaptureResult>> presenter)
    {
        _signatureCapturePresenter = presenter;
        CommandManager.InvalidateRequerySuggested();
    }

    public void SelectPreviewField(CheckPrintPreviewField field) => SelectedPreviewField = field;

    /// <summary>Stores a dragged field's new place in the company layout, as a template point.</summary>
    public void CommitPreviewFieldPosition(CheckPrintPreviewField field)
    {
        var definition = CheckPrintFieldCatalog.GetDefinitions(_layoutTemplateName).FirstOrDefault(x => x.Name == field.FieldName);
        if (definition is null)
            return;

        var point = CheckPrintLayoutHelper.ToTemplatePoint(field.FieldName, definition, field.X, field.Y, _layout.HorizontalOffset, _layout.VerticalOffset);
        _checkLayoutService.SetFieldPosition(_layout, field.FieldName, point);
        _ = SaveLayoutAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            foreach (var employeeId in FilteredPrintQueue.Select(x => x.Paycheck.EmployeeId).Distinct())
            {
                var employee = await _employeeService.GetByIdAsync(_companyId, employeeId);
                _employeeNames[employeeId] = employee?.FullName ?? string.Empty;
            }

            foreach (var item in FilteredPrintQueue)
                item.EmployeeName = ResolveEmployeeName(item.Paycheck.EmployeeId);

            var settings = await _settingsService.LoadAsync();
            var key = _companyId.ToString();
            if (settings.CheckPrintSelectedPrinterByCompany.TryGetValue(key, out var printer))
                PrinterName = printer;
            if (settings.CheckPayStubLayoutByCompany.TryGetValue(key, out var stubLayout))
                PayStubLayout = stubLayout;

            _layout = await _checkLayoutService.GetLayoutAsync(_companyId, _layoutTemplateName, PrinterName);
            await _checkLayoutService.EnsureLayoutSeededAsync(_companyId, _layout);
            await RefreshPreviewAsync();
            await RefreshHistoryAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }

        RaiseQueueSummary();
    }

    private string ResolveEmployeeName(Guid employeeId) =>
        _employeeNames.TryGetValue(employeeId, out var name) ? name : string.Empty;

    private List<CheckPrintQueueItem> PendingChecks() => FilteredPrintQueue
        .Where(x => x.PrintCheck && IsPaperCheck(x.Paycheck) && !_printedCheckIds.Contains(x.Paycheck.Id))
        .ToList();

    private List<CheckPrintQueueItem> PendingStubs() => FilteredPrintQueue
        .Where(x => x.PrintPayStub && !x.Paycheck.IsVoid && !_printedStubIds.Contains(x.Paycheck.Id))
        .ToList();

    private static bool IsPaperCheck(Paycheck paycheck) => !paycheck.IsDirectDeposit && !paycheck.IsVoid && paycheck.NetPay > 0m;

    private void RaiseQueueSummary()
    {
        OnPropertyChanged(nameof(PrintQueueSummary));
        OnPropertyChanged(nameof(HasPendingPrintTasks));
        OnPropertyChanged(nameof(PendingPrintSummary));
    }

    /// <summary>Numbers the paper checks marked to print from the start number, keeping numbers the user typed.</summary>
    private void ApplyStartNumbers()
    {
        var next = StartingCheckNumber;
        var applied = 0;
        foreach (var item in FilteredPrintQueue.Where(x => x.PrintCheck && IsPaperCheck(x.Paycheck)).OrderBy(x => x.EmployeeName, StringComparer.OrdinalIgnoreCase))
        {
            if (item.IsCheckNumberUserSet && item.CheckNumberEditor is int typed)
            {
                next = Math.Max(next, typed + 1);
                continue;
            }

            item.CheckNumberEditor = next++;
            item.RaiseCheckNumberChanged();
            applied++;
        }

        StatusMessage = string.Format(CultureInfo.CurrentCulture, AppResources.CheckPrinting_AppliedStartNumbersFormat, applied);
        _ = RefreshPreviewAsync();
    }

    private void SelectAllPrintTargets()
    {
        foreach (var item in FilteredPrintQueue.Where(x => !x.Paycheck.IsVoid))
        {
            item.PrintCheck = IsPaperCheck(item.Paycheck);
            item.PrintPayStub = true;
        }

        StatusMessage = AppResources.CheckPrinting_SelectAllPrintTargetsDone;
        RaiseQueueSummary();
    }

    private async Task RefreshPreviewAsync()
    {
        try
        {
            var paychecks = SelectedQueueItem is { } selected
                ? new List<Paycheck> { selected.Paycheck }
                : FilteredPrintQueue.Select(x => x.Paycheck).Take(3).ToList();
            PreviewPage = CheckPrintPreviewBuilder.BuildPage(
                _layoutTemplateName,
                _layout,
                _company,
                paychecks,
                ResolveEmployeeName,
                _signaturePngBytes ?? [],
                _company.CheckSignatureScalePercent,
                _company.CheckFaceFontScalePercent,
                includePayPeriodOnCheck: true,
                customBottomText: string.Empty,
                pageLabel: AppResources.CheckPrinting_Preview,
                paperSize: _company.CheckPaperSize);

            if (SelectedQueueItem is { } item)
            {
                var stub = await BuildPayStubAsync(item.Paycheck);
                PreviewSummary = stub is null ? string.Empty : PayStubDocumentBuilder.FormatPreviewText(stub);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private Task OpenPreviewWindowAsync() =>
        MauiNavigationHelper.TryPushForegroundPageAsync(new CheckPrintingPreviewWindowPage(this, AppResources.CheckPrinting_Preview));

    private Task OpenPayStubPreviewAsync() =>
        MauiNavigationHelper.TryPushForegroundPageAsync(new CheckPrintingPayStubPreviewWindowPage(this, AppResources.CheckPrinting_PrintPayStubs));

    private async Task HideSelectedFieldAsync()
    {
        if (SelectedPreviewField is null)
            return;

        _checkLayoutService.SetFieldHidden(_layout, SelectedPreviewField.FieldName, true);
        SelectedPreviewField = null;
        await SaveLayoutAsync();
        await RefreshPreviewAsync();
    }

    private async Task SaveLayoutAsync()
    {
        await _checkLayoutService.SaveLayoutAsync(_companyId, _layout);
        StatusMessage = AppResources.CheckPrinting_CompanyDefaultSaved;
    }

    private async Task DrawSignatureAsync()
    {
        if (_signatureCapturePresenter is null)
            return;

        var result = await _signatureCapturePresenter(_signaturePngBytes);
        if (!result.Saved)
            return;

        if (result.DeleteSaved)
        {
            await ClearSignatureAsync();
            return;
        }

        _signaturePngBytes = result.PngBytes;
        await _companyService.SaveCheckSignaturePngAsync(_companyId, _signaturePngBytes ?? []);
        StatusMessage = AppResources.CheckPrinting_SignatureCaptured;
        OnSignatureChanged();
    }

    private async Task ClearSignatureAsync()
    {
        _signaturePngBytes = null;
        await _companyService.SaveCheckSignaturePngAsync(_companyId, []);
        StatusMessage = AppResources.CheckPrinting_SignatureRemoved;
        OnSignatureChanged();
    }

    private void OnSignatureChanged()
    {
        OnPropertyChanged(nameof(HasSignature));
        OnPropertyChanged(nameof(SignatureImage));
        CommandManager.InvalidateRequerySuggested();
        _ = RefreshPreviewAsync();
    }

    /// <summary>A password-protected signature prints only after the company passcode is entered.</summary>
    private async Task<bool> PasscodeAcceptedAsync()
    {
        if (!string.IsNullOrEmpty(Passcode) && await _validatePasscodeAsync(Passcode))
            return true;

        StatusMessage = "Enter the company passcode to continue.";
        return false;
    }

    private async Task PrintPaychecksAsync()
    {
        var targets = PendingChecks();
        if (targets.Count == 0)
        {
            StatusMessage = "No paper checks are marked to print.";
            return;
        }

        if ((_isReprint || (HasSignature && _company.RequirePasswordForSignaturePrint)) && !await PasscodeAcceptedAsync())
            return;

        IsBusy = true;
        try
        {
            // Checks without a number get the next ones from the start number.
            if (targets.Any(x => x.CheckNumberEditor is not > 0))
                ApplyStartNumbers();

            var checks = targets.Select(x => x.Paycheck).ToList();
            await PrintCheckSheetsAsync(checks, $"Paychecks {_company.Name} {checks[0].PayDate:d}");
            if (_isReprint)
            {
                foreach (var check in checks)
                    await _payrollBatchService.MarkCheckReprintedAsync(_companyId, check.Id, Environment.UserName);
            }
            else
            {
                await _payrollBatchService.RecordBatchPrintedAsync(_companyId, _batchId, checks);
            }

            foreach (var check in checks)
                _printedCheckIds.Add(check.Id);
            StatusMessage = $"{checks.Count} paycheck(s) sent to the printer.";
            _onPrinted?.Invoke();
            await RefreshHistoryAsync();
            // After the post-payroll print, the window closes once nothing is left to print.
            if (_returnHomeAfterPrint && !HasPendingPrintTasks)
                _close();
        }
        catch (Exception ex)
        {
            StatusMessage = "Printing failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            RaiseQueueSummary();
        }
    }

    /// <summary>Three checks to a sheet, in queue order, as one print job.</summary>
    private async Task PrintCheckSheetsAsync(IReadOnlyList<Paycheck> checks, string jobName)
    {
        var sheets = checks.Chunk(3).ToList();
        var surfaces = new List<object>();
        for (var i = 0; i < sheets.Count; i++)
        {
            var page = CheckPrintPreviewBuilder.BuildPage(
                _layoutTemplateName,
                _layout,
                _company,
                sheets[i],
                ResolveEmployeeName,
                _signaturePngBytes ?? [],
                _company.CheckSignatureScalePercent,
                _company.CheckFaceFontScalePercent,
                includePayPeriodOnCheck: true,
                customBottomText: string.Empty,
                pageLabel: $"Page {i + 1} of {sheets.Count}",
                paperSize: _company.CheckPaperSize);
            surfaces.Add(CheckPrintPreviewBuilder.ToRenderSpec(page, _signaturePngBytes));
        }

        await _pdfExportService.PrintReportsAsync(surfaces, jobName, NullIfBlank(PrinterName), _company.CheckPaperSize);
    }

    private async Task PrintPayStubsAsync()
    {
        var targets = PendingStubs();
        if (targets.Count == 0)
        {
            StatusMessage = "No pay stubs are marked to print.";
            return;
        }

        IsBusy = true;
        try
        {
            var stubs = targets.Select(x => x.Paycheck).ToList();
            await PrintStubDocumentsAsync(stubs);
            await _payrollBatchService.RecordPayStubPrintedAsync(_companyId, _batchId, stubs, PayStubLayout);
            foreach (var stub in stubs)
                _printedStubIds.Add(stub.Id);
            await PersistPayStubLayoutAsync();
            StatusMessage = $"{stubs.Count} pay stub(s) sent to the printer.";
            _onPrinted?.Invoke();
            await RefreshHistoryAsync();
            // After the post-payroll print, the window closes once nothing is left to print.
            if (_returnHomeAfterPrint && !HasPendingPrintTasks)
                _close();
        }
        catch (Exception ex)
        {
            StatusMessage = "Printing failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            RaiseQueueSummary();
        }
    }

    private async Task PrintStubDocumentsAsync(IReadOnlyList<Paycheck> paychecks)
    {
        var employees = new Dictionary<Guid, Employee>();
        foreach (var employeeId in paychecks.Select(x => x.EmployeeId).Distinct())
        {
            if (await _employeeService.GetByIdAsync(_companyId, employeeId) is { } employee)
                employees[employeeId] = employee;
        }

        var surfaces = await PayStubPrintElementFactory.BuildPrintElementsAsync(
            paychecks,
            _company,
            employees,
            _ytdCalculator,
            PayStubDisplayOptions.FromCompany(_company),
            string.Equals(PayStubLayout, "ThreePerPage", StringComparison.OrdinalIgnoreCase),
            ResolveEmployeeName);
        await _pdfExportService.PrintReportsAsync(surfaces, $"Pay stubs {_company.Name}", NullIfBlank(PrinterName));
    }

    private async Task<PdfTextDocumentSpec?> BuildPayStubAsync(Paycheck paycheck)
    {
        var employee = await _employeeService.GetByIdAsync(_companyId, paycheck.EmployeeId);
        return employee is null
            ? null
            : await PayStubPrintElementFactory.CreateSingleElementAsync(paycheck, employee, _company, _ytdCalculator, PayStubDisplayOptions.FromCompany(_company));
    }

    private async Task PersistPayStubLayoutAsync()
    {
        var settings = await _settingsService.LoadAsync();
        settings.CheckPayStubLayoutByCompany[_companyId.ToString()] = PayStubLayout;
        if (!string.IsNullOrWhiteSpace(PrinterName))
            settings.CheckPrintSelectedPrinterByCompany[_companyId.ToString()] = PrinterName;
        await _settingsService.SaveAsync(settings);
    }

    private async Task RefreshHistoryAsync()
    {
        var paychecks = (await _paycheckService.GetByBatchAsync(_companyId, _batchId)).ToDictionary(x => x.Id);
        var printed = await _payrollBatchService.GetPrintedChecksAsync(_companyId, _batchId);
        _historyRows.Clear();
        foreach (var row in printed)
        {
            paychecks.TryGetValue(row.CheckId, out var paycheck);
            _historyRows.Add(new CheckHistoryDisplayRow
            {
                CheckId = row.CheckId,
                CheckNumber = row.CheckNumber,
                EmployeeId = row.EmployeeId,
                EmployeeName = ResolveEmployeeName(row.EmployeeId),
                PayDate = paycheck?.PayDate ?? row.PayDate,
                NetPay = paycheck?.NetPay ?? 0m,
                GrossPay = paycheck?.GrossPay ?? 0m,
                PrintedAt = row.PrintedAt,
                ReprintedAt = row.ReprintedAt,
                VoidStatus = row.VoidStatus || paycheck?.IsVoid == true
            });
        }

        _stubHistory.Clear();
        foreach (var stub in await _payrollBatchService.GetPrintedPayStubsAsync(_companyId, _batchId))
        {
            stub.EmployeeName = ResolveEmployeeName(stub.EmployeeId);
            _stubHistory.Add(stub);
        }

        ApplyHistoryFilter();
        ApplyStubHistoryFilter();
    }

    private void ApplyHistoryFilter()
    {
        var query = HistorySearchQuery.Trim();
        FilteredHistoryRows.Clear();
        foreach (var row in _historyRows.Where(x => query.Length == 0
                     || x.EmployeeName.Contains(query, StringComparison.OrdinalIgnoreCase)
                     || x.CheckNumber.ToString(CultureInfo.InvariantCulture).Contains(query, StringComparison.Ordinal)))
            FilteredHistoryRows.Add(row);
        OnPropertyChanged(nameof(HistorySummary));
    }

    private void ApplyStubHistoryFilter()
    {
        var query = StubHistorySearchQuery.Trim();
        FilteredStubHistory.Clear();
        foreach (var row in _stubHistory.Where(x => query.Length == 0 || x.EmployeeName.Contains(query, StringComparison.OrdinalIgnoreCase)))
            FilteredStubHistory.Add(row);
    }

    /// <summary>Prints the register rows marked for reprint again and stamps them reprinted; needs the company passcode.</summary>
    private async Task ReprintMarkedChecksAsync()
    {
        var marked = _historyRows.Where(x => x.ReprintSelected && !x.VoidStatus).ToList();
        if (marked.Count == 0)
        {
            StatusMessage = AppResources.CheckPrinting_ReprintMarkedChecksNone;
            return;
        }

        if (!await PasscodeAcceptedAsync())
            return;

        IsBusy = true;
        try
        {
            var paychecks = (await _paycheckService.GetByBatchAsync(_companyId, _batchId)).ToDictionary(x => x.Id);
            var checks = marked.Where(x => paychecks.ContainsKey(x.CheckId)).Select(x => paychecks[x.CheckId]).ToList();
            await PrintCheckSheetsAsync(checks, $"Reprint {_company.Name}");
            foreach (var check in checks)
                await _payrollBatchService.MarkCheckReprintedAsync(_companyId, check.Id, Environment.UserName);
            StatusMessage = string.Format(CultureInfo.CurrentCulture, AppResources.CheckPrinting_ReprintMarkedChecksDoneFormat, checks.Count);
            await RefreshHistoryAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = "Printing failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task ReprintMarkedStubsAsync()
    {
        var marked = _stubHistory.Where(x => x.ReprintSelected).ToList();
        if (marked.Count == 0)
        {
            StatusMessage = AppResources.CheckPrinting_ReprintMarkedStubsNone;
            return;
        }

        IsBusy = true;
        try
        {
            var paychecks = (await _paycheckService.GetByBatchAsync(_companyId, _batchId)).ToDictionary(x => x.Id);
            var stubs = marked.Where(x => paychecks.ContainsKey(x.PaycheckId)).Select(x => paychecks[x.PaycheckId]).ToList();
            await PrintStubDocumentsAsync(stubs);
            foreach (var stub in stubs)
                await _payrollBatchService.MarkPayStubReprintedAsync(_companyId, stub.Id, Environment.UserName);
            StatusMessage = string.Format(CultureInfo.CurrentCulture, AppResources.CheckPrinting_ReprintMarkedStubsDoneFormat, stubs.Count);
            await RefreshHistoryAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = "Printing failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task CloseAsync()
    {
        _close();
        if (_openPayStubAfterClose is not null && SelectedQueueItem is { } item)
            await _openPayStubAfterClose(item.Paycheck);
    }

    private static string? NullIfBlank(string value) => string.IsNullOrWhiteSpace(value) ? null : value;

    internal static byte[]? DecodeSignature(string? base64)
    {
        if (string.IsNullOrWhiteSpace(base64))
            return null;
        try
        {
            return Convert.FromBase64String(base64);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}

using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using zendeDex.EFile.Models.EFile;
using zendeDex.Models;
using zendeDex.Models.EFile;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Services.EFile;
using zendeDex.Services.EFile.MeF;
using zendeDex.Services.EFile.Nc;
using zendeDex.Services.EFile.Ssa;

namespace zendeDex.ViewModels.EFile;

/// <summary>
/// Production e-file center: the company's packaged IRS and NC transmissions and queued EFW2 files
/// go to the live agencies through the production submission services; the reconciliation gate,
/// each service's readiness check and rejected acknowledgments feed the correction work queue, and
/// the production history is filtered, polled, retried and exported from here.
/// </summary>
public sealed class ProductionEFileCenterViewModel : ViewModelBase
{
    /// <summary>A submitted filing without an acknowledgment after this long is overdue.</summary>
    private static readonly TimeSpan AckOverdueAfter = TimeSpan.FromHours(24);

    private readonly Guid _companyId;
    private readonly ICompanyService _companyService;
    private readonly IEFileTransmissionRepository? _transmissionRepository;
    private readonly IEFileSubmissionRepository? _submissionRepository;
    private readonly EFilePackagingService _packagingService;
    private readonly MeFProductionSubmissionService? _mefService;
    private readonly SsaProductionSubmissionService? _ssaService;
    private readonly NcDorProductionSubmissionService? _ncService;
    private readonly ISettingsService _settingsService;
    private readonly FilingReconciliationGateService? _gateService;
    private readonly Action<EFileCorrectionTarget>? _openCorrectionTarget;
    private readonly EFileErrorInterpreter? _errorInterpreter;
    /// <summary>
    /// This holds the full, unfiltered production history. ProductionHistory is the filtered view
    /// rebuilt from it, and the alerts and Ack issues read this list.
    /// </summary>
    private readonly List<EFileSubmissionRecord> _history = new();

    private Company? _company;
    private EFileTransmissionRecord? _selectedIrsQueueItem;
    private EFileTransmissionRecord? _selectedNcQueueItem;
    private ProductionSsaQueueItem? _selectedSsaQueueItem;
    private ProductionGateIssueRow? _selectedGateIssue;
    private ProductionSubmissionHistoryRow? _selectedHistoryItem;
    /// <summary>
    /// The filters default to the localized show-all string. ApplyHistoryFilter compares against
    /// the same resources, so the option lists and the comparisons must use identical strings.
    /// </summary>
    private string _selectedHistoryJurisdictionFilter = AppResources.ProductionEFileCenter_FilterShowAll;
    private string _selectedHistoryStatusFilter = AppResources.ProductionEFileCenter_FilterShowAll;
    private string _productionReadinessLabel = string.Empty;
    private string _historyFilterSummary = string.Empty;
    private string _statusMessage = string.Empty;
    private bool _isProductionMode;

    public ProductionEFileCenterViewModel(
        Guid companyId,
        ICompanyService companyService,
        IEFileTransmissionRepository? transmissionRepository,
        IEFileSubmissionRepository? submissionRepository,
        EFilePackagingService packagingService,
        MeFProductionSubmissionService? mefService,
        SsaProductionSubmissionService? ssaService,
        NcDorProductionSubmissionService? ncService,
        ISettingsService settingsService,
        FilingReconciliationGateService? gateService,
        Action<EFileCorrectionTarget>? openCorrectionTarget,
        EFileErrorInterpreter? errorInterpreter)
    {
        _companyId = companyId;
        _companyService = companyService;
        _transmissionRepository = transmissionRepository;
        _submissionRepository = submissionRepository;
        _packagingService = packagingService;
        _mefService = mefService;
        _ssaService = ssaService;
        _ncService = ncService;
        _settingsService = settingsService;
        _gateService = gateService;
        _openCorrectionTarget = openCorrectionTarget;
        _errorInterpreter = errorInterpreter;

        HistoryJurisdictionFilters = new ObservableCollection<string>
        {
            AppResources.ProductionEFileCenter_FilterShowAll, "IRS", "SSA", "NC"
        };
        HistoryStatusFilters = new ObservableCollection<string>
        {
            AppResources.ProductionEFileCenter_FilterShowAll,
            AppResources.ProductionEFileCenter_FilterPendingAck,
            AppResources.ProductionEFileCenter_FilterAccepted,
            AppResources.ProductionEFileCenter_FilterRejectedFailed,
            AppResources.ProductionEFileCenter_FilterNeedsAttention
        };

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        RunReadinessCheckCommand = new AsyncRelayCommand(RunReadinessCheckAsync);
        OpenAllCriticalCorrectionsCommand = new RelayCommand(OpenAllCriticalCorrections);
        // A row passed as the parameter wins over the selection. Any other parameter falls back to
        // SelectedGateIssue, and a null target does nothing.
        OpenCorrectionTargetCommand = new RelayCommand(p => OpenCorrection((p as ProductionGateIssueRow ?? SelectedGateIssue)?.CorrectionTarget));
        SubmitSelectedIrsCommand = new AsyncRelayCommand(SubmitSelectedIrsAsync, _ => SelectedIrsQueueItem is not null);
        SubmitSelectedNcCommand = new AsyncRelayCommand(SubmitSelectedNcAsync, _ => SelectedNcQueueItem is not null);
        AddSsaQueueFileCommand = new RelayCommand(AddSsaQueueFile);
        // The ! relies on the CanExecute check for a selection.
        RemoveSelectedSsaQueueCommand = new RelayCommand(() => SsaQueue.Remove(SelectedSsaQueueItem!), () => SelectedSsaQueueItem is not null);
        SubmitSelectedSsaCommand = new AsyncRelayCommand(SubmitSelectedSsaAsync, _ => SelectedSsaQueueItem is not null);
        RetrySubmissionCommand = new AsyncRelayCommand(RetrySubmissionAsync, _ => CanRetrySelected());
        PollAcknowledgmentCommand = new AsyncRelayCommand(PollAcknowledgmentAsync, _ => SelectedHistoryItem is not null);
        ViewAcknowledgmentCommand = new RelayCommand(ViewAcknowledgment, () => SelectedHistoryItem is not null);
        ViewErrorsCommand = new RelayCommand(ViewErrors, () => SelectedHistoryItem is not null);
        OpenHistoryCorrectionCommand = new RelayCommand(OpenHistoryCorrection, () => SelectedHistoryItem is not null);
        DownloadEnvelopeCommand = new RelayCommand(DownloadEnvelope, () => SelectedHistoryItem is not null);
        DownloadAcknowledgmentCommand = new RelayCommand(DownloadAcknowledgment, () => SelectedHistoryItem is not null);
        ExportGateCertificateCommand = new RelayCommand(ExportGateCertificate, () => SelectedHistoryItem is not null);
        ViewGateCertificateCommand = new RelayCommand(ViewGateCertificate, () => SelectedHistoryItem is not null);

        // This is not awaited, so the queues and history stay empty until the first refresh
        // completes.
        _ = RefreshAsync();
    }

    public ObservableCollection<string> ReadinessMessages { get; } = new();
    public ObservableCollection<string> OperationalAlerts { get; } = new();
    public ObservableCollection<ProductionGateIssueRow> GateIssues { get; } = new();
    public ObservableCollection<EFileTransmissionRecord> IrsQueue { get; } = new();
    public ObservableCollection<EFileTransmissionRecord> NcQueue { get; } = new();
    public ObservableCollection<ProductionSsaQueueItem> SsaQueue { get; } = new();
    public ObservableCollection<ProductionSubmissionHistoryRow> ProductionHistory { get; } = new();
    public ObservableCollection<string> HistoryJurisdictionFilters { get; }
    public ObservableCollection<string> HistoryStatusFilters { get; }

    public EFileTransmissionRecord? SelectedIrsQueueItem
    {
        get => _selectedIrsQueueItem;
        set { if (SetProperty(ref _selectedIrsQueueItem, value)) CommandManager.InvalidateRequerySuggested(); }
    }

    public EFileTransmissionRecord? SelectedNcQueueItem
    {
        get => _selectedNcQueueItem;
        set { if (SetProperty(ref _selectedNcQueueItem, value)) CommandManager.InvalidateRequerySuggested(); }
    }

    public ProductionSsaQueueItem? SelectedSsaQueueItem
    {
        get => _selectedSsaQueueItem;
        set { if (SetProperty(ref _selectedSsaQueueItem, value)) CommandManager.InvalidateRequerySuggested(); }
    }

    public ProductionGateIssueRow? SelectedGateIssue
    {
        get => _selectedGateIssue;
        // No requery is needed here, because the correction command has no CanExecute.
        set => SetProperty(ref _selectedGateIssue, value);
    }

    public ProductionSubmissionHistoryRow? SelectedHistoryItem
    {
        get => _selectedHistoryItem;
        set { if (SetProperty(ref _selectedHistoryItem, value)) CommandManager.InvalidateRequerySuggested(); }
    }

    public string SelectedHistoryJurisdictionFilter
    {
        get => _selectedHistoryJurisdictionFilter;
        set { if (SetProperty(ref _selectedHistoryJurisdictionFilter, value)) ApplyHistoryFilter(); }
    }

    public string SelectedHistoryStatusFilter
    {
        get => _selectedHistoryStatusFilter;
        set { if (SetProperty(ref _selectedHistoryStatusFilter, value)) ApplyHistoryFilter(); }
    }

    public bool IsProductionMode { get => _isProductionMode; private set => SetProperty(ref _isProductionMode, value); }
    public string ProductionReadinessLabel { get => _productionReadinessLabel; private set => SetProperty(ref _productionReadinessLabel, value); }
    public string HistoryFilterSummary { get => _historyFilterSummary; private set => SetProperty(ref _historyFilterSummary, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }

    public ICommand RefreshCommand { get; }
    public ICommand RunReadinessCheckCommand { get; }
    public ICommand OpenAllCriticalCorrectionsCommand { get; }
    public ICommand OpenCorrectionTargetCommand { get; }
    public ICommand SubmitSelectedIrsCommand { get; }
    public ICommand SubmitSelectedNcCommand { get; }
    public ICommand AddSsaQueueFileCommand { get; }
    public ICommand RemoveSelectedSsaQueueCommand { get; }
    public ICommand SubmitSelectedSsaCommand { get; }
    public ICommand RetrySubmissionCommand { get; }
    public ICommand PollAcknowledgmentCommand { get; }
    public ICommand ViewAcknowledgmentCommand { get; }
    public ICommand ViewErrorsCommand { get; }
    public ICommand OpenHistoryCorrectionCommand { get; }
    public ICommand DownloadEnvelopeCommand { get; }
    public ICommand DownloadAcknowledgmentCommand { get; }
    public ICommand ExportGateCertificateCommand { get; }
    public ICommand ViewGateCertificateCommand { get; }

    /// <summary>
    /// Reloads the environment, the company's packaged transmissions that have no live production
    /// submission yet, and the production history with its alerts and rejected-ack issues.
    /// </summary>
    public async Task RefreshAsync()
    {
        var settings = await _settingsService.LoadAsync();
        IsProductionMode = settings.CurrentEFileEnvironment == EFileEnvironment.Production;
        // The company is loaded once and cached. If the lookup returns null, the next refresh
        // tries again.
        _company ??= await _companyService.GetByIdAsync(_companyId);

        _history.Clear();
        // Without a submission repository, the history stays empty.
        if (_submissionRepository is not null)
            _history.AddRange(await _submissionRepository.GetProductionAsync());

        // Packages with a Submitted, Pending or Accepted submission leave the queues. Rejected or
        // failed ones do not count, so their packages show up again for resubmission.
        var livePackages = _history
            .Where(x => x.Status is "Submitted" or "Pending" or "Accepted")
            .Select(x => x.PackageId)
            .ToHashSet();
        var transmissions = _transmissionRepository is null
            ? new List<EFileTransmissionRecord>()
            : (await _transmissionRepository.GetAllAsync())
                .Where(x => IsThisCompany(x.EmployerEIN) && !livePackages.Contains(x.PackageId))
                .ToList();

        // Matching is case-insensitive. Transmissions for any other jurisdiction appear in neither
        // queue.
        Reload(IrsQueue, transmissions.Where(x => string.Equals(x.Jurisdiction, "IRS", StringComparison.OrdinalIgnoreCase)));
        Reload(NcQueue, transmissions.Where(x => string.Equals(x.Jurisdiction, "NC", StringComparison.OrdinalIgnoreCase)));

        // These three read _history, so they must run after it is reloaded above.
        ApplyHistoryFilter();
        BuildOperationalAlerts();
        BuildAcknowledgmentIssues();
        // The label is set only while empty. A readiness result therefore survives later
        // refreshes, and this mode text is not updated if the environment changes afterwards.
        if (string.IsNullOrEmpty(ProductionReadinessLabel))
            ProductionReadinessLabel = IsProductionMode ? "Production mode: run the readiness check before filing." : "Test mode: production filing is off.";
        StatusMessage = $"{IrsQueue.Count} IRS and {NcQueue.Count} NC package(s) queued; {_history.Count} production submission(s).";
    }

    /// <summary>
    /// Runs each agency's production readiness check and the reconciliation gate on every queued
    /// IRS and NC package; gate errors become critical correction items and warnings plain ones.
    /// </summary>
    private async Task RunReadinessCheckAsync()
    {
        ReadinessMessages.Clear();
        // Readiness and gate rows are rebuilt here. Ack rows are kept because
        // BuildAcknowledgmentIssues owns them.
        foreach (var issue in GateIssues.Where(x => x.Source != "Ack").ToList())
            GateIssues.Remove(issue);

        var notReady = 0;
        async Task CheckAsync(string agency, Func<Task<(bool IsReady, List<string> Errors)>>? check)
        {
            if (check is null)
            {
                ReadinessMessages.Add($"{agency}: production service is not available.");
                notReady++;
                return;
            }

            var (isReady, errors) = await check();
            if (isReady)
            {
                ReadinessMessages.Add($"{agency}: ready.");
                return;
            }

            notReady++;
            foreach (var error in errors)
            {
                ReadinessMessages.Add($"{agency}: {error}");
                // Every readiness error is routed to the signature settings correction area.
                GateIssues.Add(new ProductionGateIssueRow("Readiness", agency, "Critical", error, EFileCorrectionTarget.SignatureSettings));
            }
        }

        // The three agency checks run one after another, and a missing service counts as not
        // ready.
        await CheckAsync("IRS", _mefService is null ? null : () => _mefService.ValidateProductionReadinessAsync(_companyId));
        await CheckAsync("SSA", _ssaService is null ? null : () => _ssaService.ValidateProductionReadinessAsync(_companyId));
        await CheckAsync("NC", _ncService is null ? null : () => _ncService.ValidateProductionReadinessAsync(_companyId));

        // Without a gate service the gate is skipped and does not count against readiness. Only
        // the queues from the last refresh are checked.
        if (_gateService is not null)
        {
            foreach (var transmission in IrsQueue.Concat(NcQueue))
            {
                var gate = await _gateService.ValidateTransmissionAsync(transmission);
                foreach (var error in gate.Errors)
                    GateIssues.Add(new ProductionGateIssueRow("Gate", transmission.FormType, "Critical", $"{transmission.Period}: {error}", EFileCorrectionTarget.PayrollTotals));
                foreach (var warning in gate.Warnings)
                    GateIssues.Add(new ProductionGateIssueRow("Gate", transmission.FormType, "Warning", $"{transmission.Period}: {warning}", EFileCorrectionTarget.PayrollTotals));
                // Whether a transmission passes depends on the gate's IsPass, not on whether
                // warnings were added.
                if (!gate.IsPass)
                    notReady++;
            }
        }

        // The critical count covers all GateIssues, including Ack rows kept from the last refresh,
        // not only the issues found by this check.
        ProductionReadinessLabel = notReady == 0
            ? "Production readiness: all checks passed."
            : $"Production readiness: {GateIssues.Count(x => x.Severity == "Critical")} critical issue(s) to fix.";
        StatusMessage = ProductionReadinessLabel;
    }

    private async Task SubmitSelectedIrsAsync()
    {
        if (SelectedIrsQueueItem is null || _mefService is null)
            return;

        // Each production filing records the Windows user name and the workstation's first IPv4
        // address.
        await SubmitAsync("IRS", () => _mefService.SubmitTransmissionRecordAsync(SelectedIrsQueueItem, Environment.UserName, GetLocalIpAddress(), _companyId));
    }

    private async Task SubmitSelectedNcAsync()
    {
        if (SelectedNcQueueItem is null || _ncService is null)
            return;

        await SubmitAsync("NC", () => _ncService.SubmitTransmissionRecordAsync(SelectedNcQueueItem, Environment.UserName, GetLocalIpAddress(), _companyId));
    }

    private async Task SubmitSelectedSsaAsync()
    {
        if (SelectedSsaQueueItem is not { } item || _ssaService is null)
            return;

        var submitted = await SubmitAsync("SSA", () => _ssaService.SubmitEfw2Async(
            item.FilePath, item.EmployerName, item.EmployerEin, item.TaxYear, Environment.UserName, GetLocalIpAddress(), _companyId));
        // The file leaves the SSA queue only after a successful submission. On failure it stays
        // queued for another try.
        if (submitted)
            SsaQueue.Remove(item);
    }

    private async Task<bool> SubmitAsync(string agency, Func<Task<EFileSubmissionRecord>> submit)
    {
        try
        {
            var record = await submit();
            await RefreshAsync();
            // RefreshAsync builds new row objects, so the submission is found again by record Id.
            // The selection is null if the current filter hides it.
            SelectedHistoryItem = ProductionHistory.FirstOrDefault(x => x.Record.Id == record.Id);
            StatusMessage = $"{agency} {record.FormType} {record.Period} submitted: {record.Status}.";
            return true;
        }
        catch (Exception ex)
        {
            StatusMessage = $"{agency} production submission failed: {ex.Message}";
            MessageBox.Show(StatusMessage, AppResources.ReportsHome_ProductionEFileCenter, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    /// <summary>
    /// Queues an EFW2 file; the tax year, EIN and employer name are read from its RE record, and
    /// the company's own name and EIN stand in when the file has none.
    /// </summary>
    private void AddSsaQueueFile()
    {
        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = AppResources.ProductionEFileCenter_AddEfw2File,
            Filter = "EFW2 (*.txt)|*.txt|All files (*.*)|*.*",
            CheckFileExists = true
        };
        if (dialog.ShowDialog() != true)
            return;

        // The company name and EIN are fallbacks for files without a readable RE record. They are
        // empty strings if the company has not loaded yet.
        var item = ProductionSsaQueueItem.FromFile(dialog.FileName, _company?.Name ?? string.Empty, _company?.EIN ?? string.Empty);
        SsaQueue.Add(item);
        SelectedSsaQueueItem = item;
    }

    private async Task RetrySubmissionAsync()
    {
        if (SelectedHistoryItem?.Record is not { } record)
            return;

        // An unknown jurisdiction or a missing service throws inside the lambda. SubmitAsync
        // catches this and reports it as a failed submission.
        await SubmitAsync(record.Jurisdiction, () => record.Jurisdiction.ToUpperInvariant() switch
        {
            "IRS" when _mefService is not null => _mefService.RetrySubmissionAsync(record.Id, Environment.UserName, GetLocalIpAddress(), _companyId),
            "SSA" when _ssaService is not null => _ssaService.RetrySubmissionAsync(record.Id, Environment.UserName, GetLocalIpAddress(), _companyId),
            "NC" when _ncService is not null => _ncService.RetrySubmissionAsync(record.Id, Environment.UserName, GetLocalIpAddress(), _companyId),
            _ => throw new InvalidOperationException($"No production service for {record.Jurisdiction}.")
        });
    }

    private async Task PollAcknowledgmentAsync()
    {
        if (SelectedHistoryItem?.Record is not { } record)
            return;

        try
        {
            var updated = record.Jurisdiction.ToUpperInvariant() switch
            {
                "IRS" when _mefService is not null => await _mefService.PollAcknowledgmentAsync(record.Id),
                "SSA" when _ssaService is not null => await _ssaService.PollAcknowledgmentAsync(record.Id),
                "NC" when _ncService is not null => await _ncService.PollAcknowledgmentAsync(record.Id),
                _ => throw new InvalidOperationException($"No production service for {record.Jurisdiction}.")
            };
            await RefreshAsync();
            // The updated submission is selected again by Id, as after a submission.
            SelectedHistoryItem = ProductionHistory.FirstOrDefault(x => x.Record.Id == updated.Id);
            StatusMessage = $"Acknowledgment for {updated.FormType} {updated.Period}: {updated.Status}.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Acknowledgment polling failed: " + ex.Message;
            MessageBox.Show(StatusMessage, AppResources.ReportsHome_ProductionEFileCenter, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Status is compared ignoring case here, while IsRejectedOrFailed requires the exact strings.
    /// </summary>
    private bool CanRetrySelected() =>
        SelectedHistoryItem?.Record.Status is { } status
        && (status.Equals("Rejected", StringComparison.OrdinalIgnoreCase) || status.Equals("Failed", StringComparison.OrdinalIgnoreCase));

    private void ViewAcknowledgment()
    {
        var ack = SelectedHistoryItem?.Record.ProductionAcknowledgmentXml;
        MessageBox.Show(
            string.IsNullOrWhiteSpace(ack) ? "No acknowledgment is available yet." : ack,
            AppResources.ProductionEFileCenter_AckViewer,
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    private void ViewErrors()
    {
        if (SelectedHistoryItem?.Record is not { } record)
            return;

        var errors = InterpretErrors(record);
        MessageBox.Show(
            errors.Count == 0
                ? "No errors were reported for this submission."
                : string.Join(Environment.NewLine + Environment.NewLine, errors.Select(e => $"{e.Code} {e.Field}: {e.Message} {e.SuggestedFix}".Trim())),
            AppResources.ProductionEFileCenter_ErrorViewer,
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    private void OpenHistoryCorrection()
    {
        if (SelectedHistoryItem?.Record is not { } record)
            return;

        // Only the first interpreted error's correction area is opened.
        var first = InterpretErrors(record).FirstOrDefault();
        if (first is null)
        {
            StatusMessage = "The selected submission has no errors to correct.";
            return;
        }

        OpenCorrection(first.CorrectionTarget);
    }

    private void OpenAllCriticalCorrections()
    {
        // Distinct opens each area once. For example, three payroll-total issues and one signature
        // issue open two areas.
        var targets = GateIssues.Where(x => x.Severity == "Critical").Select(x => x.CorrectionTarget).Distinct().ToList();
        if (targets.Count == 0)
        {
            StatusMessage = "No critical issues to fix.";
            return;
        }

        foreach (var target in targets)
            OpenCorrection(target);
    }

    private void OpenCorrection(EFileCorrectionTarget? target)
    {
        if (target is null)
            return;

        if (_openCorrectionTarget is null)
        {
            StatusMessage = "Correction navigation is not configured.";
            return;
        }

        _openCorrectionTarget(target.Value);
    }

    private void DownloadEnvelope()
    {
        if (SelectedHistoryItem?.Record is not { } record)
            return;

        if (!File.Exists(record.PackagePath))
        {
            StatusMessage = "The package for this submission is no longer on disk.";
            return;
        }

        // Overwrite lets the user pick an existing file in the dialog. Without it, File.Copy
        // throws for an existing file.
        SaveCopy(Path.GetFileName(record.PackagePath), path => File.Copy(record.PackagePath, path, overwrite: true), "Envelope package");
    }

    private void DownloadAcknowledgment()
    {
        if (SelectedHistoryItem?.Record is not { } record)
            return;

        if (string.IsNullOrWhiteSpace(record.ProductionAcknowledgmentXml))
        {
            StatusMessage = "No acknowledgment is available yet.";
            return;
        }

        // The Id in N format (32 hex digits, no hyphens) keeps the default names of different
        // submissions apart.
        SaveCopy($"ACK_{record.Jurisdiction}_{record.FormType}_{record.Id:N}.xml", path => File.WriteAllText(path, record.ProductionAcknowledgmentXml), "Acknowledgment");
    }

    private void ViewGateCertificate()
    {
        var certificate = SelectedHistoryItem is null ? null : FindGateCertificate(SelectedHistoryItem.Record);
        MessageBox.Show(
            certificate ?? "This submission carries no reconciliation gate certificate.",
            AppResources.ProductionEFileCenter_ViewGateCertificate,
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    private void ExportGateCertificate()
    {
        if (SelectedHistoryItem?.Record is not { } record)
            return;

        var certificate = FindGateCertificate(record);
        if (certificate is null)
        {
            StatusMessage = "This submission carries no reconciliation gate certificate.";
            return;
        }

        SaveCopy($"GateCertificate_{record.FormType}_{record.Period}_{record.Id:N}.json", path => File.WriteAllText(path, certificate), "Gate certificate");
    }

    private void SaveCopy(string fileName, Action<string> write, string what)
    {
        // The starting folder uses the company name and today's year, not the submission's period.
        var directory = TransmissionOutputPaths.GetDefaultTransmissionDirectory(_company?.Name ?? "Company", DateTime.Today.Year);
        Directory.CreateDirectory(directory);
        var dialog = new Microsoft.Win32.SaveFileDialog { InitialDirectory = directory, FileName = fileName };
        if (dialog.ShowDialog() != true)
            return;

        try
        {
            write(dialog.FileName);
            StatusMessage = $"{what} saved to {dialog.FileName}.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"{what} could not be saved: {ex.Message}";
        }
    }

    /// <summary>
    /// The gate certificate is the FilingGateCertificate entry the production services write into
    /// the submission's audit trail.
    /// </summary>
    private static string? FindGateCertificate(EFileSubmissionRecord record)
    {
        try
        {
            // A blank audit trail becomes an empty array, so the method returns null.
            using var audit = JsonDocument.Parse(string.IsNullOrWhiteSpace(record.AuditTrailJson) ? "[]" : record.AuditTrailJson);
            foreach (var entry in audit.RootElement.EnumerateArray())
            {
                // The first FilingGateCertificate entry that has details wins.
                if (entry.TryGetProperty("action", out var action) && action.GetString() == "FilingGateCertificate"
                    && entry.TryGetProperty("details", out var details))
                    return details.GetString();
            }
        }
        catch (JsonException)
        {
        }

        return null;
    }

    private List<EFileInterpretedError> InterpretErrors(EFileSubmissionRecord record)
    {
        var codes = ParseJsonArray(record.ErrorCodesJson);
        var messages = ParseJsonArray(record.ErrorMessagesJson);
        var fields = ParseJsonArray(record.ErrorFieldsJson);
        var result = new List<EFileInterpretedError>();
        // Without an interpreter, no errors are returned. ViewErrors then reports none, and no Ack
        // issues are built.
        if (_errorInterpreter is null)
            return result;

        // Codes and messages are paired by index, and missing entries become empty strings. For
        // example, 3 codes and 1 message give 3 errors, the last two without a message. Fields
        // never add entries.
        var count = Math.Max(codes.Count, messages.Count);
        for (var i = 0; i < count; i++)
        {
            result.Add(_errorInterpreter.Interpret(
                i < codes.Count ? codes[i] : string.Empty,
                i < messages.Count ? messages[i] : string.Empty,
                i < fields.Count ? fields[i] : string.Empty));
        }

        return result;
    }

    /// <summary>Rejected and failed production submissions put their interpreted errors on the work queue.</summary>
    private void BuildAcknowledgmentIssues()
    {
        // Ack rows are rebuilt on every refresh, while readiness and gate rows are left in place.
        foreach (var issue in GateIssues.Where(x => x.Source == "Ack").ToList())
            GateIssues.Remove(issue);

        foreach (var record in _history.Where(IsRejectedOrFailed))
        {
            foreach (var error in InterpretErrors(record))
            {
                GateIssues.Add(new ProductionGateIssueRow(
                    "Ack",
                    record.FormType,
                    "Critical",
                    $"{record.Jurisdiction} {record.Period}: {error.Code} {error.Message}".Trim(),
                    error.CorrectionTarget));
            }
        }
    }

    private void BuildOperationalAlerts()
    {
        OperationalAlerts.Clear();
        var now = DateTime.UtcNow;

        // Only acknowledged submissions count. Latencies of 2h and 4h average to 3h.
        var latencies = _history
            .Where(x => x.AcknowledgedUtc.HasValue)
            .Select(x => x.AcknowledgedUtc!.Value - x.SubmittedUtc)
            .ToList();
        if (latencies.Count > 0)
        {
            var average = TimeSpan.FromTicks((long)latencies.Average(x => x.Ticks));
            OperationalAlerts.Add(string.Format(CultureInfo.CurrentCulture, AppResources.ProductionEFileCenter_AlertAckLatencyAverageFormat, FormatLatency(average)));
        }

        // A submission is overdue when it is still Submitted or Pending more than 24 hours after
        // SubmittedUtc. The age is measured against UtcNow.
        var overdue = _history.Count(x => IsAwaitingAck(x) && now - x.SubmittedUtc > AckOverdueAfter);
        if (overdue > 0)
            OperationalAlerts.Add(string.Format(CultureInfo.CurrentCulture, AppResources.ProductionEFileCenter_AlertPendingAckOverdueFormat, overdue));

        // DefaultIfEmpty yields default(DateTime) when nothing was rejected, and the check below
        // reads that as no rejected submission. The age is taken from the acknowledgment time, or
        // from the submission time if there is none.
        var oldestRejected = _history.Where(IsRejectedOrFailed).Select(x => x.AcknowledgedUtc ?? x.SubmittedUtc).DefaultIfEmpty().Min();
        if (oldestRejected != default)
            OperationalAlerts.Add(string.Format(CultureInfo.CurrentCulture, AppResources.ProductionEFileCenter_AlertRetryAgingFormat, FormatLatency(now - oldestRejected)));

        // The all-clear message ignores the latency average, which is informational.
        if (overdue == 0 && oldestRejected == default)
            OperationalAlerts.Add(AppResources.ProductionEFileCenter_AlertNoOperationalRisks);
    }

    private void ApplyHistoryFilter()
    {
        // The time is captured once, so every row is judged against the same instant.
        var now = DateTime.UtcNow;
        var showAll = AppResources.ProductionEFileCenter_FilterShowAll;
        var jurisdiction = SelectedHistoryJurisdictionFilter;
        var status = SelectedHistoryStatusFilter;
        var rows = _history
            .Where(x => jurisdiction == showAll || string.Equals(x.Jurisdiction, jurisdiction, StringComparison.OrdinalIgnoreCase))
            .Where(x => status == showAll
                        || (status == AppResources.ProductionEFileCenter_FilterPendingAck && IsAwaitingAck(x))
                        || (status == AppResources.ProductionEFileCenter_FilterAccepted && x.Status == "Accepted")
                        || (status == AppResources.ProductionEFileCenter_FilterRejectedFailed && IsRejectedOrFailed(x))
                        || (status == AppResources.ProductionEFileCenter_FilterNeedsAttention
                            && (IsRejectedOrFailed(x) || (IsAwaitingAck(x) && now - x.SubmittedUtc > AckOverdueAfter))))
            .Select(x => new ProductionSubmissionHistoryRow(x))
            .ToList();

        Reload(ProductionHistory, rows);
        // The count part reads, for example, "(3 of 10)": rows shown against all loaded history.
        HistoryFilterSummary = string.Format(
            CultureInfo.CurrentCulture,
            AppResources.ProductionEFileCenter_FilterSummaryFormat,
            $"{jurisdiction} / {status} ({rows.Count} of {_history.Count})");
    }

    /// <summary>
    /// While the company is unloaded or has no EIN, every transmission matches. Both EINs go
    /// through DigitsOnly before they are compared.
    /// </summary>
    private bool IsThisCompany(string ein) =>
        _company is null
        || string.IsNullOrWhiteSpace(_company.EIN)
        || TinDisplayHelper.DigitsOnly(ein) == TinDisplayHelper.DigitsOnly(_company.EIN);

    private static bool IsAwaitingAck(EFileSubmissionRecord record) => record.Status is "Submitted" or "Pending";

    private static bool IsRejectedOrFailed(EFileSubmissionRecord record) => record.Status is "Rejected" or "Failed";

    /// <summary>
    /// For example, 26.5 hours shows as "1d 2h" and 90 minutes as "1h 30m".
    /// </summary>
    internal static string FormatLatency(TimeSpan span) =>
        span.TotalDays >= 1 ? $"{(int)span.TotalDays}d {span.Hours}h" : $"{(int)span.TotalHours}h {span.Minutes}m";

    private static List<string> ParseJsonArray(string json)
    {
        try
        {
            // Blank text and JSON null both give an empty list.
            return string.IsNullOrWhiteSpace(json) ? [] : JsonSerializer.Deserialize<List<string>>(json) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    private static void Reload<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items)
            target.Add(item);
    }

    /// <summary>The workstation's first IPv4 address, recorded with each production filing.</summary>
    private static string GetLocalIpAddress()
    {
        try
        {
            return Dns.GetHostAddresses(Dns.GetHostName())
                .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? IPAddress.Loopback.ToString();
        }
        catch (SocketException)
        {
            return IPAddress.Loopback.ToString();
        }
    }
}

/// <summary>One production submission in the center's history list.</summary>
public sealed class ProductionSubmissionHistoryRow
{
    public ProductionSubmissionHistoryRow(EFileSubmissionRecord record) => Record = record;

    public EFileSubmissionRecord Record { get; }
    public DateTime SubmittedUtc => Record.SubmittedUtc;
    public string Jurisdiction => Record.Jurisdiction;
    public string FormType => Record.FormType;
    public string EmployerName => Record.EmployerName;
    public string Period => Record.Period;
    public string Status => Record.Status;

    /// <summary>
    /// Submissions not yet acknowledged show a dash.
    /// </summary>
    public string AckLatencyDisplay => Record.AcknowledgedUtc is { } acknowledged
        ? ProductionEFileCenterViewModel.FormatLatency(acknowledged - Record.SubmittedUtc)
        : "—";
}

/// <summary>One item of the correction work queue and the area that fixes it.</summary>
public sealed record ProductionGateIssueRow(string Source, string FormType, string Severity, string Message, EFileCorrectionTarget CorrectionTarget);

/// <summary>An EFW2 file waiting for the SSA production upload.</summary>
public sealed class ProductionSsaQueueItem
{
    public string FilePath { get; init; } = string.Empty;
    public string EmployerName { get; init; } = string.Empty;
    public string EmployerEin { get; init; } = string.Empty;
    public int TaxYear { get; init; }

    /// <summary>
    /// Reads the first RE record (columns 3-6 tax year, 8-16 EIN, 40-96 employer name); a file
    /// without one is queued for the previous tax year under the company's name and EIN.
    /// </summary>
    public static ProductionSsaQueueItem FromFile(string path, string companyName, string companyEin)
    {
        // ReadLines stops at the first match. Requiring 96 characters keeps every field read in
        // range, since the name ends at 39 + 57 = 96.
        var re = File.ReadLines(path).FirstOrDefault(l => l.StartsWith("RE", StringComparison.Ordinal) && l.Length >= 96);
        // A year that does not parse falls back to the defaults as well.
        if (re is not null && int.TryParse(re.AsSpan(2, 4), out var year))
        {
            return new ProductionSsaQueueItem
            {
                FilePath = path,
                TaxYear = year,
                EmployerEin = re.Substring(7, 9).Trim(),
                EmployerName = re.Substring(39, 57).Trim()
            };
        }

        // The fallback is the calendar year before today's.
        return new ProductionSsaQueueItem
        {
            FilePath = path,
            TaxYear = DateTime.Today.Year - 1,
            EmployerEin = companyEin,
            EmployerName = companyName
        };
    }
}

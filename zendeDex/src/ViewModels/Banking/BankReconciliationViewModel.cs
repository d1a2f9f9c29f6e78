/*
 * Drives a bank reconciliation screen for one company. A CSV file is parsed into a preview and
 * imported as a statement. The code then shows the bank rows, ledger rows, suggested matches,
 * unmatched items and exceptions that the reconciliation service computes for the selected
 * statement. Most commands call the service with the company id, the selected statement id and a
 * thresholds object built from the five current threshold properties, then call
 * RefreshWorkspaceAsync to refill every list and the summary. Threshold values come from named
 * profiles, and changing the selected profile key reloads them in the background. Feed syncs and
 * imports move SelectedStatementId, and the workspace reload that follows uses the new statement.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models.Banking;
using zendeDex.Services.Banking;
using Microsoft.Win32;

namespace zendeDex.ViewModels.Banking;

/// <summary>
/// Command methods read the bound properties at the moment they run, so edits in the view take
/// effect on the next command without a separate apply step.
/// </summary>
public sealed class BankReconciliationViewModel : ViewModelBase
{
    /// <summary>
    /// Passed first to each service call that reads or writes stored data, which keeps statements,
    /// profiles and feed connections scoped to this company.
    /// </summary>
    private readonly Guid _companyId;
    /// <summary>
    /// Used only as a label handed to the export service and the overlay view models, never as a
    /// lookup key.
    /// </summary>
    private readonly string _companyName;
    private readonly BankReconciliationService _service;
    private readonly BankReconciliationExportService _exportService;
    private readonly Action _backToCenter;
    /// <summary>
    /// Captured once at construction, so every currency and count string on this screen uses the
    /// culture that was current then.
    /// </summary>
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

    /// <summary>
    /// Default period runs from one month before today to today; the constructor can replace either
    /// end with a date-only value.
    /// </summary>
    private DateTime _periodStart = DateTime.Today.AddMonths(-1);
    private DateTime _periodEnd = DateTime.Today;
    /// <summary>
    /// Default name is fixed to the day the view model was created; ImportStatementAsync falls back
    /// to the same pattern with the import day when the box is blank.
    /// </summary>
    private string _statementName = $"Statement {DateTime.Today:yyyy-MM-dd}";
    private string _bankAccountName = "Primary";
    private string _dateColumn = "Date";
    private string _descriptionColumn = "Description";
    private string _amountColumn = "Amount";
    private string _typeColumn = "Type";
    /// <summary>
    /// Holds only the chosen file's name without its directory, and stays empty until a CSV is
    /// loaded.
    /// </summary>
    private string _sourceFileName = string.Empty;
    private string _statusMessage = "Loading bank reconciliation...";
    /// <summary>
    /// Null means no statement, in which case RefreshWorkspaceAsync empties every list instead of
    /// calling the service.
    /// </summary>
    private Guid? _selectedStatementId;
    private BankTransactionReviewStatus _selectedStatusUpdate = BankTransactionReviewStatus.Cleared;
    private decimal _beginningBalance;
    private decimal _endingBalance;
    /// <summary>
    /// Last summary returned by a successful workspace load; the Summary properties and
    /// OpenDetailAsync read it, and it starts as an empty summary.
    /// </summary>
    private ReconciliationSummary _latestSummary = new();
    /// <summary>
    /// Starting threshold values used until InitializeAsync loads the selected profile;
    /// BuildThresholds sends whatever these fields hold when a command runs.
    /// </summary>
    private decimal _highConfidenceThreshold = 90m;
    private decimal _autoClearThreshold = 88m;
    private decimal _mediumConfidenceThreshold = 72m;
    private int _suspiciousDaysThreshold = 14;
    private decimal _suspiciousSimilarityThreshold = 35m;
    /// <summary>
    /// Sent to the service as the acting role for bulk, exception and feed actions, and checked by
    /// CanManageBulkActions; the default value enables bulk actions.
    /// </summary>
    private string _operatorRole = "Accountant";
    /// <summary>
    /// The Default key is the one profile that cannot be deleted and the one selected after a
    /// delete.
    /// </summary>
    private string _selectedThresholdProfileKey = "Default";
    private string _newThresholdProfileKey = string.Empty;
    /// <summary>
    /// Holds a history view model, a detail view model or null; only one overlay exists at a time,
    /// so opening a detail from history replaces the history overlay.
    /// </summary>
    private object? _detailOverlayViewModel;

    /// <summary>
    /// Final values for the KPI count-up, keyed by short names; AnimateKpisAsync rewrites all five
    /// keys at the start of every run.
    /// </summary>
    private readonly Dictionary<string, decimal> _kpiTargets = new();

    /// <summary>
    /// These literal strings show until the first animation formats real values with _culture.
    /// </summary>
    private string _beginningBalanceDisplay = "$0.00";
    private string _endingBalanceDisplay = "$0.00";
    private string _clearedBalanceDisplay = "$0.00";
    private string _differenceDisplay = "$0.00";
    private string _unmatchedDisplay = "0";
    private BankTransaction? _selectedBankTransaction;
    private LedgerBookTransaction? _selectedLedgerTransaction;
    private BankBulkActionType _selectedBulkAction;
    private BankReconciliationExceptionItem? _selectedException;
    private BankExceptionActionType _selectedExceptionAction;
    private Guid? _selectedFeedConnectionId;
    /// <summary>
    /// Editable copies of one feed connection's fields; the SelectedFeedConnectionId setter
    /// overwrites them from the chosen connection, and SaveFeedConnectionAsync sends them back.
    /// </summary>
    private string _syncProviderName = "Manual";
    private string _syncAccountName = "Primary";
    private string _syncExternalAccountId = string.Empty;
    private string _syncFeedEndpointUrl = string.Empty;
    private string _syncApiToken = string.Empty;
    private string _syncStatusMessage = "No bank feed sync run yet.";

    /// <summary>
    /// Wires each command to its method and starts loading without awaiting, so the constructor
    /// returns before any data arrives. Supplied period dates are cut to midnight with .Date.
    /// </summary>
    public BankReconciliationViewModel(
        Guid companyId,
        string companyName,
        BankReconciliationService service,
        BankReconciliationExportService exportService,
        Action backToCenter,
        DateTime? initialStart = null,
        DateTime? initialEnd = null)
    {
        _companyId = companyId;
        _companyName = companyName;
        _service = service;
        _exportService = exportService;
        _backToCenter = backToCenter;

        if (initialStart.HasValue) _periodStart = initialStart.Value.Date;
        if (initialEnd.HasValue) _periodEnd = initialEnd.Value.Date;

        Statements = new ObservableCollection<BankStatementOption>();
        ImportPreview = new ObservableCollection<BankTransaction>();
        BankTransactions = new ObservableCollection<BankTransaction>();
        LedgerTransactions = new ObservableCollection<LedgerBookTransaction>();
        SuggestedMatches = new ObservableCollection<LedgerTransactionMatch>();
        UnmatchedBankTransactions = new ObservableCollection<BankTransaction>();
        UnmatchedLedgerTransactions = new ObservableCollection<LedgerBookTransaction>();
        Exceptions = new ObservableCollection<BankReconciliationExceptionItem>();
        ThresholdProfiles = new ObservableCollection<string>();
        FeedConnections = new ObservableCollection<BankFeedConnectionDto>();
        FeedSyncRuns = new ObservableCollection<BankFeedSyncRunDto>();
        // The array order is the picker order; only the first three roles pass
        // CanManageBulkActions.
        OperatorRoles = new[] { "Accountant", "Owner", "Admin", "Reviewer", "Client" };

        BackCommand = new RelayCommand(() => _backToCenter());
        LoadCsvCommand = new AsyncRelayCommand(LoadCsvPreviewAsync);
        ImportStatementCommand = new AsyncRelayCommand(ImportStatementAsync);
        RefreshWorkspaceCommand = new AsyncRelayCommand(RefreshWorkspaceAsync);
        AutoMatchCommand = new AsyncRelayCommand(AutoMatchAsync);
        MatchSelectedCommand = new AsyncRelayCommand(MatchSelectedAsync);
        UpdateStatusCommand = new AsyncRelayCommand(UpdateSelectedStatusAsync);
        FinalizeCommand = new AsyncRelayCommand(FinalizeAsync);
        // Enabled only for Accountant, Owner or Admin; the OperatorRole setter requeries commands,
        // so the button follows a role change.
        ApplyBulkActionCommand = new AsyncRelayCommand(
            ApplyBulkActionAsync,
            _ => CanManageBulkActions);
        SaveThresholdProfileCommand = new AsyncRelayCommand(SaveThresholdProfileAsync);
        CreateThresholdProfileCommand = new AsyncRelayCommand(CreateThresholdProfileAsync);
        // Disabled while the Default profile is selected, in any letter case.
        DeleteThresholdProfileCommand = new AsyncRelayCommand(
            DeleteThresholdProfileAsync,
            _ => CanDeleteThresholdProfile);
        DuplicateThresholdProfileCommand = new AsyncRelayCommand(
            DuplicateThresholdProfileAsync,
            _ => CanDuplicateThresholdProfile);
        ApplyExceptionActionCommand = new AsyncRelayCommand(ApplyExceptionActionAsync);
        ExportExceptionsCsvCommand = new AsyncRelayCommand(ExportExceptionsCsvAsync);
        ExportExceptionsPdfCommand = new AsyncRelayCommand(ExportExceptionsPdfAsync);
        SaveFeedConnectionCommand = new AsyncRelayCommand(SaveFeedConnectionAsync);
        DeleteFeedConnectionCommand = new AsyncRelayCommand(
            DeleteFeedConnectionAsync,
            _ => SelectedFeedConnectionId.HasValue);
        // Needs a selected connection and a non-empty preview; LoadCsvPreviewAsync requeries
        // commands after filling the preview so this state updates.
        RunFeedSyncFromPreviewCommand = new AsyncRelayCommand(
            RunFeedSyncFromPreviewAsync,
            _ => SelectedFeedConnectionId.HasValue && ImportPreview.Count > 0);
        RunLiveFeedSyncCommand = new AsyncRelayCommand(
            RunLiveFeedSyncAsync,
            _ => SelectedFeedConnectionId.HasValue);
        OpenHistoryCommand = new AsyncRelayCommand(OpenHistoryAsync);
        OpenDetailCommand = new AsyncRelayCommand(OpenDetailAsync);
        // Closing only drops the overlay reference and reloads nothing.
        CloseDetailCommand = new RelayCommand(() => DetailOverlayViewModel = null);

        // The task is discarded, and InitializeAsync catches its own exceptions and reports them
        // through StatusMessage.
        _ = InitializeAsync();
    }

    public ObservableCollection<BankStatementOption> Statements { get; }
    public ObservableCollection<BankTransaction> ImportPreview { get; }
    public ObservableCollection<BankTransaction> BankTransactions { get; }
    public ObservableCollection<LedgerBookTransaction> LedgerTransactions { get; }
    public ObservableCollection<LedgerTransactionMatch> SuggestedMatches { get; }
    public ObservableCollection<BankTransaction> UnmatchedBankTransactions { get; }
    public ObservableCollection<LedgerBookTransaction> UnmatchedLedgerTransactions { get; }
    public ObservableCollection<BankReconciliationExceptionItem> Exceptions { get; }
    public ObservableCollection<string> ThresholdProfiles { get; }
    public ObservableCollection<BankFeedConnectionDto> FeedConnections { get; }
    public ObservableCollection<BankFeedSyncRunDto> FeedSyncRuns { get; }
    public IReadOnlyList<string> OperatorRoles { get; }

    /// <summary>
    /// Plain setter: changing the statement does not reload anything, so each method that changes
    /// it calls RefreshWorkspaceAsync itself.
    /// </summary>
    public Guid? SelectedStatementId
    {
        get => _selectedStatementId;
        set => SetProperty(ref _selectedStatementId, value);
    }

    /// <summary>
    /// Read only when an import or feed sync request is built; changing the period does not reload
    /// the workspace.
    /// </summary>
    public DateTime PeriodStart
    {
        get => _periodStart;
        set => SetProperty(ref _periodStart, value);
    }

    public DateTime PeriodEnd
    {
        get => _periodEnd;
        set => SetProperty(ref _periodEnd, value);
    }

    public string StatementName
    {
        get => _statementName;
        set => SetProperty(ref _statementName, value);
    }

    public string BankAccountName
    {
        get => _bankAccountName;
        set => SetProperty(ref _bankAccountName, value);
    }

    /// <summary>
    /// Entered by the user and sent with an import; the summary tiles come from the service's
    /// summary, not from this field.
    /// </summary>
    public decimal BeginningBalance
    {
        get => _beginningBalance;
        set => SetProperty(ref _beginningBalance, value);
    }

    public decimal EndingBalance
    {
        get => _endingBalance;
        set => SetProperty(ref _endingBalance, value);
    }

    public string DateColumn
    {
        get => _dateColumn;
        set => SetProperty(ref _dateColumn, value);
    }

    public string DescriptionColumn
    {
        get => _descriptionColumn;
        set => SetProperty(ref _descriptionColumn, value);
    }

    public string AmountColumn
    {
        get => _amountColumn;
        set => SetProperty(ref _amountColumn, value);
    }

    public string TypeColumn
    {
        get => _typeColumn;
        set => SetProperty(ref _typeColumn, value);
    }

    public string SourceFileName
    {
        get => _sourceFileName;
        set => SetProperty(ref _sourceFileName, value);
    }

    /// <summary>
    /// Every command reports its outcome by overwriting this one line; caught exceptions append
    /// ex.Message.
    /// </summary>
    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public Guid? SelectedFeedConnectionId
    {
        get => _selectedFeedConnectionId;
        set
        {
            // SetProperty reports no change for the same id, so re-selecting the current
            // connection does not overwrite edits in the Sync fields.
            if (!SetProperty(ref _selectedFeedConnectionId, value)) return;
            // Raised so a picker bound to SelectedFeedConnection follows changes made through the
            // id, for example after LoadFeedSyncDataAsync.
            OnPropertyChanged(nameof(SelectedFeedConnection));

            // When nothing matches, such as a null id, the Sync fields keep their previous text.
            var selected = FeedConnections.FirstOrDefault(x => x.Id == value);
            if (selected is not null)
            {
                SyncProviderName = selected.ProviderName;
                SyncAccountName = selected.AccountName;
                SyncExternalAccountId = selected.ExternalAccountId;
                SyncFeedEndpointUrl = selected.FeedEndpointUrl;
                SyncApiToken = selected.ApiToken;
            }

            // The delete command and both sync commands test this id in their CanExecute.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>The connection a picker shows for SelectedFeedConnectionId.</summary>
    public BankFeedConnectionDto? SelectedFeedConnection
    {
        // Looked up on each read; returns null when the id is null or no longer present in
        // FeedConnections.
        get => FeedConnections.FirstOrDefault(x => x.Id == SelectedFeedConnectionId);
        set => SelectedFeedConnectionId = value?.Id;
    }

    public string SyncProviderName
    {
        get => _syncProviderName;
        set => SetProperty(ref _syncProviderName, value);
    }

    public string SyncAccountName
    {
        get => _syncAccountName;
        set => SetProperty(ref _syncAccountName, value);
    }

    public string SyncExternalAccountId
    {
        get => _syncExternalAccountId;
        set => SetProperty(ref _syncExternalAccountId, value);
    }

    public string SyncFeedEndpointUrl
    {
        get => _syncFeedEndpointUrl;
        set => SetProperty(ref _syncFeedEndpointUrl, value);
    }

    public string SyncApiToken
    {
        get => _syncApiToken;
        set => SetProperty(ref _syncApiToken, value);
    }

    /// <summary>
    /// Separate status line for feed actions; LoadFeedSyncDataAsync overwrites it with the latest
    /// run when runs exist, so messages set after that call are the ones left showing.
    /// </summary>
    public string SyncStatusMessage
    {
        get => _syncStatusMessage;
        private set => SetProperty(ref _syncStatusMessage, value);
    }

    public BankTransaction? SelectedBankTransaction
    {
        get => _selectedBankTransaction;
        set => SetProperty(ref _selectedBankTransaction, value);
    }

    public LedgerBookTransaction? SelectedLedgerTransaction
    {
        get => _selectedLedgerTransaction;
        set => SetProperty(ref _selectedLedgerTransaction, value);
    }

    public BankTransactionReviewStatus SelectedStatusUpdate
    {
        get => _selectedStatusUpdate;
        set => SetProperty(ref _selectedStatusUpdate, value);
    }

    /// <summary>
    /// Lists every value of the enum for the status picker, so a new enum member appears here
    /// without further changes.
    /// </summary>
    public IReadOnlyList<BankTransactionReviewStatus> StatusOptions => Enum.GetValues<BankTransactionReviewStatus>();

    public decimal HighConfidenceThreshold
    {
        get => _highConfidenceThreshold;
        set => SetProperty(ref _highConfidenceThreshold, value);
    }

    public decimal MediumConfidenceThreshold
    {
        get => _mediumConfidenceThreshold;
        set => SetProperty(ref _mediumConfidenceThreshold, value);
    }

    public decimal AutoClearThreshold
    {
        get => _autoClearThreshold;
        set => SetProperty(ref _autoClearThreshold, value);
    }

    public int SuspiciousDaysThreshold
    {
        get => _suspiciousDaysThreshold;
        set => SetProperty(ref _suspiciousDaysThreshold, value);
    }

    public decimal SuspiciousSimilarityThreshold
    {
        get => _suspiciousSimilarityThreshold;
        set => SetProperty(ref _suspiciousSimilarityThreshold, value);
    }

    public BankBulkActionType SelectedBulkAction
    {
        get => _selectedBulkAction;
        set => SetProperty(ref _selectedBulkAction, value);
    }

    public IReadOnlyList<BankBulkActionType> BulkActionOptions => Enum.GetValues<BankBulkActionType>();

    public string SelectedThresholdProfileKey
    {
        get => _selectedThresholdProfileKey;
        set
        {
            // An unchanged key returns early with no reload. A changed key starts a threshold load
            // that is not awaited, so the threshold properties update a moment later, and a
            // command run before then sends the old values.
            if (!SetProperty(ref _selectedThresholdProfileKey, value)) return;
            OnPropertyChanged(nameof(CanDeleteThresholdProfile));
            OnPropertyChanged(nameof(CanDuplicateThresholdProfile));
            CommandManager.InvalidateRequerySuggested();
            _ = LoadThresholdProfileAsync(value);
        }
    }

    public string NewThresholdProfileKey
    {
        get => _newThresholdProfileKey;
        set
        {
            if (!SetProperty(ref _newThresholdProfileKey, value)) return;
            OnPropertyChanged(nameof(CanDuplicateThresholdProfile));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Compared case-insensitively, so "default" and "DEFAULT" are protected as well.
    /// </summary>
    public bool CanDeleteThresholdProfile =>
        !SelectedThresholdProfileKey.Equals("Default", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only checks for non-blank text; the name is trimmed later, and the service decides whether
    /// it can be used.
    /// </summary>
    public bool CanDuplicateThresholdProfile =>
        !string.IsNullOrWhiteSpace(NewThresholdProfileKey);

    public BankReconciliationExceptionItem? SelectedException
    {
        get => _selectedException;
        set => SetProperty(ref _selectedException, value);
    }

    public BankExceptionActionType SelectedExceptionAction
    {
        get => _selectedExceptionAction;
        set => SetProperty(ref _selectedExceptionAction, value);
    }

    public IReadOnlyList<BankExceptionActionType> ExceptionActionOptions => Enum.GetValues<BankExceptionActionType>();

    public string OperatorRole
    {
        get => _operatorRole;
        set
        {
            if (!SetProperty(ref _operatorRole, value)) return;
            OnPropertyChanged(nameof(CanManageBulkActions));
            OnPropertyChanged(nameof(BulkActionAccessBadge));
            OnPropertyChanged(nameof(BulkActionAccessMessage));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Case-insensitive match against three roles; Reviewer, Client or any other text gives false,
    /// which disables ApplyBulkActionCommand.
    /// </summary>
    public bool CanManageBulkActions =>
        OperatorRole.Equals("Accountant", StringComparison.OrdinalIgnoreCase)
        || OperatorRole.Equals("Owner", StringComparison.OrdinalIgnoreCase)
        || OperatorRole.Equals("Admin", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Both texts follow CanManageBulkActions and are raised from the OperatorRole setter, because
    /// they have no change notification of their own.
    /// </summary>
    public string BulkActionAccessBadge => CanManageBulkActions
        ? "Management Access"
        : "Read-Only Access";

    public string BulkActionAccessMessage => CanManageBulkActions
        ? "You can run bulk reconciliation actions."
        : "Current role cannot run bulk actions. Switch to Accountant, Owner, or Admin.";

    public string BeginningBalanceDisplay
    {
        get => _beginningBalanceDisplay;
        private set => SetProperty(ref _beginningBalanceDisplay, value);
    }

    public string EndingBalanceDisplay
    {
        get => _endingBalanceDisplay;
        private set => SetProperty(ref _endingBalanceDisplay, value);
    }

    public string ClearedBalanceDisplay
    {
        get => _clearedBalanceDisplay;
        private set => SetProperty(ref _clearedBalanceDisplay, value);
    }

    public string DifferenceDisplay
    {
        get => _differenceDisplay;
        private set => SetProperty(ref _differenceDisplay, value);
    }

    public string UnmatchedDisplay
    {
        get => _unmatchedDisplay;
        private set => SetProperty(ref _unmatchedDisplay, value);
    }

    /// <summary>
    /// These are read from _latestSummary on demand and only refresh in the view when RaiseSummary
    /// fires after a successful workspace load.
    /// </summary>
    public string SummaryBeginningBookBalance => FormatCurrency(_latestSummary.BeginningBalance);
    public string SummaryDepositsInTransit => FormatCurrency(_latestSummary.DepositsInTransit);
    public string SummaryOutstandingChecks => FormatCurrency(_latestSummary.OutstandingChecks);
    public string SummaryAdjustedBookBalance => FormatCurrency(_latestSummary.AdjustedBookBalance);
    public string SummaryEndingBankBalance => FormatCurrency(_latestSummary.EndingBalance);
    public string SummaryDifference => FormatCurrency(_latestSummary.Difference);
    /// <summary>
    /// Exact decimal comparison with zero, so a difference of 0.01 still reads as not ready.
    /// </summary>
    public string ReconciliationStatus => _latestSummary.Difference == 0m ? "Ready to Reconcile" : "Difference must be $0.00";

    public object? DetailOverlayViewModel
    {
        get => _detailOverlayViewModel;
        private set
        {
            // HasDetailOverlay is derived from this value, so it is raised here whenever the
            // overlay changes.
            if (!SetProperty(ref _detailOverlayViewModel, value)) return;
            OnPropertyChanged(nameof(HasDetailOverlay));
        }
    }

    public bool HasDetailOverlay => DetailOverlayViewModel is not null;

    public ICommand BackCommand { get; }
    public ICommand LoadCsvCommand { get; }
    public ICommand ImportStatementCommand { get; }
    public ICommand RefreshWorkspaceCommand { get; }
    public ICommand AutoMatchCommand { get; }
    public ICommand MatchSelectedCommand { get; }
    public ICommand UpdateStatusCommand { get; }
    public ICommand FinalizeCommand { get; }
    public ICommand ApplyBulkActionCommand { get; }
    public ICommand SaveThresholdProfileCommand { get; }
    public ICommand CreateThresholdProfileCommand { get; }
    public ICommand DeleteThresholdProfileCommand { get; }
    public ICommand DuplicateThresholdProfileCommand { get; }
    public ICommand ApplyExceptionActionCommand { get; }
    public ICommand ExportExceptionsCsvCommand { get; }
    public ICommand ExportExceptionsPdfCommand { get; }
    public ICommand SaveFeedConnectionCommand { get; }
    public ICommand DeleteFeedConnectionCommand { get; }
    public ICommand RunFeedSyncFromPreviewCommand { get; }
    public ICommand RunLiveFeedSyncCommand { get; }
    public ICommand OpenHistoryCommand { get; }
    public ICommand OpenDetailCommand { get; }
    public ICommand CloseDetailCommand { get; }

    /// <summary>
    /// The order matters. Profile keys load first so the selected key is valid before its
    /// thresholds are fetched. Statements load before RefreshWorkspaceAsync because the refresh
    /// needs SelectedStatementId and the thresholds. The first exception skips the remaining steps.
    /// </summary>
    private async Task InitializeAsync()
    {
        try
        {
            await LoadThresholdProfilesAsync();
            // Awaited explicitly because the key setter's load is not awaited and only runs when
            // the key actually changes.
            await LoadThresholdProfileAsync(SelectedThresholdProfileKey);
            await LoadFeedSyncDataAsync();
            await ReloadStatementsAsync();
            await RefreshWorkspaceAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to load workspace: " + ex.Message;
        }
    }

    private async Task ReloadStatementsAsync()
    {
        // Keeps the current selection if the refreshed list still contains it; otherwise it picks
        // the first statement, or null when the list is empty.
        var options = await _service.GetStatementOptionsAsync(_companyId);
        ReplaceItems(Statements, options);
        if (!SelectedStatementId.HasValue || !Statements.Any(x => x.StatementId == SelectedStatementId.Value))
        {
            SelectedStatementId = Statements.FirstOrDefault()?.StatementId;
        }
    }

    private async Task LoadCsvPreviewAsync()
    {
        try
        {
            var dialog = new OpenFileDialog
            {
                Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                Multiselect = false,
                CheckFileExists = true
            };

            // ShowDialog returns a nullable bool; cancelling gives false or null, and the preview
            // is left untouched.
            if (dialog.ShowDialog() != true) return;

            SourceFileName = Path.GetFileName(dialog.FileName);
            var content = await File.ReadAllTextAsync(dialog.FileName);
            // The whole file is read into memory and parsed with the columns from BuildMapping, so
            // blank mapping boxes fall back to Date, Description, Amount and Type.
            var preview = await _service.ParseCsvPreviewAsync(content, BuildMapping());

            ReplaceItems(ImportPreview, preview);
            StatusMessage = $"Loaded {ImportPreview.Count} statement rows for preview.";
            // WPF does not watch ImportPreview.Count for RunFeedSyncFromPreviewCommand's
            // CanExecute, so the command is requeried by hand here.
            CommandManager.InvalidateRequerySuggested();
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to preview CSV: " + ex.Message;
        }
    }

    private async Task ImportStatementAsync()
    {
        try
        {
            // The import sends the preview rows rather than the file, so a preview must exist; the
            // rows sent are whatever ImportPreview holds at this moment.
            if (ImportPreview.Count == 0)
            {
                StatusMessage = "Load and preview a CSV statement before importing.";
                return;
            }

            // Blank names get defaults and other names are trimmed; all dates are cut to .Date,
            // and the statement date is the period end.
            var request = new BankStatementImportRequest
            {
                StatementName = string.IsNullOrWhiteSpace(StatementName) ? $"Statement {DateTime.Today:yyyy-MM-dd}" : StatementName.Trim(),
                BankAccountName = string.IsNullOrWhiteSpace(BankAccountName) ? "Primary" : BankAccountName.Trim(),
                StatementDate = PeriodEnd.Date,
                PeriodStart = PeriodStart.Date,
                PeriodEnd = PeriodEnd.Date,
                BeginningBalance = BeginningBalance,
                EndingBalance = EndingBalance,
                SourceFileName = string.IsNullOrWhiteSpace(SourceFileName) ? "BankStatement.csv" : SourceFileName,
                Transactions = ImportPreview.ToList()
            };

            var statementId = await _service.ImportStatementAsync(_companyId, request);
            // Selecting the new id before reloading means ReloadStatementsAsync finds it in the
            // list and keeps it instead of falling back to the first statement.
            SelectedStatementId = statementId;
            await ReloadStatementsAsync();
            await RefreshWorkspaceAsync();
            StatusMessage = "Bank statement imported successfully.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Import failed: " + ex.Message;
        }
    }

    private async Task RefreshWorkspaceAsync()
    {
        // With no statement, every list is emptied and the KPI tiles count to zero, while
        // _latestSummary and the Summary properties keep their earlier values.
        if (!SelectedStatementId.HasValue)
        {
            ReplaceItems(BankTransactions, Array.Empty<BankTransaction>());
            ReplaceItems(LedgerTransactions, Array.Empty<LedgerBookTransaction>());
            ReplaceItems(SuggestedMatches, Array.Empty<LedgerTransactionMatch>());
            ReplaceItems(UnmatchedBankTransactions, Array.Empty<BankTransaction>());
            ReplaceItems(UnmatchedLedgerTransactions, Array.Empty<LedgerBookTransaction>());
            ReplaceItems(Exceptions, Array.Empty<BankReconciliationExceptionItem>());
            await AnimateKpisAsync(new ReconciliationSummary());
            StatusMessage = "Import a bank statement to start reconciliation.";
            return;
        }

        try
        {
            // Thresholds are rebuilt from the current properties, so unsaved threshold edits
            // already change the suggested matches and exceptions shown.
            var workspace = await _service.GetWorkspaceAsync(_companyId, SelectedStatementId.Value, BuildThresholds());
            ReplaceItems(BankTransactions, workspace.BankTransactions);
            ReplaceItems(LedgerTransactions, workspace.LedgerTransactions);
            ReplaceItems(SuggestedMatches, workspace.SuggestedMatches);
            ReplaceItems(UnmatchedBankTransactions, workspace.UnmatchedBankTransactions);
            ReplaceItems(UnmatchedLedgerTransactions, workspace.UnmatchedLedgerTransactions);
            ReplaceItems(Exceptions, workspace.Exceptions);
            // Stored before the animation so the Summary getters, raised by RaiseSummary
            // afterwards, read the new values.
            _latestSummary = workspace.Summary;
            // The count-up runs 22 frames of 16 ms before RaiseSummary, so the summary panel
            // updates only after the KPI tiles finish.
            await AnimateKpisAsync(workspace.Summary);
            RaiseSummary();
            StatusMessage = $"Workspace loaded with {workspace.BankTransactions.Count} bank rows and {workspace.LedgerTransactions.Count} ledger rows.";
        }
        catch (Exception ex)
        {
            // If the service call throws, the lists keep their earlier contents.
            StatusMessage = "Unable to load workspace: " + ex.Message;
        }
    }

    private async Task AutoMatchAsync()
    {
        if (!SelectedStatementId.HasValue)
        {
            StatusMessage = "Select a statement first.";
            return;
        }

        // The actor is passed as "System" rather than OperatorRole, with the current unsaved
        // thresholds. Exceptions are not caught in this method, so StatusMessage keeps its earlier
        // text if the call throws.
        await _service.AutoMatchAsync(_companyId, SelectedStatementId.Value, "System", BuildThresholds());
        await RefreshWorkspaceAsync();
        StatusMessage = "Auto-match completed.";
    }

    private async Task ApplyBulkActionAsync()
    {
        if (!SelectedStatementId.HasValue)
        {
            StatusMessage = "Select a statement first.";
            return;
        }

        // OperatorRole goes to the service as well as gating the command; the returned count of
        // affected transactions is shown with N0 digit grouping.
        var affected = await _service.ApplyBulkActionAsync(
            _companyId,
            SelectedStatementId.Value,
            SelectedBulkAction,
            BuildThresholds(),
            OperatorRole);

        await RefreshWorkspaceAsync();
        StatusMessage = $"Bulk action '{SelectedBulkAction}' applied to {affected:N0} transaction(s).";
    }

    private async Task SaveThresholdProfileAsync()
    {
        // A blank key saves to Default. Reloading the keys picks up a newly saved name. Assigning
        // the same key again does not trigger a reload, so the saved values stay on screen.
        var key = string.IsNullOrWhiteSpace(SelectedThresholdProfileKey)
            ? "Default"
            : SelectedThresholdProfileKey.Trim();

        await _service.SaveThresholdsAsync(_companyId, BuildThresholds(), key);
        await LoadThresholdProfilesAsync();
        SelectedThresholdProfileKey = key;
        StatusMessage = $"Threshold profile '{key}' saved.";
    }

    private async Task CreateThresholdProfileAsync()
    {
        var key = string.IsNullOrWhiteSpace(NewThresholdProfileKey)
            ? string.Empty
            : NewThresholdProfileKey.Trim();

        if (string.IsNullOrWhiteSpace(key))
        {
            StatusMessage = "Enter a profile name first.";
            return;
        }

        // Stores the thresholds currently on screen under the new key, whereas
        // DuplicateThresholdProfileAsync asks the service to clone the selected key instead.
        await _service.SaveThresholdsAsync(_companyId, BuildThresholds(), key);
        await LoadThresholdProfilesAsync();
        // Selecting the new key starts a background reload of the values just saved, and the input
        // box is cleared afterwards.
        SelectedThresholdProfileKey = key;
        NewThresholdProfileKey = string.Empty;
        StatusMessage = $"Threshold profile '{key}' created.";
    }

    private async Task DeleteThresholdProfileAsync()
    {
        // Repeats the command's CanExecute test inside the method itself.
        if (!CanDeleteThresholdProfile)
        {
            StatusMessage = "Default profile cannot be deleted.";
            return;
        }

        // The modal box blocks until answered, and only Yes continues.
        var confirmed = MessageBox.Show(
            $"Delete threshold profile '{SelectedThresholdProfileKey}'?\n\nThis cannot be undone.",
            "Delete Threshold Profile",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning) == MessageBoxResult.Yes;

        if (!confirmed)
        {
            StatusMessage = "Profile delete cancelled.";
            return;
        }

        // A false result is reported to the user as the profile not being found.
        var deleted = await _service.DeleteThresholdProfileAsync(_companyId, SelectedThresholdProfileKey);
        // Reloading the keys may already move the selection to the first key. Setting Default and
        // loading it explicitly makes sure Default's values show even when that setter saw no
        // change.
        await LoadThresholdProfilesAsync();
        SelectedThresholdProfileKey = "Default";
        await LoadThresholdProfileAsync(SelectedThresholdProfileKey);
        StatusMessage = deleted ? "Threshold profile deleted." : "Profile not found.";
    }

    private async Task SaveFeedConnectionAsync()
    {
        // All five Sync fields are saved with isActive true. The list is then reloaded and the
        // returned id selected, which copies the saved values back into the Sync fields when the
        // selection changes.
        var saved = await _service.SaveFeedConnectionAsync(
            _companyId,
            SyncProviderName,
            SyncAccountName,
            SyncExternalAccountId,
            SyncFeedEndpointUrl,
            SyncApiToken,
            isActive: true,
            actorRole: OperatorRole);
        await LoadFeedSyncDataAsync();
        SelectedFeedConnectionId = saved.Id;
        SyncStatusMessage = $"Bank feed connection saved: {saved.ProviderName} / {saved.AccountName}.";
    }

    private async Task DeleteFeedConnectionAsync()
    {
        // Repeats the command's CanExecute test inside the method itself.
        if (!SelectedFeedConnectionId.HasValue)
        {
            return;
        }

        var deleted = await _service.DeleteFeedConnectionAsync(_companyId, SelectedFeedConnectionId.Value, OperatorRole);
        // The reload drops the deleted connection, and LoadFeedSyncDataAsync moves the selection
        // to the first remaining connection or null.
        await LoadFeedSyncDataAsync();
        SyncStatusMessage = deleted ? "Bank feed connection deleted." : "Connection not found.";
    }

    private async Task RunFeedSyncFromPreviewAsync()
    {
        var connectionId = SelectedFeedConnectionId;
        if (!connectionId.HasValue)
        {
            SyncStatusMessage = "Select a feed connection first.";
            return;
        }

        if (ImportPreview.Count == 0)
        {
            SyncStatusMessage = "Load a CSV preview first.";
            return;
        }

        // The fallbacks differ from ImportStatementAsync. A blank name becomes a Feed Sync name
        // and a blank account uses SyncAccountName. Non-blank names pass untrimmed and the dates
        // are not cut to .Date. The file name is built from the provider and the UTC time to the
        // second.
        var run = await _service.RunFeedSyncFromTransactionsAsync(
            _companyId,
            connectionId.Value,
            new BankStatementImportRequest
            {
                StatementName = string.IsNullOrWhiteSpace(StatementName) ? $"Feed Sync {DateTime.Today:yyyy-MM-dd}" : StatementName,
                BankAccountName = string.IsNullOrWhiteSpace(BankAccountName) ? SyncAccountName : BankAccountName,
                StatementDate = PeriodEnd,
                PeriodStart = PeriodStart,
                PeriodEnd = PeriodEnd,
                BeginningBalance = BeginningBalance,
                EndingBalance = EndingBalance,
                SourceFileName = $"FeedSync_{SyncProviderName}_{DateTime.UtcNow:yyyyMMddHHmmss}.csv",
                Transactions = ImportPreview.ToList()
            },
            OperatorRole);

        await LoadFeedSyncDataAsync();
        await ReloadStatementsAsync();
        // Statements are reloaded first so the imported id is in the list; when the run imported
        // no statement, the current selection is kept.
        SelectedStatementId = run.ImportedStatementId ?? SelectedStatementId;
        await RefreshWorkspaceAsync();

        // Only a Status of Success, in any letter case, counts as success; any other status shows
        // the run's ErrorMessage.
        SyncStatusMessage = run.Status.Equals("Success", StringComparison.OrdinalIgnoreCase)
            ? $"Feed sync completed with {run.ImportedTransactionCount:N0} transaction(s)."
            : "Feed sync failed: " + run.ErrorMessage;
    }

    private async Task RunLiveFeedSyncAsync()
    {
        var connectionId = SelectedFeedConnectionId;
        if (!connectionId.HasValue)
        {
            SyncStatusMessage = "Select a feed connection first.";
            return;
        }

        // Same follow-up as the preview sync, but the transactions are fetched through the service
        // from the provider instead of coming from ImportPreview.
        var run = await _service.RunFeedSyncFromProviderAsync(_companyId, connectionId.Value, OperatorRole);
        await LoadFeedSyncDataAsync();
        await ReloadStatementsAsync();
        SelectedStatementId = run.ImportedStatementId ?? SelectedStatementId;
        await RefreshWorkspaceAsync();

        SyncStatusMessage = run.Status.Equals("Success", StringComparison.OrdinalIgnoreCase)
            ? $"Live sync completed with {run.ImportedTransactionCount:N0} transaction(s)."
            : "Live sync failed: " + run.ErrorMessage;
    }

    private async Task LoadFeedSyncDataAsync()
    {
        var connections = await _service.GetFeedConnectionsAsync(_companyId);
        ReplaceItems(FeedConnections, connections);
        // Keeps the selection if it is still present, otherwise takes the first connection or
        // null; assigning through the property copies that connection into the Sync fields when
        // the id changes.
        if (!SelectedFeedConnectionId.HasValue || FeedConnections.All(x => x.Id != SelectedFeedConnectionId.Value))
        {
            SelectedFeedConnectionId = FeedConnections.FirstOrDefault()?.Id;
        }

        // The first returned run is treated as the latest for the status line; with no runs,
        // SyncStatusMessage is left as it was.
        var runs = await _service.GetRecentFeedSyncRunsAsync(_companyId, 12);
        ReplaceItems(FeedSyncRuns, runs);
        if (runs.Count > 0)
        {
            var latest = runs[0];
            SyncStatusMessage = $"{latest.ProviderName}/{latest.AccountName} - {latest.Status} at {latest.StartedAtUtc:yyyy-MM-dd HH:mm}.";
        }
    }

    private async Task DuplicateThresholdProfileAsync()
    {
        var key = string.IsNullOrWhiteSpace(NewThresholdProfileKey)
            ? string.Empty
            : NewThresholdProfileKey.Trim();

        if (string.IsNullOrWhiteSpace(key))
        {
            StatusMessage = "Enter a profile name first.";
            return;
        }

        // Clones from the currently selected key to the new name; a false result leaves the
        // selection unchanged and asks for another name.
        var cloned = await _service.DuplicateThresholdProfileAsync(
            _companyId,
            SelectedThresholdProfileKey,
            key,
            false);

        if (!cloned)
        {
            StatusMessage = "Unable to clone profile. Try a different name.";
            return;
        }

        await LoadThresholdProfilesAsync();
        // A changed key already starts a background load in the setter; the awaited load makes
        // sure the cloned thresholds are in place before the message is set.
        SelectedThresholdProfileKey = key;
        await LoadThresholdProfileAsync(key);
        NewThresholdProfileKey = string.Empty;
        StatusMessage = $"Threshold profile cloned to '{key}'.";
    }

    private async Task ApplyExceptionActionAsync()
    {
        // The pattern fails when no row is selected or the row has no bank transaction id, so such
        // rows cannot take an exception action here.
        if (SelectedException?.BankTransactionId is not Guid bankTransactionId)
        {
            StatusMessage = "Select an exception row with a bank transaction first.";
            return;
        }

        var applied = await _service.ApplyExceptionActionAsync(
            _companyId,
            bankTransactionId,
            SelectedExceptionAction,
            OperatorRole);

        await RefreshWorkspaceAsync();
        // The workspace is refreshed before reporting, even when the service returned false.
        StatusMessage = applied
            ? $"Applied exception action '{SelectedExceptionAction}'."
            : "Unable to apply exception action.";
    }

    private async Task ExportExceptionsCsvAsync()
    {
        if (Exceptions.Count == 0)
        {
            StatusMessage = "No exception rows to export.";
            return;
        }

        // Exports a snapshot list of the current rows, then opens the returned path with its
        // default program.
        var path = await _exportService.ExportExceptionsCsvAsync(
            _companyName,
            Exceptions.ToList(),
            "BankReconciliation_Exceptions");
        Open(path);
        StatusMessage = "Exception CSV exported: " + path;
    }

    private async Task ExportExceptionsPdfAsync()
    {
        if (Exceptions.Count == 0)
        {
            StatusMessage = "No exception rows to export.";
            return;
        }

        var path = await _exportService.ExportExceptionsPdfAsync(
            _companyName,
            Exceptions.ToList(),
            "BankReconciliation_Exceptions");
        Open(path);
        StatusMessage = "Exception PDF exported: " + path;
    }

    private async Task MatchSelectedAsync()
    {
        // Both selections are required. The pair is written as Cleared with confidence 100 and
        // actor "System", linking the bank row to the chosen ledger row.
        if (SelectedBankTransaction is null || SelectedLedgerTransaction is null)
        {
            StatusMessage = "Select both bank and ledger transactions to create a manual match.";
            return;
        }

        await _service.UpdateTransactionStatusAsync(
            _companyId,
            SelectedBankTransaction.Id,
            BankTransactionReviewStatus.Cleared,
            SelectedLedgerTransaction.Id,
            100m,
            "System");
        await RefreshWorkspaceAsync();
        StatusMessage = "Manual match applied and marked as cleared.";
    }

    private async Task UpdateSelectedStatusAsync()
    {
        if (SelectedBankTransaction is null)
        {
            StatusMessage = "Select a bank transaction first.";
            return;
        }

        // The ledger link is kept only when setting Cleared, and any other status passes null; the
        // bank row's existing confidence is sent unchanged.
        await _service.UpdateTransactionStatusAsync(
            _companyId,
            SelectedBankTransaction.Id,
            SelectedStatusUpdate,
            SelectedStatusUpdate == BankTransactionReviewStatus.Cleared ? SelectedBankTransaction.MatchedLedgerTransactionId : null,
            SelectedBankTransaction.MatchConfidence,
            "System");
        await RefreshWorkspaceAsync();
        StatusMessage = $"Transaction marked as {SelectedStatusUpdate}.";
    }

    private async Task FinalizeAsync()
    {
        if (!SelectedStatementId.HasValue)
        {
            StatusMessage = "Select a statement first.";
            return;
        }

        // Guid.Empty from the service is read as failure; any other id is shown to the user as the
        // saved reconciliation.
        var recId = await _service.FinalizeReconciliationAsync(_companyId, SelectedStatementId.Value, "System", string.Empty);
        await RefreshWorkspaceAsync();
        StatusMessage = recId == Guid.Empty ? "Unable to finalize reconciliation." : $"Reconciliation saved: {recId}";
    }

    private Task OpenHistoryAsync()
    {
        // The history overlay gets a callback that opens a record's detail and a close callback.
        // The opened detail replaces the history overlay, and closing either one clears the
        // overlay.
        DetailOverlayViewModel = new ReconciliationHistoryViewModel(
            _companyId,
            _companyName,
            _service,
            _exportService,
            record => _ = OpenDetailFromRecordAsync(record),
            () => DetailOverlayViewModel = null);
        // Completes synchronously; it returns a Task only to fit AsyncRelayCommand.
        return Task.CompletedTask;
    }

    private async Task OpenDetailFromRecordAsync(ReconciliationHistoryRecord record)
    {
        try
        {
            // A past record's detail comes from the service by reconciliation id, not from the
            // current workspace collections.
            var data = await _service.GetDetailForRecordAsync(_companyId, record.ReconciliationId);
            DetailOverlayViewModel = new BankReconciliationDetailViewModel(
                _companyName,
                data.Summary,
                data.MatchedBankTransactions,
                data.UnmatchedBankTransactions,
                data.UnmatchedLedgerTransactions,
                _exportService,
                () => DetailOverlayViewModel = null);
        }
        catch (Exception ex)
        {
            // On failure, the history overlay stays open.
            StatusMessage = "Unable to load reconciliation detail: " + ex.Message;
        }
    }

    private Task OpenDetailAsync()
    {
        // Builds the detail from the current workspace, with Cleared bank rows as the matched
        // side. ToList snapshots mean a later RefreshWorkspaceAsync, which refills the collections
        // in place, does not change the lists the overlay holds.
        DetailOverlayViewModel = new BankReconciliationDetailViewModel(
            _companyName,
            _latestSummary,
            BankTransactions.Where(x => x.ReviewStatus == BankTransactionReviewStatus.Cleared).ToList(),
            UnmatchedBankTransactions.ToList(),
            UnmatchedLedgerTransactions.ToList(),
            _exportService,
            () => DetailOverlayViewModel = null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Counts each KPI up from zero in 22 steps, each showing target × i / 22. For example, a
    /// cleared balance of 1,100 shows 50.00 at step 1, 550.00 at step 11 and 1,100.00 at step 22.
    /// The last step uses progress 1, so the final text equals the target.
    /// </summary>
    private async Task AnimateKpisAsync(ReconciliationSummary summary)
    {
        _kpiTargets["begin"] = summary.BeginningBalance;
        _kpiTargets["ending"] = summary.EndingBalance;
        _kpiTargets["cleared"] = summary.ClearedBalance;
        _kpiTargets["diff"] = summary.Difference;
        _kpiTargets["unmatched"] = summary.UnmatchedTransactions;

        const int steps = 22;
        for (var i = 1; i <= steps; i++)
        {
            var progress = (decimal)i / steps;
            BeginningBalanceDisplay = FormatCurrency(_kpiTargets["begin"] * progress);
            EndingBalanceDisplay = FormatCurrency(_kpiTargets["ending"] * progress);
            ClearedBalanceDisplay = FormatCurrency(_kpiTargets["cleared"] * progress);
            DifferenceDisplay = FormatCurrency(_kpiTargets["diff"] * progress);
            // Counts round half away from zero: 5 unmatched shows 0 at step 2 (0.45), 1 at step 3
            // (0.68) and 5 at step 22.
            UnmatchedDisplay = Math.Round(_kpiTargets["unmatched"] * progress, 0, MidpointRounding.AwayFromZero).ToString("N0", _culture);
            // Awaiting the delay lets the UI render each step; when started on the UI thread, each
            // continuation resumes there, so the property updates stay on that thread.
            await Task.Delay(16);
        }
    }

    /// <summary>
    /// These properties have no backing fields and never raise change notifications themselves, so
    /// this is the only point where the view rereads them.
    /// </summary>
    private void RaiseSummary()
    {
        OnPropertyChanged(nameof(SummaryBeginningBookBalance));
        OnPropertyChanged(nameof(SummaryDepositsInTransit));
        OnPropertyChanged(nameof(SummaryOutstandingChecks));
        OnPropertyChanged(nameof(SummaryAdjustedBookBalance));
        OnPropertyChanged(nameof(SummaryEndingBankBalance));
        OnPropertyChanged(nameof(SummaryDifference));
        OnPropertyChanged(nameof(ReconciliationStatus));
    }

    /// <summary>
    /// Blank column boxes fall back to the same defaults the fields start with, and other names are
    /// trimmed.
    /// </summary>
    private BankImportColumnMapping BuildMapping() => new()
    {
        DateColumn = string.IsNullOrWhiteSpace(DateColumn) ? "Date" : DateColumn.Trim(),
        DescriptionColumn = string.IsNullOrWhiteSpace(DescriptionColumn) ? "Description" : DescriptionColumn.Trim(),
        AmountColumn = string.IsNullOrWhiteSpace(AmountColumn) ? "Amount" : AmountColumn.Trim(),
        TypeColumn = string.IsNullOrWhiteSpace(TypeColumn) ? "Type" : TypeColumn.Trim()
    };

    /// <summary>
    /// C2 uses the culture's currency symbol with two decimals; in en-US, 1234.5 becomes $1,234.50,
    /// and the negative format depends on the culture.
    /// </summary>
    private string FormatCurrency(decimal value) => string.Format(_culture, "{0:C2}", value);

    /// <summary>
    /// A snapshot of the five threshold properties at call time; each command builds a fresh one.
    /// </summary>
    private BankMatchingThresholds BuildThresholds() => new()
    {
        HighConfidencePercent = HighConfidenceThreshold,
        MediumConfidencePercent = MediumConfidenceThreshold,
        AutoClearThresholdPercent = AutoClearThreshold,
        SuspiciousDateDistanceDays = SuspiciousDaysThreshold,
        SuspiciousDescriptionSimilarityPercent = SuspiciousSimilarityThreshold
    };

    /// <summary>
    /// Copies the profile's five values into the bound properties; on failure they keep their
    /// previous values and the error goes to StatusMessage.
    /// </summary>
    private async Task LoadThresholdProfileAsync(string profileKey)
    {
        try
        {
            var profile = await _service.GetThresholdsAsync(_companyId, profileKey);
            HighConfidenceThreshold = profile.HighConfidencePercent;
            MediumConfidenceThreshold = profile.MediumConfidencePercent;
            AutoClearThreshold = profile.AutoClearThresholdPercent;
            SuspiciousDaysThreshold = profile.SuspiciousDateDistanceDays;
            SuspiciousSimilarityThreshold = profile.SuspiciousDescriptionSimilarityPercent;
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to load workspace: " + ex.Message;
        }
    }

    private async Task LoadThresholdProfilesAsync()
    {
        var profiles = await _service.GetThresholdProfileKeysAsync(_companyId);
        ReplaceItems(ThresholdProfiles, profiles);

        // Guarantees at least one key, so First() below cannot throw on an empty list.
        if (ThresholdProfiles.Count == 0)
            ThresholdProfiles.Add("Default");

        // Contains compares case-sensitively; when the current key is missing, selecting the first
        // key also starts its background threshold load.
        if (!ThresholdProfiles.Contains(SelectedThresholdProfileKey))
            SelectedThresholdProfileKey = ThresholdProfiles.First();
    }

    /// <summary>
    /// Refills the collection in place so bindings to the same instance keep working; the view sees
    /// a reset followed by one add per item.
    /// </summary>
    private static void ReplaceItems<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        target.Clear();
        foreach (var item in source) target.Add(item);
    }

    private static void Open(string path)
    {
        // A blank path is skipped; otherwise shell execute opens the file with the program
        // associated with its type.
        if (string.IsNullOrWhiteSpace(path)) return;
        Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
    }
}

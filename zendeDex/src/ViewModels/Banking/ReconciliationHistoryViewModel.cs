/*
 * Lists a company's bank reconciliation history and lets the user open or export the selected
 * record. The constructor starts an unawaited RefreshAsync that fills Records from the
 * reconciliation service and selects the first record. Open hands the selected record to the
 * supplied callback. Export fetches that record's detail and passes its summary and transaction
 * lists to the PDF export service, then shows the returned path.
 */
using zendeDex.Services.Banking;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace zendeDex.ViewModels.Banking;

public sealed class ReconciliationHistoryViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly string _companyName;
    private readonly BankReconciliationService _service;
    private readonly BankReconciliationExportService _exportService;
    private readonly Action _close;
    private readonly Action<ReconciliationHistoryRecord> _openDetail;
    private ReconciliationHistoryRecord? _selectedRecord;
    private string _statusMessage = "Loading reconciliation history...";

    public ReconciliationHistoryViewModel(
        Guid companyId,
        string companyName,
        BankReconciliationService service,
        BankReconciliationExportService exportService,
        Action<ReconciliationHistoryRecord> openDetail,
        Action close)
    {
        _companyId = companyId;
        _companyName = companyName;
        _service = service;
        _exportService = exportService;
        _openDetail = openDetail;
        _close = close;

        Records = [];

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        OpenSelectedCommand = new AsyncRelayCommand(OpenSelectedAsync);
        ExportSelectedCommand = new AsyncRelayCommand(ExportSelectedAsync);
        CloseCommand = new RelayCommand(() => _close());

        _ = RefreshAsync();
    }

    public ObservableCollection<ReconciliationHistoryRecord> Records { get; }

    public ReconciliationHistoryRecord? SelectedRecord
    {
        get => _selectedRecord;
        set => SetProperty(ref _selectedRecord, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand RefreshCommand { get; }
    public ICommand OpenSelectedCommand { get; }
    public ICommand ExportSelectedCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task RefreshAsync()
    {
        try
        {
            // ConfigureAwait(true) resumes on the captured context, so Records and StatusMessage
            // are updated where the bound UI expects them.
            var items = await _service.GetHistoryAsync(_companyId).ConfigureAwait(true);

            // The list is cleared only after a successful fetch, so a failed refresh keeps the old
            // records.
            Records.Clear();
            foreach (var item in items)
            {
                Records.Add(item);
            }

            // Becomes null when the history is empty.
            SelectedRecord = Records.FirstOrDefault();
            StatusMessage = $"Loaded {Records.Count} reconciliation records.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load history: {ex.Message}";
        }
    }

    /// <summary>
    /// Contains no await, so it runs synchronously and the callback decides how the detail is
    /// shown.
    /// </summary>
    private async Task OpenSelectedAsync()
    {
        if (SelectedRecord is null)
        {
            StatusMessage = "Select a reconciliation record first.";
            return;
        }

        _openDetail(SelectedRecord);
    }

    private async Task ExportSelectedAsync()
    {
        if (SelectedRecord is null)
        {
            StatusMessage = "Select a reconciliation record first.";
            return;
        }

        // Exceptions from the detail lookup or the export are not caught here. In that case
        // StatusMessage keeps its previous text.
        var detail = await _service.GetDetailForRecordAsync(_companyId, SelectedRecord.ReconciliationId).ConfigureAwait(true);

        var exportPath = await _exportService.ExportPdfAsync(
            _companyName,
            detail.Summary,
            detail.MatchedBankTransactions,
            detail.UnmatchedBankTransactions,
            detail.UnmatchedLedgerTransactions,
            "BankReconciliation_History").ConfigureAwait(true);

        StatusMessage = $"PDF exported: {exportPath}";
    }
}

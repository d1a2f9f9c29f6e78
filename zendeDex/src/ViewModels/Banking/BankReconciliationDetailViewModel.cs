/*
 * Shows a finished bank reconciliation and exports it. The constructor keeps the summary and the
 * three transaction lists as given, and copies each list into a date-sorted observable collection
 * for display. Each export command passes the unsorted original lists to the export service, opens
 * the returned file through the shell, and writes the path into StatusMessage. Closing the view is
 * left entirely to the action the caller supplies.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using zendeDex.Services.Banking;

namespace zendeDex.ViewModels.Banking;

public sealed class BankReconciliationDetailViewModel : ViewModelBase
{
    private readonly string _companyName;
    private readonly ReconciliationSummary _summary;
    private readonly IReadOnlyList<BankTransaction> _matched;
    private readonly IReadOnlyList<BankTransaction> _unmatchedBank;
    private readonly IReadOnlyList<LedgerBookTransaction> _unmatchedLedger;
    private readonly BankReconciliationExportService _exportService;
    private readonly Action _close;
    private string _statusMessage = "Ready";

    public BankReconciliationDetailViewModel(
        string companyName,
        ReconciliationSummary summary,
        IReadOnlyList<BankTransaction> matched,
        IReadOnlyList<BankTransaction> unmatchedBank,
        IReadOnlyList<LedgerBookTransaction> unmatchedLedger,
        BankReconciliationExportService exportService,
        Action close)
    {
        _companyName = companyName;
        _summary = summary;
        _matched = matched;
        _unmatchedBank = unmatchedBank;
        _unmatchedLedger = unmatchedLedger;
        _exportService = exportService;
        _close = close;

        // These sorted copies are only for display; the exports read the original fields, so rows
        // in exported files keep the order in which the caller supplied them.
        MatchedTransactions = new ObservableCollection<BankTransaction>(_matched.OrderBy(x => x.TransactionDate));
        UnmatchedBankTransactions = new ObservableCollection<BankTransaction>(_unmatchedBank.OrderBy(x => x.TransactionDate));
        UnmatchedLedgerTransactions = new ObservableCollection<LedgerBookTransaction>(_unmatchedLedger.OrderBy(x => x.TransactionDate));

        // The lambda calls _close at invocation time, so a null action fails only when the command
        // runs, not during construction.
        CloseCommand = new RelayCommand(() => _close());
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    public ObservableCollection<BankTransaction> MatchedTransactions { get; }
    public ObservableCollection<BankTransaction> UnmatchedBankTransactions { get; }
    public ObservableCollection<LedgerBookTransaction> UnmatchedLedgerTransactions { get; }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand CloseCommand { get; }
    public ICommand ExportCsvCommand { get; }
    public ICommand ExportExcelCommand { get; }
    public ICommand ExportPdfCommand { get; }

    private async Task ExportCsvAsync()
    {
        // ConfigureAwait(true) resumes on the captured context, so Open and the StatusMessage
        // update run where the awaiting command started. Exceptions from the service are not
        // caught here.
        var path = await _exportService.ExportCsvAsync(_summary, _matched, _unmatchedBank, _unmatchedLedger, "BankReconciliation_Detail").ConfigureAwait(true);
        Open(path);
        StatusMessage = "CSV exported: " + path;
    }

    private async Task ExportExcelAsync()
    {
        var path = await _exportService.ExportExcelAsync(_summary, _matched, _unmatchedBank, _unmatchedLedger, "BankReconciliation_Detail").ConfigureAwait(true);
        Open(path);
        StatusMessage = "Excel exported: " + path;
    }

    private async Task ExportPdfAsync()
    {
        // Only the PDF export receives the company name; the CSV and Excel calls pass the same
        // data without it.
        var path = await _exportService.ExportPdfAsync(_companyName, _summary, _matched, _unmatchedBank, _unmatchedLedger, "BankReconciliation_Detail").ConfigureAwait(true);
        Open(path);
        StatusMessage = "PDF exported: " + path;
    }

    private static void Open(string path)
    {
        // A blank path skips launching any program, but the caller still writes its status text
        // with that blank path appended.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // UseShellExecute hands the file to whatever program the system associates with its
        // extension, instead of treating the path as an executable.
        Process.Start(new ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = true
        });
    }
}

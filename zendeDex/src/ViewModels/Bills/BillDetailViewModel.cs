/*
 * Shows a fixed snapshot of bill ledger rows and payments, with exports of the ledger rows. The
 * constructor sorts the rows once. It builds per-vendor and per-category totals of the remaining
 * balances, and nothing reloads them later. Each export sends a copy of the ledger rows to the
 * export service and shows the path it returns.
 */
using System.Collections.ObjectModel;
using zendeDex.Models.Bills;
using zendeDex.Services.Bills;
using System.Windows.Input;

namespace zendeDex.ViewModels.Bills;

public sealed class BillDetailViewModel : ViewModelBase
{
    private readonly BillExportService _exportService;
    private readonly Action _close;
    private string _statusMessage = "Ready";

    public BillDetailViewModel(
        string title,
        IEnumerable<BillLedgerRow> ledgerRows,
        IEnumerable<BillPaymentEntry> paymentRows,
        BillExportService exportService,
        Action close)
    {
        _exportService = exportService;
        _close = close;
        Title = title;
        // Latest due date first; payments below are ordered by latest payment date.
        LedgerRows = new ObservableCollection<BillLedgerRow>(ledgerRows.OrderByDescending(x => x.DueDate));
        PaymentHistory = new ObservableCollection<BillPaymentEntry>(paymentRows.OrderByDescending(x => x.PaymentDate));
        // Groups by exact vendor text and sums BalanceRemaining. For example, two rows for one
        // vendor with balances 120 and 80 give one entry of 200. Entries are listed largest first.
        VendorHistory = new ObservableCollection<BillVendorSummary>(LedgerRows
            .GroupBy(x => x.Vendor)
            .Select(g => new BillVendorSummary { Vendor = g.Key, Amount = g.Sum(x => x.BalanceRemaining) })
            .OrderByDescending(x => x.Amount));
        // Same grouping as vendors, keyed on category text, so a fully paid category totals 0 and
        // sorts last.
        CategoryHistory = new ObservableCollection<BillCategorySummary>(LedgerRows
            .GroupBy(x => x.Category)
            .Select(g => new BillCategorySummary { Category = g.Key, Amount = g.Sum(x => x.BalanceRemaining) })
            .OrderByDescending(x => x.Amount));

        CloseCommand = new RelayCommand(() => _close());
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    public string Title { get; }
    public ObservableCollection<BillLedgerRow> LedgerRows { get; }
    public ObservableCollection<BillPaymentEntry> PaymentHistory { get; }
    public ObservableCollection<BillVendorSummary> VendorHistory { get; }
    public ObservableCollection<BillCategorySummary> CategoryHistory { get; }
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
        // ToList passes a copy in the current display order. Only ledger rows are exported;
        // payments and summaries are not.
        var path = await _exportService.ExportCsvAsync(LedgerRows.ToList(), "Bill_Detail").ConfigureAwait(true);
        StatusMessage = $"CSV exported: {path}";
    }

    private async Task ExportExcelAsync()
    {
        var path = await _exportService.ExportExcelAsync(LedgerRows.ToList(), "Bill_Detail").ConfigureAwait(true);
        StatusMessage = $"Excel exported: {path}";
    }

    private async Task ExportPdfAsync()
    {
        // The PDF export also takes a heading, "Bill Ledger Detail", alongside the same
        // "Bill_Detail" name used by the other exports.
        var path = await _exportService.ExportPdfAsync(LedgerRows.ToList(), "Bill_Detail", "Bill Ledger Detail").ConfigureAwait(true);
        StatusMessage = $"PDF exported: {path}";
    }
}

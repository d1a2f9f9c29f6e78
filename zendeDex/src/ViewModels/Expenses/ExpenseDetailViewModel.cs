/*
 * Shows a read-only breakdown of ledger rows already chosen by the caller. The constructor builds
 * a one-line filter summary, the rows sorted newest first, and per-vendor and per-category totals,
 * all once. Nothing recomputes them later. The three export commands pass a copy of the sorted
 * rows to ExpenseExportService and show the returned path in StatusMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Services.Expenses;

namespace zendeDex.ViewModels.Expenses;

public sealed class ExpenseDetailViewModel : ViewModelBase
{
    private readonly ExpenseExportService _exportService;
    private readonly Action _close;
    private string _statusMessage = "Ready";

    public ExpenseDetailViewModel(
        string title,
        IEnumerable<ExpenseLedgerRow> ledgerRows,
        ExpenseFilter filter,
        ExpenseExportService exportService,
        Action close)
    {
        _exportService = exportService;
        _close = close;
        Title = title;
        // Both dates use the yyyy-MM-dd pattern; the category, vendor and payment values are
        // inserted as they are, so a null value shows as an empty gap.
        FilterSummary =
            $"{filter.StartDate:yyyy-MM-dd} to {filter.EndDate:yyyy-MM-dd} | " +
            $"Category: {filter.Category} | Vendor: {filter.Vendor} | Payment: {filter.PaymentMethod}";
        LedgerRows = new ObservableCollection<ExpenseLedgerRow>(
            ledgerRows.OrderByDescending(x => x.Date));
        // Rows are grouped by exact vendor text and their amounts summed, largest total first; for
        // example rows of A 10, B 5 and A 7 give A 17 then B 5.
        VendorHistory = new ObservableCollection<ExpenseVendorSummary>(
            ledgerRows.GroupBy(x => x.Vendor)
                .Select(g => new ExpenseVendorSummary
                {
                    Vendor = g.Key,
                    Amount = g.Sum(x => x.Amount)
                })
                .OrderByDescending(x => x.Amount));
        // Same totals as VendorHistory, but keyed on the category text of each row.
        CategoryHistory = new ObservableCollection<ExpenseCategorySummary>(
            ledgerRows.GroupBy(x => x.Category)
                .Select(g => new ExpenseCategorySummary
                {
                    Category = g.Key,
                    Amount = g.Sum(x => x.Amount)
                })
                .OrderByDescending(x => x.Amount));

        CloseCommand = new RelayCommand(() => _close());
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    public string Title { get; }

    public string FilterSummary { get; }

    public ObservableCollection<ExpenseLedgerRow> LedgerRows { get; }

    public ObservableCollection<ExpenseVendorSummary> VendorHistory { get; }

    public ObservableCollection<ExpenseCategorySummary> CategoryHistory { get; }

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
        // ToList copies the rows in their current newest-first order, and the same
        // "Expense_Detail" string is passed by all three exports.
        var path = await _exportService
            .ExportCsvAsync(LedgerRows.ToList(), "Expense_Detail")
            .ConfigureAwait(true);

        StatusMessage = "CSV exported: " + path;
    }

    private async Task ExportExcelAsync()
    {
        var path = await _exportService
            .ExportExcelAsync(LedgerRows.ToList(), "Expense_Detail")
            .ConfigureAwait(true);

        StatusMessage = "Excel exported: " + path;
    }

    private async Task ExportPdfAsync()
    {
        // Only the PDF export takes the extra "Expense Detail Ledger" argument.
        var path = await _exportService
            .ExportPdfAsync(LedgerRows.ToList(), "Expense_Detail", "Expense Detail Ledger")
            .ConfigureAwait(true);

        StatusMessage = "PDF exported: " + path;
    }
}

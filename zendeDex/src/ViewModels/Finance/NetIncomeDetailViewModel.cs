/*
 * Backs the detail overlay. It copies the category and store breakdowns into bound collections and
 * keeps only the counts of the income, expense and bill rows. Each export command passes the
 * category breakdown to the shared export service and shows the returned file path in the status.
 * Closing calls back into the owner, which for the dashboard clears its overlay.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Services.Finance;

namespace zendeDex.ViewModels.Finance;

public sealed class NetIncomeDetailViewModel : ViewModelBase
{
    private readonly NetIncomeExportService _exportService;
    /// <summary>
    /// Supplied by the owner. Nothing here closes a window; the callback decides what closing
    /// means.
    /// </summary>
    private readonly Action _close;
    private string _statusMessage = Resources.Strings.AppResources.NetIncomeDetail_StatusReady;

    public NetIncomeDetailViewModel(NetIncomeDetailData data, NetIncomeExportService exportService, Action close)
    {
        _exportService = exportService;
        _close = close;

        // The breakdown items are copied into new collections, so later changes to the source
        // lists do not appear here.
        CategoryBreakdown = new ObservableCollection<NetIncomeCategoryBreakdown>(data.CategoryBreakdown);
        StoreBreakdown = new ObservableCollection<NetIncomeCategoryBreakdown>(data.StoreBreakdown);
        // Only counts are kept. The row lists themselves are not stored by this view model.
        IncomeRowCount = data.IncomeTransactions.Count;
        ExpenseRowCount = data.ExpenseLedgerRows.Count;
        BillRowCount = data.BillLedgerRows.Count;

        CloseCommand = new RelayCommand(() => _close());
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    public ObservableCollection<NetIncomeCategoryBreakdown> CategoryBreakdown { get; }
    public ObservableCollection<NetIncomeCategoryBreakdown> StoreBreakdown { get; }
    public int IncomeRowCount { get; }
    public int ExpenseRowCount { get; }
    public int BillRowCount { get; }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand CloseCommand { get; }
    public ICommand ExportCsvCommand { get; }
    public ICommand ExportExcelCommand { get; }
    public ICommand ExportPdfCommand { get; }

    /// <summary>
    /// Exports a snapshot of the category breakdown; the store breakdown is not passed. No catch is
    /// present here, so a failure leaves the previous status text.
    /// </summary>
    private async Task ExportCsvAsync()
    {
        var filePath = await _exportService
            .ExportCsvAsync(CategoryBreakdown.ToList(), "NetIncome_Detail")
            .ConfigureAwait(true);
        StatusMessage = string.Format(
            Resources.Strings.AppResources.NetIncomeDetail_StatusCsvExportedFormat,
            filePath);
    }

    private async Task ExportExcelAsync()
    {
        var filePath = await _exportService
            .ExportExcelAsync(CategoryBreakdown.ToList(), "NetIncome_Detail")
            .ConfigureAwait(true);
        StatusMessage = string.Format(
            Resources.Strings.AppResources.NetIncomeDetail_StatusExcelExportedFormat,
            filePath);
    }

    /// <summary>
    /// Same as the other exports, with the localized detail title also passed to the PDF export.
    /// </summary>
    private async Task ExportPdfAsync()
    {
        var filePath = await _exportService
            .ExportPdfAsync(
                CategoryBreakdown.ToList(),
                "NetIncome_Detail",
                Resources.Strings.AppResources.NetIncomeDetail_Title)
            .ConfigureAwait(true);
        StatusMessage = string.Format(
            Resources.Strings.AppResources.NetIncomeDetail_StatusPdfExportedFormat,
            filePath);
    }
}

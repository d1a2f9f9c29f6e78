/*
 * Backs a read-only detail view of one AP aging report. The constructor keeps the raw detail rows,
 * the summary report and the date range. It builds three sorted collections for display and wires
 * a close command and three export commands. Each export passes the unsorted `_detailRows` exactly
 * as received, not the sorted `DetailRows` copy, and shows the returned file in `StatusMessage`.
 * The `paymentHistory` argument is only used to fill `PaymentHistory` and is not kept.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Services.Payroll;
using zendeDex.Services.Reports;

namespace zendeDex.ViewModels.Reports;

public sealed class APAgingDetailViewModel : ViewModelBase
{
    private readonly APAgingExportService _exportService;
    private readonly Action _close;
    private readonly string _companyName;
    private readonly DateTime _startDate;
    private readonly DateTime _endDate;
    /// <summary>
    /// Summary data that is needed only by the PDF export; the grids use the three collections
    /// built in the constructor.
    /// </summary>
    private readonly APAgingReportData _report;
    private readonly IReadOnlyList<APAgingDetailRow> _detailRows;
    private string _statusMessage = "Ready";

    public APAgingDetailViewModel(
        string companyName,
        DateTime startDate,
        DateTime endDate,
        APAgingReportData report,
        IReadOnlyList<APAgingDetailRow> detailRows,
        IReadOnlyList<APPaymentHistoryRow> paymentHistory,
        APAgingExportService exportService,
        Action close)
    {
        _companyName = companyName;
        _startDate = startDate;
        _endDate = endDate;
        _report = report;
        _detailRows = detailRows;
        _exportService = exportService;
        _close = close;

        // Each grid gets its own sorted copy: largest remaining balance first, newest payment
        // first, largest vendor total first. The copies are built once, so later changes to the
        // source lists do not appear here.
        DetailRows = new ObservableCollection<APAgingDetailRow>(_detailRows.OrderByDescending(x => x.BalanceRemaining));
        PaymentHistory = new ObservableCollection<APPaymentHistoryRow>(paymentHistory.OrderByDescending(x => x.PaymentDate));
        VendorHistory = new ObservableCollection<APAgingVendorRow>(report.VendorRows.OrderByDescending(x => x.TotalBalance));

        CloseCommand = new RelayCommand(() => _close());
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    public ObservableCollection<APAgingDetailRow> DetailRows { get; }
    public ObservableCollection<APPaymentHistoryRow> PaymentHistory { get; }
    public ObservableCollection<APAgingVendorRow> VendorHistory { get; }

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
        // ConfigureAwait(true) resumes on the captured context, so the bound `StatusMessage` is
        // set back on the thread that ran the command.
        var file = await _exportService.ExportCsvAsync(_detailRows, "APAging_Detail").ConfigureAwait(true);
        StatusMessage = $"CSV exported: {file}";
    }

    private async Task ExportExcelAsync()
    {
        var file = await _exportService.ExportExcelAsync(_detailRows, "APAging_Detail").ConfigureAwait(true);
        StatusMessage = $"Excel exported: {file}";
    }

    private async Task ExportPdfAsync()
    {
        // PDF is the only export that also receives the company name, the date range and the
        // summary report along with the rows.
        var file = await _exportService.ExportPdfAsync(_companyName, _startDate, _endDate, _report, _detailRows, "APAging_Detail").ConfigureAwait(true);
        StatusMessage = $"PDF exported: {file}";
    }
}

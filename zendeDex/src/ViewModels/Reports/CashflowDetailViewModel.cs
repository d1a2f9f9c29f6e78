/*
 * Shows one drill-down of a cashflow statement as a table and three summaries, and lets the user
 * export it. The constructor sorts the given rows by date, newest first, for display. It also
 * groups them three ways (by category, by vendor and by store), and each group's sums are rounded
 * to two decimals. The export commands pass the stored rows to the export service and show the
 * returned path in StatusMessage. Closing runs the callback supplied by whoever created this view
 * model.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Services.Reports;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.Reports;

public sealed class CashflowDetailViewModel : ViewModelBase
{
    private readonly CashflowExportService _exportService;
    private readonly Action _close;
    private readonly string _companyName;
    private readonly DateTime _startDate;
    private readonly DateTime _endDate;
    private readonly CashflowStatementData _statement;
    private readonly IReadOnlyList<CashflowDetailRow> _rows;

    private string _statusMessage = "Ready";

    public CashflowDetailViewModel(
        string companyName,
        DateTime startDate,
        DateTime endDate,
        CashflowStatementData statement,
        IReadOnlyList<CashflowDetailRow> rows,
        CashflowExportService exportService,
        Action close)
    {
        _companyName = companyName;
        _startDate = startDate;
        _endDate = endDate;
        _statement = statement;
        _rows = rows;
        _exportService = exportService;
        _close = close;

        // Only the displayed copy is sorted; every export receives _rows in the order the caller
        // passed them.
        DetailRows = new ObservableCollection<CashflowDetailRow>(_rows.OrderByDescending(x => x.Date));
        // Sums are rounded after adding, with ties going away from zero, so a group whose cash-in
        // totals 10.005 shows 10.01 rather than 10.00. Groups are ordered by the size of their
        // net, so a net of -500 sorts above +200.
        CategoryBreakdown = new ObservableCollection<CashflowBreakdownRow>(
            _rows.GroupBy(x => x.Category)
                .Select(g => new CashflowBreakdownRow
                {
                    Label = g.Key,
                    CashIn = Math.Round(g.Sum(x => x.CashIn), 2, MidpointRounding.AwayFromZero),
                    CashOut = Math.Round(g.Sum(x => x.CashOut), 2, MidpointRounding.AwayFromZero),
                    NetAmount = Math.Round(g.Sum(x => x.Net), 2, MidpointRounding.AwayFromZero)
                })
                .OrderByDescending(x => Math.Abs(x.NetAmount)));

        // Blank or whitespace vendors fall into one "Unknown" group, and a vendor actually named
        // "Unknown" merges into that same group.
        VendorBreakdown = new ObservableCollection<CashflowBreakdownRow>(
            _rows.GroupBy(x => string.IsNullOrWhiteSpace(x.Vendor) ? "Unknown" : x.Vendor)
                .Select(g => new CashflowBreakdownRow
                {
                    Label = g.Key,
                    CashIn = Math.Round(g.Sum(x => x.CashIn), 2, MidpointRounding.AwayFromZero),
                    CashOut = Math.Round(g.Sum(x => x.CashOut), 2, MidpointRounding.AwayFromZero),
                    NetAmount = Math.Round(g.Sum(x => x.Net), 2, MidpointRounding.AwayFromZero)
                })
                .OrderByDescending(x => Math.Abs(x.NetAmount)));

        // Rows with a blank store are grouped under "Main", the same way blank vendors become
        // "Unknown" above.
        StoreBreakdown = new ObservableCollection<CashflowBreakdownRow>(
            _rows.GroupBy(x => string.IsNullOrWhiteSpace(x.Store) ? "Main" : x.Store)
                .Select(g => new CashflowBreakdownRow
                {
                    Label = g.Key,
                    CashIn = Math.Round(g.Sum(x => x.CashIn), 2, MidpointRounding.AwayFromZero),
                    CashOut = Math.Round(g.Sum(x => x.CashOut), 2, MidpointRounding.AwayFromZero),
                    NetAmount = Math.Round(g.Sum(x => x.Net), 2, MidpointRounding.AwayFromZero)
                })
                .OrderByDescending(x => Math.Abs(x.NetAmount)));

        // The creator decides what closing means; the statement screen passes a callback that
        // clears its overlay.
        CloseCommand = new RelayCommand(() => _close());
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    public ObservableCollection<CashflowDetailRow> DetailRows { get; }

    public ObservableCollection<CashflowBreakdownRow> CategoryBreakdown { get; }

    public ObservableCollection<CashflowBreakdownRow> VendorBreakdown { get; }

    public ObservableCollection<CashflowBreakdownRow> StoreBreakdown { get; }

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
    /// No exception is caught here, so a failed export leaves StatusMessage unchanged.
    /// </summary>
    private async Task ExportCsvAsync()
    {
        var path = await _exportService.ExportCsvAsync(_rows, "Cashflow_Detail");
        StatusMessage = $"CSV exported: {path}";
    }

    private async Task ExportExcelAsync()
    {
        var path = await _exportService.ExportExcelAsync(_rows, "Cashflow_Detail");
        StatusMessage = $"Excel exported: {path}";
    }

    private async Task ExportPdfAsync()
    {
        // Unlike the CSV and Excel exports, the PDF also receives the company name, the date range
        // and the whole statement. These are the values the opener passed in, not values computed
        // here.
        var path = await _exportService.ExportPdfAsync(
            _companyName,
            _startDate,
            _endDate,
            _statement,
            _rows,
            "Cashflow_Detail");
        StatusMessage = $"PDF exported: {path}";
    }
}

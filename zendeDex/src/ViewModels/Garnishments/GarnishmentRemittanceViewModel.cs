using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Input;
using zendeDex.Models.Garnishments;
using zendeDex.Services.Garnishments;
using Microsoft.Win32;

namespace zendeDex.ViewModels.Garnishments;

/// <summary>
/// Amounts withheld for garnishments and not yet confirmed as remitted, one row per issuing
/// agency; rows are marked sent and then confirmed, and exported as CSV or PDF remittance reports.
/// </summary>
public sealed class GarnishmentRemittanceViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IGarnishmentCalculationService _garnishmentService;
    private readonly IPdfExportService _pdfExportService;
    private readonly Action _close;
    private GarnishmentRemittanceRow? _selectedRow;
    private string _statusMessage = string.Empty;

    public GarnishmentRemittanceViewModel(
        Guid companyId,
        IGarnishmentCalculationService garnishmentService,
        IPdfExportService pdfExportService,
        Action close)
    {
        _companyId = companyId;
        _garnishmentService = garnishmentService;
        _pdfExportService = pdfExportService;
        _close = close;

        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        MarkSentCommand = new AsyncRelayCommand(() => MarkAsync(GarnishmentRemittanceStatus.Sent), _ => SelectedRow is not null);
        MarkConfirmedCommand = new AsyncRelayCommand(() => MarkAsync(GarnishmentRemittanceStatus.Confirmed), _ => SelectedRow is not null);
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync, _ => Rows.Count > 0);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync, _ => Rows.Count > 0);
        CloseCommand = new RelayCommand(_close);

        _ = LoadAsync();
    }

    public ObservableCollection<GarnishmentRemittanceRow> Rows { get; } = new();

    public GarnishmentRemittanceRow? SelectedRow
    {
        get => _selectedRow;
        set
        {
            if (SetProperty(ref _selectedRow, value))
                CommandManager.InvalidateRequerySuggested();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand RefreshCommand { get; }
    public ICommand MarkSentCommand { get; }
    public ICommand MarkConfirmedCommand { get; }
    public ICommand ExportCsvCommand { get; }
    public ICommand ExportPdfCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            var orders = (await _garnishmentService.GetOrdersAsync(_companyId)).ToDictionary(x => x.GarnishmentId);
            var open = await _garnishmentService.GetTransactionsAsync(_companyId, includeRemitted: false);
            Rows.Clear();
            foreach (var group in open
                         .GroupBy(x => orders.TryGetValue(x.GarnishmentId, out var order) && !string.IsNullOrWhiteSpace(order.IssuingAgency)
                             ? order.IssuingAgency.Trim()
                             : "(no agency)")
                         .OrderBy(x => x.Key, StringComparer.OrdinalIgnoreCase))
            {
                var transactions = group.ToList();
                Rows.Add(new GarnishmentRemittanceRow
                {
                    Agency = group.Key,
                    StartDate = transactions.Min(x => x.Timestamp).Date,
                    EndDate = transactions.Max(x => x.Timestamp).Date,
                    TransactionCount = transactions.Count,
                    TotalAmount = transactions.Sum(x => x.AmountWithheld),
                    PendingTransactionIds = transactions.Where(x => x.RemittanceStatus == GarnishmentRemittanceStatus.Pending).Select(x => x.TransactionId).ToList(),
                    TransactionIds = transactions.Select(x => x.TransactionId).ToList()
                });
            }

            SelectedRow = Rows.FirstOrDefault();
            StatusMessage = Rows.Count == 0
                ? "No garnishment withholdings are waiting to be remitted."
                : $"{Rows.Sum(x => x.TransactionCount)} withholding(s) to remit to {Rows.Count} agency(ies).";
            CommandManager.InvalidateRequerySuggested();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Could not load garnishment remittances: {ex.Message}";
        }
    }

    /// <summary>Sent covers the row's pending withholdings; confirmed closes all of them.</summary>
    private async Task MarkAsync(GarnishmentRemittanceStatus status)
    {
        if (SelectedRow is not { } row)
            return;

        var ids = status == GarnishmentRemittanceStatus.Sent ? row.PendingTransactionIds : row.TransactionIds;
        if (ids.Count == 0)
        {
            StatusMessage = $"{row.Agency}: already marked sent.";
            return;
        }

        await _garnishmentService.MarkTransactionsRemittedAsync(_companyId, ids, status);
        await LoadAsync();
        StatusMessage = $"{row.Agency}: {ids.Count} withholding(s) marked {status.ToString().ToLowerInvariant()} ({row.TotalAmount:C}).";
    }

    private IReadOnlyList<string> ReportLines() => Rows
        .Select(x => string.Format(CultureInfo.CurrentCulture, "{0}: {1:d} - {2:d}, {3} withholding(s), {4:C}", x.Agency, x.StartDate, x.EndDate, x.TransactionCount, x.TotalAmount))
        .Append(string.Format(CultureInfo.CurrentCulture, "Total: {0:C}", Rows.Sum(x => x.TotalAmount)))
        .ToList();

    private async Task ExportCsvAsync()
    {
        var dialog = new SaveFileDialog { Filter = "CSV|*.csv", FileName = $"garnishment-remittance-{DateTime.Today:yyyyMMdd}.csv" };
        if (dialog.ShowDialog() != true)
            return;

        var sb = new StringBuilder();
        sb.AppendLine("Agency,From,To,Transactions,Total");
        foreach (var row in Rows)
        {
            sb.AppendLine(string.Join(',',
                "\"" + row.Agency.Replace("\"", "\"\"") + "\"",
                row.StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                row.EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                row.TransactionCount.ToString(CultureInfo.InvariantCulture),
                row.TotalAmount.ToString("F2", CultureInfo.InvariantCulture)));
        }

        await File.WriteAllTextAsync(dialog.FileName, sb.ToString(), Encoding.UTF8);
        StatusMessage = "Exported to " + dialog.FileName;
    }

    private async Task ExportPdfAsync()
    {
        var dialog = new SaveFileDialog { Filter = "PDF files (*.pdf)|*.pdf", FileName = $"garnishment-remittance-{DateTime.Today:yyyyMMdd}.pdf" };
        if (dialog.ShowDialog() != true)
            return;

        await _pdfExportService.ExportReportAsync(new PdfTextDocumentSpec { Title = "Garnishment Remittance", Lines = ReportLines() }, dialog.FileName);
        StatusMessage = "Exported to " + dialog.FileName;
    }
}

/// <summary>One issuing agency's withholdings awaiting remittance.</summary>
public sealed class GarnishmentRemittanceRow
{
    public string Agency { get; init; } = string.Empty;
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public int TransactionCount { get; init; }
    public decimal TotalAmount { get; init; }
    public IReadOnlyList<Guid> PendingTransactionIds { get; init; } = [];
    public IReadOnlyList<Guid> TransactionIds { get; init; } = [];
}

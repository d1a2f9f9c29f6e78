/*
 * Shows a fixed list of income transactions together with a title and a summary of the filter
 * passed with them, and exports that list. All setup happens in the constructor: it formats the
 * summary, sorts the transactions newest first and wires the commands. Each export command passes
 * a list made from the displayed transactions to the export service under the base name
 * Income_Detail, then puts the returned path into StatusMessage.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models.Income;
using zendeDex.Resources.Strings;
using zendeDex.Services.Income;

namespace zendeDex.ViewModels.Income;

public sealed class IncomeDetailViewModel : ViewModelBase
{
    private readonly IncomeExportService _exportService;
    private readonly Action _close;
    private string _statusMessage = AppResources.IncomeDetail_StatusReady;

    public IncomeDetailViewModel(
        string title,
        IEnumerable<IncomeTransaction> transactions,
        IncomeFilter filter,
        IncomeExportService exportService,
        Action close)
    {
        _exportService = exportService;
        _close = close;
        Title = title;
        // The five filter values fill the format slots {0} to {4} in this order: start date, end
        // date, store, category, payment method.
        FilterSummary = string.Format(
            AppResources.IncomeDetail_FilterSummaryFormat,
            filter.StartDate, filter.EndDate, filter.Store, filter.Category, filter.PaymentMethod);
        // Sorted only here, by date descending; OrderByDescending is stable, so transactions on
        // the same date keep their incoming order.
        Transactions = new ObservableCollection<IncomeTransaction>(transactions.OrderByDescending(x => x.TransactionDate));
        CloseCommand = new RelayCommand(() => _close());
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    public string Title { get; }
    public string FilterSummary { get; }
    public ObservableCollection<IncomeTransaction> Transactions { get; }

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
        // ToList hands the service a new list in display order, not the bound collection itself.
        var path = await _exportService.ExportCsvAsync(Transactions.ToList(), "Income_Detail").ConfigureAwait(true);
        StatusMessage = string.Format(AppResources.IncomeDetail_StatusCsvExportedFormat, path);
    }

    private async Task ExportExcelAsync()
    {
        var path = await _exportService.ExportExcelAsync(Transactions.ToList(), "Income_Detail").ConfigureAwait(true);
        StatusMessage = string.Format(AppResources.IncomeDetail_StatusExcelExportedFormat, path);
    }

    private async Task ExportPdfAsync()
    {
        // Only the PDF export also takes a document title, read from resources.
        var path = await _exportService.ExportPdfAsync(Transactions.ToList(), "Income_Detail", AppResources.IncomeDetail_PdfTitle).ConfigureAwait(true);
        StatusMessage = string.Format(AppResources.IncomeDetail_StatusPdfExportedFormat, path);
    }
}

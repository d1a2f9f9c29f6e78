/*
 * Holds the detail view of one pricing recommendation together with its sales history. The history
 * is turned once, in the constructor, into four chart series labelled by date: demand, inventory,
 * margin and seasonal. Each export command writes only this one recommendation through
 * PricingOptimizationExportService, opens the written file with the shell's default program and
 * reports the path or the error in StatusMessage. Closing is handed back to the owner through a
 * callback.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Services.AI;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.AI;

public sealed class PricingDetailViewModel : ViewModelBase
{
    private readonly string _companyName;
    private readonly PricingOptimizationExportService _exportService;
    /// <summary>
    /// Supplied by the owner; CloseCommand only invokes it and leaves removing this view to the
    /// caller.
    /// </summary>
    private readonly Action _close;
    /// <summary>
    /// Read at construction and used for the date labels of all four curves.
    /// </summary>
    private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
    private string _statusMessage = "Pricing detail ready.";

    public PricingDetailViewModel(
        string companyName,
        PricingRecommendation recommendation,
        IReadOnlyList<SalesHistoryPoint> history,
        PricingOptimizationExportService exportService,
        Action close)
    {
        _companyName = companyName;
        _exportService = exportService;
        _close = close;
        Recommendation = recommendation;
        // The table and the curves are built once from the list passed in, so later changes to
        // that list do not reach this view.
        History = new ObservableCollection<SalesHistoryPoint>(history);
        // Each curve has one point per history entry in history order, labelled with the day and
        // short month name in the current culture.
        DemandCurve = new ObservableCollection<LineChartPointItem>(history.Select(x => new LineChartPointItem
        {
            Label = x.Date.ToString("MMM dd", _culture),
            Value = x.DemandCurve
        }));
        InventoryCurve = new ObservableCollection<LineChartPointItem>(history.Select(x => new LineChartPointItem
        {
            Label = x.Date.ToString("MMM dd", _culture),
            Value = x.InventoryLevel
        }));
        MarginCurve = new ObservableCollection<LineChartPointItem>(history.Select(x => new LineChartPointItem
        {
            Label = x.Date.ToString("MMM dd", _culture),
            Value = x.MarginPercent
        }));
        SeasonalCurve = new ObservableCollection<LineChartPointItem>(history.Select(x => new LineChartPointItem
        {
            Label = x.Date.ToString("MMM dd", _culture),
            Value = x.SeasonalCurve
        }));

        CloseCommand = new RelayCommand(() => _close());
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
        ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
    }

    public PricingRecommendation Recommendation { get; }
    public ObservableCollection<SalesHistoryPoint> History { get; }
    public ObservableCollection<LineChartPointItem> DemandCurve { get; }
    public ObservableCollection<LineChartPointItem> InventoryCurve { get; }
    public ObservableCollection<LineChartPointItem> MarginCurve { get; }
    public ObservableCollection<LineChartPointItem> SeasonalCurve { get; }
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
    /// Each export catches any exception, including one from opening the file, and shows its
    /// message instead of the path.
    /// </summary>
    private async Task ExportCsvAsync()
    {
        try
        {
            // The collection expression wraps the single recommendation, so the export holds just
            // this one row.
            string filePath = await _exportService.ExportCsvAsync(_companyName, [Recommendation]).ConfigureAwait(true);
            OpenFile(filePath);
            StatusMessage = "CSV exported to " + filePath + ".";
        }
        catch (Exception ex)
        {
            StatusMessage = "CSV export failed: " + ex.Message;
        }
    }

    private async Task ExportExcelAsync()
    {
        try
        {
            string filePath = await _exportService.ExportExcelAsync(_companyName, [Recommendation]).ConfigureAwait(true);
            OpenFile(filePath);
            StatusMessage = "Excel exported to " + filePath + ".";
        }
        catch (Exception ex)
        {
            StatusMessage = "Excel export failed: " + ex.Message;
        }
    }

    private async Task ExportPdfAsync()
    {
        try
        {
            string filePath = await _exportService.ExportPdfAsync(_companyName, [Recommendation]).ConfigureAwait(true);
            OpenFile(filePath);
            StatusMessage = "PDF exported to " + filePath + ".";
        }
        catch (Exception ex)
        {
            StatusMessage = "PDF export failed: " + ex.Message;
        }
    }

    /// <summary>
    /// A blank path is skipped, so no process is started when the export service returns nothing
    /// usable.
    /// </summary>
    private static void OpenFile(string filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            return;
        }

        // With UseShellExecute the operating system opens the file with whatever program is
        // registered for its extension.
        Process.Start(new ProcessStartInfo
        {
            FileName = filePath,
            UseShellExecute = true
        });
    }
}

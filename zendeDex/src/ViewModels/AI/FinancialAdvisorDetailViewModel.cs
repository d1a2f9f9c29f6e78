using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using zendeDex.Services.AI;
using zendeDex.ViewModels.Income;

namespace zendeDex.ViewModels.AI;

/// <summary>
/// Overlay of the financial advisor: the alerts picked on the dashboard, with the recommendations,
/// predictions, store insights and net income trend of the same run, and their CSV/PDF export.
/// </summary>
public sealed class FinancialAdvisorDetailViewModel : ViewModelBase
{
    private readonly string _companyName;
    private readonly FinancialAdvisorSummary _summary;
    private readonly FinancialAdvisorExportService _exportService;
    /// <summary>
    /// Shown until the first export.
    /// </summary>
    private string _statusMessage = "Advisor detail ready.";

    public FinancialAdvisorDetailViewModel(
        string companyName,
        FinancialAdvisorSummary summary,
        IReadOnlyList<FinancialAdvisorAlert> alerts,
        IReadOnlyList<FinancialAdvisorRecommendation> recommendations,
        IReadOnlyList<FinancialAdvisorPrediction> predictions,
        IReadOnlyList<FinancialAdvisorStoreInsight> storeInsights,
        IReadOnlyList<(DateTime Month, decimal NetIncome)> netIncomeTrend,
        FinancialAdvisorExportService exportService,
        Action close)
    {
        _companyName = companyName;
        _summary = summary;
        _exportService = exportService;
        // Each collection is built from a copy of the list passed in, so later changes to the
        // caller's lists don't show here.
        Alerts = new ObservableCollection<FinancialAdvisorAlert>(alerts);
        Recommendations = new ObservableCollection<FinancialAdvisorRecommendation>(recommendations);
        Predictions = new ObservableCollection<FinancialAdvisorPrediction>(predictions);
        StoreInsights = new ObservableCollection<FinancialAdvisorStoreInsight>(storeInsights);
        // One segment per prediction, labelled by its metric and sized by its predicted value.
        PredictionChart = new ObservableCollection<ChartSegmentItem>(predictions.Select(x => new ChartSegmentItem
        {
            Label = x.Metric,
            Value = x.PredictedValue
        }));
        // Uses the culture current at construction; in English the first of March reads "Mar 01".
        NetIncomeTrend = new ObservableCollection<LineChartPointItem>(netIncomeTrend.Select(x => new LineChartPointItem
        {
            Label = x.Month.ToString("MMM dd", CultureInfo.CurrentCulture),
            Value = x.NetIncome
        }));

        CloseCommand = new RelayCommand(close);
        // Both formats share ExportAsync, and only the label and the export function differ.
        ExportCsvCommand = new AsyncRelayCommand(() => ExportAsync("CSV", _exportService.ExportCsvAsync));
        ExportPdfCommand = new AsyncRelayCommand(() => ExportAsync("PDF", _exportService.ExportPdfAsync));
    }

    public ObservableCollection<FinancialAdvisorAlert> Alerts { get; }
    public ObservableCollection<FinancialAdvisorRecommendation> Recommendations { get; }
    public ObservableCollection<FinancialAdvisorPrediction> Predictions { get; }
    public ObservableCollection<FinancialAdvisorStoreInsight> StoreInsights { get; }
    public ObservableCollection<ChartSegmentItem> PredictionChart { get; }
    public ObservableCollection<LineChartPointItem> NetIncomeTrend { get; }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand CloseCommand { get; }
    public ICommand ExportCsvCommand { get; }
    public ICommand ExportPdfCommand { get; }

    private async Task ExportAsync(
        string format,
        Func<string, DateTime, FinancialAdvisorSummary, IReadOnlyList<FinancialAdvisorAlert>, IReadOnlyList<FinancialAdvisorRecommendation>,
            IReadOnlyList<FinancialAdvisorPrediction>, IReadOnlyList<FinancialAdvisorStoreInsight>, CancellationToken, Task<string>> export)
    {
        try
        {
            // The export gets snapshots of the collections, the current local time as the report
            // time, and no way to cancel.
            string filePath = await export(_companyName, DateTime.Now, _summary, Alerts.ToList(), Recommendations.ToList(),
                Predictions.ToList(), StoreInsights.ToList(), CancellationToken.None).ConfigureAwait(true);
            StatusMessage = $"{format} exported to {filePath}.";
        }
        catch (Exception ex)
        {
            // Every exception ends up in the status text, so the command itself never throws.
            StatusMessage = $"{format} export failed: {ex.Message}";
        }
    }
}

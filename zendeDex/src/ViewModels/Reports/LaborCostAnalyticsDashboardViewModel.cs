using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Analytics;
using zendeDex.Services.Analytics;

namespace zendeDex.ViewModels.Reports;

/// <summary>One entry of the store or trend picker; a null Key means all stores.</summary>
public sealed record LaborCostOption(string? Key, string Label);

/// <summary>
/// Labor cost dashboard of the reports hub: filters (dates, store, employee, trend grouping),
/// the snapshot's totals and breakdowns, and CSV/JSON export of the snapshot.
/// </summary>
public sealed class LaborCostAnalyticsDashboardViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly IEmployeeService _employeeService;
    private readonly ILaborCostAnalyticsService _analyticsService;
    /// <summary>
    /// The default range, with the Daily trend chosen in the constructor, matches what
    /// Last30DaysCommand sets.
    /// </summary>
    private DateTime _startDate = DateTime.Today.AddDays(-30);
    private DateTime _endDate = DateTime.Today;
    private LaborCostOption? _selectedStore;
    private EmployeeOption? _selectedEmployee;
    private LaborCostOption? _selectedTrend;
    private bool _isSimpleMode;
    private string _statusMessage = string.Empty;
    private LaborCostSnapshot? _snapshot;

    public LaborCostAnalyticsDashboardViewModel(Guid companyId, Company company, IEmployeeService employeeService, ILaborCostAnalyticsService analyticsService)
    {
        _companyId = companyId;
        _company = company;
        _employeeService = employeeService;
        _analyticsService = analyticsService;

        // Key and Label are both the enum name. RefreshAsync parses the Key back into the
        // grouping.
        TrendOptions = Enum.GetValues<LaborTrendGrouping>().Select(x => new LaborCostOption(x.ToString(), x.ToString())).ToList();
        _selectedTrend = TrendOptions.First(x => x.Key == nameof(LaborTrendGrouping.Daily));

        // Each preset ends the range today, picks a grouping suited to its length, then refreshes.
        Last30DaysCommand = new AsyncRelayCommand(() => ApplyRangeAsync(DateTime.Today.AddDays(-30), LaborTrendGrouping.Daily));
        Last90DaysCommand = new AsyncRelayCommand(() => ApplyRangeAsync(DateTime.Today.AddDays(-90), LaborTrendGrouping.Weekly));
        Last12MonthsCommand = new AsyncRelayCommand(() => ApplyRangeAsync(DateTime.Today.AddMonths(-12), LaborTrendGrouping.Monthly));
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        // Export stays disabled until a snapshot exists. RefreshAsync requeries commands after
        // each new snapshot.
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync, _ => _snapshot is not null);
        ExportJsonCommand = new AsyncRelayCommand(ExportJsonAsync, _ => _snapshot is not null);

        _ = InitializeAsync();
    }

    public string CompanyName => _company?.Name ?? string.Empty;
    public ObservableCollection<LaborCostOption> StoreOptions { get; } = [];
    public ObservableCollection<EmployeeOption> EmployeeOptions { get; } = [];
    public IReadOnlyList<LaborCostOption> TrendOptions { get; }
    public ObservableCollection<LaborCostBreakdownItem> ByStore { get; } = [];
    public ObservableCollection<LaborCostBreakdownItem> ByEmployee { get; } = [];
    public ObservableCollection<LaborCostTrendPoint> Trend { get; } = [];

    public DateTime StartDate { get => _startDate; set => SetProperty(ref _startDate, value); }
    public DateTime EndDate { get => _endDate; set => SetProperty(ref _endDate, value); }
    public LaborCostOption? SelectedStore { get => _selectedStore; set => SetProperty(ref _selectedStore, value); }
    public EmployeeOption? SelectedEmployee { get => _selectedEmployee; set => SetProperty(ref _selectedEmployee, value); }
    public LaborCostOption? SelectedTrend { get => _selectedTrend; set => SetProperty(ref _selectedTrend, value); }
    public bool IsSimpleMode { get => _isSimpleMode; set => SetProperty(ref _isSimpleMode, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }

    public decimal TotalLaborCost => _snapshot?.TotalLaborCost ?? 0m;
    public decimal WagesCost => _snapshot?.WagesCost ?? 0m;
    public decimal EmployerTaxCost => _snapshot?.EmployerTaxCost ?? 0m;
    public decimal BenefitCost => _snapshot?.BenefitCost ?? 0m;
    public decimal OvertimeCost => _snapshot?.OvertimeCost ?? 0m;
    public decimal PtoSickCost => _snapshot?.PtoSickCost ?? 0m;

    /// <summary>"n/a" when the period has no sales entries.</summary>
    public string SalesAmountDisplay => _snapshot?.SalesAmount is decimal sales ? sales.ToString("C", CultureInfo.CurrentCulture) : "n/a";

    /// <summary>Total labor cost over sales, for example 2,500 of 10,000 gives "25.0%"; "n/a" without sales.</summary>
    public string LaborPercentOfSalesDisplay => _snapshot?.SalesAmount is decimal sales && sales > 0m
        ? (TotalLaborCost / sales).ToString("P1", CultureInfo.CurrentCulture)
        : "n/a";

    public ICommand Last30DaysCommand { get; }
    public ICommand Last90DaysCommand { get; }
    public ICommand Last12MonthsCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand ExportCsvCommand { get; }
    public ICommand ExportJsonCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            var employees = await _employeeService.GetAllAsync(_companyId);
            // The "All" entry with a null id always sits first, so index 0 is the unfiltered
            // choice.
            EmployeeOptions.Add(new EmployeeOption(null, "All"));
            foreach (var employee in employees.OrderBy(x => x.FullName, StringComparer.OrdinalIgnoreCase))
                EmployeeOptions.Add(new EmployeeOption(employee.Id, employee.FullName));
            SelectedEmployee = EmployeeOptions[0];

            // Stores are the company default plus every store an employee is assigned to.
            StoreOptions.Add(new LaborCostOption(null, "All"));
            // Blank names are dropped and the rest trimmed. Names that differ only in case
            // collapse to the first spelling seen, so "Main " and "main" become one "Main" entry.
            foreach (var store in employees.Select(x => x.Store).Append(_company?.DefaultStore)
                         .Where(x => !string.IsNullOrWhiteSpace(x))
                         .Select(x => x!.Trim())
                         .Distinct(StringComparer.OrdinalIgnoreCase)
                         .OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                StoreOptions.Add(new LaborCostOption(store, store));
            SelectedStore = StoreOptions[0];
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to load filters: " + ex.Message;
        }

        // Runs even when loading the filters failed. The null selections then give a filter with
        // no store and no employee.
        await RefreshAsync();
    }

    private Task ApplyRangeAsync(DateTime start, LaborTrendGrouping grouping)
    {
        StartDate = start;
        EndDate = DateTime.Today;
        SelectedTrend = TrendOptions.First(x => x.Key == grouping.ToString());
        return RefreshAsync();
    }

    private async Task RefreshAsync()
    {
        try
        {
            // The time of day is dropped from both dates. A missing or unparsable trend key falls
            // back to Monthly.
            var filter = new LaborCostFilter
            {
                StartDate = StartDate.Date,
                EndDate = EndDate.Date,
                StoreId = SelectedStore?.Key,
                EmployeeId = SelectedEmployee?.Id,
                TrendGrouping = Enum.TryParse<LaborTrendGrouping>(SelectedTrend?.Key, out var grouping) ? grouping : LaborTrendGrouping.Monthly
            };
            // If the build throws, the previous snapshot and its tables stay as they were.
            _snapshot = await _analyticsService.BuildSnapshotAsync(_companyId, filter);

            Replace(ByStore, _snapshot.ByStore);
            Replace(ByEmployee, _snapshot.ByEmployee);
            Replace(Trend, _snapshot.Trend);
            // These properties read _snapshot, so each one is raised by name after the snapshot
            // changes.
            foreach (var name in new[] { nameof(TotalLaborCost), nameof(WagesCost), nameof(EmployerTaxCost), nameof(BenefitCost), nameof(OvertimeCost), nameof(PtoSickCost), nameof(SalesAmountDisplay), nameof(LaborPercentOfSalesDisplay) })
                OnPropertyChanged(name);
            CommandManager.InvalidateRequerySuggested();
            StatusMessage = $"Labor cost {TotalLaborCost.ToString("C", CultureInfo.CurrentCulture)} from {filter.StartDate:d} to {filter.EndDate:d}.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to build labor analytics: " + ex.Message;
        }
    }

    /// <summary>
    /// One section per table: totals, then store, employee and trend rows.
    /// </summary>
    private async Task ExportCsvAsync()
    {
        if (_snapshot is null)
            return;

        var sb = new StringBuilder();
        // The column order must match the order of the amounts passed to Row.
        sb.AppendLine("Section,Label,Wages,EmployerTaxes,Benefits,OvertimeCost,PtoSickCost,TotalLaborCost");
        sb.AppendLine(Row("Total", "All", _snapshot.WagesCost, _snapshot.EmployerTaxCost, _snapshot.BenefitCost, _snapshot.OvertimeCost, _snapshot.PtoSickCost, _snapshot.TotalLaborCost));
        foreach (var x in _snapshot.ByStore)
            sb.AppendLine(Row("Store", x.Label, x.Wages, x.EmployerTaxes, x.Benefits, x.OvertimeCost, x.PtoSickCost, x.TotalLaborCost));
        foreach (var x in _snapshot.ByEmployee)
            sb.AppendLine(Row("Employee", x.Label, x.Wages, x.EmployerTaxes, x.Benefits, x.OvertimeCost, x.PtoSickCost, x.TotalLaborCost));
        foreach (var x in _snapshot.Trend)
            sb.AppendLine(Row("Trend", x.BucketLabel, x.Wages, x.EmployerTaxes, x.Benefits, x.OvertimeCost, x.PtoSickCost, x.TotalLaborCost));

        await WriteExportAsync(".csv", sb.ToString());
    }

    private Task ExportJsonAsync() =>
        _snapshot is null ? Task.CompletedTask : WriteExportAsync(".json", JsonSerializer.Serialize(_snapshot, new JsonSerializerOptions { WriteIndented = true }));

    private async Task WriteExportAsync(string extension, string content)
    {
        try
        {
            var folder = ReportOutputPaths.GetDefaultReportsDirectory(CompanyName, EndDate.Year);
            Directory.CreateDirectory(folder);
            // Named by the range, for example "LaborCost_20240101_20240131.csv", in the folder for
            // EndDate's year. Exporting the same range again overwrites that file.
            var path = Path.Combine(folder, ReportOutputPaths.SanitizeFileName($"LaborCost_{StartDate:yyyyMMdd}_{EndDate:yyyyMMdd}{extension}"));
            await File.WriteAllTextAsync(path, content);
            StatusMessage = "Exported to " + path;
        }
        catch (Exception ex)
        {
            StatusMessage = "Export failed: " + ex.Message;
        }
    }

    /// <summary>
    /// A label containing a comma, quote or line break is quoted, with inner quotes doubled: Say
    /// "Hi", you becomes "Say ""Hi"", you". Amounts use invariant "0.00", so 1234.5 is written as
    /// 1234.50, with no separator that could split a column.
    /// </summary>
    private static string Row(string section, string label, params decimal[] amounts)
    {
        var text = label ?? string.Empty;
        if (text.IndexOfAny([',', '"', '\n', '\r']) >= 0)
            text = "\"" + text.Replace("\"", "\"\"") + "\"";
        return string.Join(",", new[] { section, text }.Concat(amounts.Select(a => a.ToString("0.00", CultureInfo.InvariantCulture))));
    }

    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        // Cleared and refilled in place, so the bound collections keep their identity.
        target.Clear();
        foreach (var item in items)
            target.Add(item);
    }
}

/*
 * Drives an e-file analytics dashboard: a view model builds a filter from its bound properties,
 * asks EFileAnalyticsService for a summary, and turns it into counts, bindable lists and chart
 * geometry. Construction starts a load that is not awaited: it fills the filter option lists from
 * an unfiltered summary, then runs a filtered refresh. Each change to a date, filter or grouping
 * property starts another refresh, and a shared version counter lets only the newest refresh write
 * its results. Bar widths, pie slice paths and line points are scaled against the summary's own
 * counts. Two small classes hold relay settings as strings, a list and a time.
 */
using zendeDex.Models;
using zendeDex.Services.EFile;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows.Input;

namespace zendeDex.ViewModels.EFile;

/// <summary>
/// Holds one jurisdiction's relay settings as strings, plus the list of missing setting names and
/// the UTC time of the check.
/// </summary>
public sealed class RelayCredentialSummary
{
    public string Jurisdiction { get; set; } = string.Empty;
    public bool IsConfigured { get; set; }
    public string EfinMasked { get; set; } = string.Empty;
    public string SoftwareIdMasked { get; set; } = string.Empty;
    public string MefUserIdMasked { get; set; } = string.Empty;
    public string SubmitterIdMasked { get; set; } = string.Empty;
    public string BsoUsernameMasked { get; set; } = string.Empty;
    public string NcApiKeyMasked { get; set; } = string.Empty;
    public string NcClientIdMasked { get; set; } = string.Empty;
    public List<string> MissingSettings { get; set; } = [];
    public DateTime LastCheckedUtc { get; set; }
}

/// <summary>
/// Holds the same settings for display, with the missing settings and the check time already turned
/// into strings.
/// </summary>
public sealed class RelaySummaryDisplay
{
    public bool IsConfigured { get; set; }
    public string EfinMasked { get; set; } = string.Empty;
    public string SoftwareIdMasked { get; set; } = string.Empty;
    public string MefUserIdMasked { get; set; } = string.Empty;
    public string SubmitterIdMasked { get; set; } = string.Empty;
    public string BsoUsernameMasked { get; set; } = string.Empty;
    public string NcApiKeyMasked { get; set; } = string.Empty;
    public string NcClientIdMasked { get; set; } = string.Empty;
    public string MissingSettingsDisplay { get; set; } = string.Empty;
    public string LastCheckedDisplay { get; set; } = string.Empty;
}

/// <summary>
/// Filter setters, RefreshAsync and the chart builders share this instance's collections. The
/// collections are cleared and refilled in place, never replaced, so bindings keep their targets.
/// </summary>
public sealed class EFileAnalyticsDashboardViewModel : ViewModelBase
{
    private readonly EFileAnalyticsService _analyticsService;
    private readonly Action<EFileSubmissionRecord>? _openSubmissionDetailAction;

    private DateTime? _startDate;
    private DateTime? _endDate;
    private string _selectedCompany = "All";
    private string _selectedFormType = "All";
    private string _selectedJurisdiction = "All";
    private string _selectedStatus = "All";
    private EFileAnalyticsTimeGrouping _selectedTimeGrouping = EFileAnalyticsTimeGrouping.Day;

    private EFileSubmissionRecord? _selectedSubmission;
    private int _totalSubmissions;
    private int _acceptedCount;
    private int _rejectedCount;
    private int _pendingCount;
    private double _successRatePercent;
    private string _statusMessage = string.Empty;
    private PointCollection _lineChartPoints = new PointCollection();
    /// <summary>
    /// Incremented at the start of each refresh so that a refresh which finishes late can tell it
    /// has been superseded.
    /// </summary>
    private int _refreshVersion;

    public EFileAnalyticsDashboardViewModel(
        EFileAnalyticsService analyticsService,
        Action<EFileSubmissionRecord>? openSubmissionDetailAction = null)
    {
        _analyticsService = analyticsService;
        _openSubmissionDetailAction = openSubmissionDetailAction;

        // Each option list starts with just "All" so the pickers have a value before
        // InitializeAsync replaces their contents.
        CompanyOptions = ["All"];
        FormTypeOptions = ["All"];
        JurisdictionOptions = ["All"];
        StatusOptions = ["All"];
        TimeGroupingOptions = Enum.GetValues<EFileAnalyticsTimeGrouping>().ToList();

        Submissions = [];
        FormTypeBars = [];
        StatusSlices = [];
        TimeSeriesBars = [];
        TopErrorCodes = [];

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        // Can run only while a row is selected; the SelectedSubmission setter asks for this to be
        // checked again.
        OpenSelectedSubmissionCommand = new RelayCommand(OpenSelectedSubmission, () => SelectedSubmission is not null);

        // Not awaited, so the constructor returns at once; InitializeAsync catches its own
        // exceptions and reports them through StatusMessage.
        _ = InitializeAsync();
    }

    public ObservableCollection<string> CompanyOptions { get; }
    public ObservableCollection<string> FormTypeOptions { get; }
    public ObservableCollection<string> JurisdictionOptions { get; }
    public ObservableCollection<string> StatusOptions { get; }
    public IReadOnlyList<EFileAnalyticsTimeGrouping> TimeGroupingOptions { get; }

    public ObservableCollection<EFileSubmissionRecord> Submissions { get; }
    public ObservableCollection<ChartBarItem> FormTypeBars { get; }
    public ObservableCollection<PieSliceItem> StatusSlices { get; }
    public ObservableCollection<ChartBarItem> TimeSeriesBars { get; }
    public ObservableCollection<EFileAnalyticsErrorStat> TopErrorCodes { get; }

    public DateTime? StartDate
    {
        get => _startDate;
        set
        {
            // A refresh starts only when SetProperty reports a change, so setting the same date
            // again does no reload. The same pattern is used in each filter setter below.
            if (SetProperty(ref _startDate, value))
            {
                _ = RefreshAsync();
            }
        }
    }

    public DateTime? EndDate
    {
        get => _endDate;
        set
        {
            if (SetProperty(ref _endDate, value))
            {
                _ = RefreshAsync();
            }
        }
    }

    public string SelectedCompany
    {
        get => _selectedCompany;
        set
        {
            if (SetProperty(ref _selectedCompany, value))
            {
                _ = RefreshAsync();
            }
        }
    }

    public string SelectedFormType
    {
        get => _selectedFormType;
        set
        {
            if (SetProperty(ref _selectedFormType, value))
            {
                _ = RefreshAsync();
            }
        }
    }

    public string SelectedJurisdiction
    {
        get => _selectedJurisdiction;
        set
        {
            if (SetProperty(ref _selectedJurisdiction, value))
            {
                _ = RefreshAsync();
            }
        }
    }

    public string SelectedStatus
    {
        get => _selectedStatus;
        set
        {
            if (SetProperty(ref _selectedStatus, value))
            {
                _ = RefreshAsync();
            }
        }
    }

    public EFileAnalyticsTimeGrouping SelectedTimeGrouping
    {
        get => _selectedTimeGrouping;
        set
        {
            if (SetProperty(ref _selectedTimeGrouping, value))
            {
                _ = RefreshAsync();
            }
        }
    }

    public EFileSubmissionRecord? SelectedSubmission
    {
        get => _selectedSubmission;
        set
        {
            if (SetProperty(ref _selectedSubmission, value))
            {
                // Prompts command sources to query CanExecute again, so the open command enables
                // or disables as the selection changes.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public int TotalSubmissions { get => _totalSubmissions; private set => SetProperty(ref _totalSubmissions, value); }
    public int AcceptedCount { get => _acceptedCount; private set => SetProperty(ref _acceptedCount, value); }
    public int RejectedCount { get => _rejectedCount; private set => SetProperty(ref _rejectedCount, value); }
    public int PendingCount { get => _pendingCount; private set => SetProperty(ref _pendingCount, value); }
    public double SuccessRatePercent { get => _successRatePercent; private set => SetProperty(ref _successRatePercent, value); }
    public PointCollection LineChartPoints { get => _lineChartPoints; private set => SetProperty(ref _lineChartPoints, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }

    public ICommand RefreshCommand { get; }
    public ICommand OpenSelectedSubmissionCommand { get; }

    public void OpenSelectedSubmission()
    {
        // Checked again here because the method is public and can be called without going through
        // the command's guard.
        if (SelectedSubmission is null)
        {
            return;
        }

        if (_openSubmissionDetailAction is null)
        {
            System.Windows.MessageBox.Show("Submission detail navigation is not configured.", "E-File Analytics", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            return;
        }

        // The owner of the view model decides what opening a submission means; this class only
        // passes the selected record on.
        _openSubmissionDetailAction(SelectedSubmission);
    }

    /// <summary>
    /// Prefers error messages: the first two are joined with "; ". If there are none, the first
    /// three error codes are joined with ", ". A JSON literal null counts as an empty list; invalid
    /// JSON or a null string throws, and any exception gives an empty string.
    /// </summary>
    public string GetErrorSummary(EFileSubmissionRecord record)
    {
        try
        {
            var messages = JsonSerializer.Deserialize<List<string>>(record.ErrorMessagesJson) ?? [];
            if (messages.Count > 0)
            {
                return string.Join("; ", messages.Take(2));
            }

            var codes = JsonSerializer.Deserialize<List<string>>(record.ErrorCodesJson) ?? [];
            return string.Join(", ", codes.Take(3));
        }
        catch
        {
            return string.Empty;
        }
    }

    private async Task InitializeAsync()
    {
        try
        {
            // A default filter is used on purpose so the option lists offer every company, form
            // type, jurisdiction and status, not only those left after filtering.
            var initial = await _analyticsService.GetSummaryAsync(new EFileAnalyticsFilter());
            // Options must be filled before RefreshAsync, which sends the current selections,
            // still "All", into the filter.
            PopulateFilterOptions(initial.FilteredSubmissions);
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load e-file analytics: {ex.Message}";
        }
    }

    public async Task RefreshAsync()
    {
        try
        {
            // Selections go to the service as they are, "All" included; how the service reads them
            // is up to the service.
            var filter = new EFileAnalyticsFilter
            {
                StartDateUtc = StartDate,
                EndDateUtc = EndDate,
                Company = SelectedCompany,
                FormType = SelectedFormType,
                Jurisdiction = SelectedJurisdiction,
                Status = SelectedStatus,
                TimeGrouping = SelectedTimeGrouping
            };

            // Several setters may start refreshes one after another. If two overlap, the first
            // sees a higher counter after its await and returns without touching any state, so an
            // older filter's results never replace newer ones.
            var version = ++_refreshVersion;
            var summary = await _analyticsService.GetSummaryAsync(filter);
            if (version != _refreshVersion)
            {
                return;
            }

            TotalSubmissions = summary.TotalSubmissions;
            AcceptedCount = summary.AcceptedCount;
            RejectedCount = summary.RejectedCount;
            PendingCount = summary.PendingCount;
            SuccessRatePercent = summary.SuccessRatePercent;

            // Cleared and refilled item by item, so the bound list gets change notifications for
            // each add.
            Submissions.Clear();
            foreach (var record in summary.FilteredSubmissions)
            {
                Submissions.Add(record);
            }

            BuildFormBars(summary.SubmissionsByFormType);
            BuildStatusPie(summary.AcceptedCount, summary.RejectedCount, summary.PendingCount);
            BuildTimeSeries(summary.SubmissionsOverTime);

            TopErrorCodes.Clear();
            foreach (var error in summary.TopErrorCodes)
            {
                TopErrorCodes.Add(error);
            }

            // Counts the rows actually placed in Submissions, which is the filtered list, not
            // TotalSubmissions.
            StatusMessage = $"Showing {Submissions.Count} submissions.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Unable to load e-file analytics: {ex.Message}";
        }
    }

    private void PopulateFilterOptions(IReadOnlyList<EFileSubmissionRecord> records)
    {
        ReplaceOptions(CompanyOptions, records.Select(x => x.EmployerName));
        ReplaceOptions(FormTypeOptions, records.Select(x => x.FormType));
        ReplaceOptions(JurisdictionOptions, records.Select(x => x.Jurisdiction));
        ReplaceOptions(StatusOptions, records.Select(x => x.Status));
    }

    /// <summary>
    /// "All" is always first. Then come the non-blank values once each, ignoring case (the first
    /// spelling seen is kept), sorted with the default string comparer. For example, "acme", "Acme"
    /// and " " give All, acme.
    /// </summary>
    private static void ReplaceOptions(ObservableCollection<string> target, IEnumerable<string> values)
    {
        target.Clear();
        target.Add("All");
        foreach (var value in values
                     .Where(x => !string.IsNullOrWhiteSpace(x))
                     .Distinct(StringComparer.OrdinalIgnoreCase)
                     .OrderBy(x => x))
        {
            target.Add(value);
        }
    }

    private void BuildFormBars(IReadOnlyList<EFileAnalyticsCountStat> source)
    {
        FormTypeBars.Clear();
        // Math.Max(1, ...) keeps the divisor at least 1 when the source is empty or all counts are
        // zero. Bars scale to 220 units: with counts 8 and 4, widths are 220 and 110.
        var max = Math.Max(1, source.Select(x => x.Count).DefaultIfEmpty(0).Max());
        foreach (var item in source)
        {
            FormTypeBars.Add(new ChartBarItem
            {
                Label = item.Key,
                Count = item.Count,
                Width = 220d * item.Count / max,
                Fill = "#1E88E5"
            });
        }
    }

    /// <summary>
    /// Slices start at -90 degrees; with y growing downward, that point (cos 0, sin -1) is the top
    /// of the circle, and slices run clockwise from there.
    /// </summary>
    private void BuildStatusPie(int accepted, int rejected, int pending)
    {
        StatusSlices.Clear();
        var total = accepted + rejected + pending;
        // With no submissions no slices are built and the method returns early.
        if (total == 0)
        {
            LineChartPoints = [];
            return;
        }

        // Zero-count categories are dropped, so no empty slice path is produced.
        var slices = new[]
        {
            new { Label = "Accepted", Count = accepted, Color = "#2E7D32" },
            new { Label = "Rejected", Count = rejected, Color = "#C62828" },
            new { Label = "Pending", Count = pending, Color = "#F9A825" }
        }.Where(x => x.Count > 0).ToList();

        var start = -90d;
        foreach (var slice in slices)
        {
            // Sweep is the category's share of 360 degrees. With accepted 3, rejected 1, pending
            // 0, the total is 4: accepted sweeps 270 from -90 to 180, and rejected sweeps 90 from
            // 180 to 270.
            var sweep = 360d * slice.Count / total;
            var path = BuildPieSlicePath(70d, 70d, 58d, start, sweep);
            StatusSlices.Add(new PieSliceItem
            {
                Label = slice.Label,
                Count = slice.Count,
                Fill = slice.Color,
                PathData = path
            });
            start += sweep;
        }
    }

    private void BuildTimeSeries(IReadOnlyList<EFileAnalyticsTimeSeriesPoint> source)
    {
        TimeSeriesBars.Clear();
        // Bars scale to 300 units against the largest bucket, with the same floor of 1 as the form
        // bars.
        var max = Math.Max(1, source.Select(x => x.Count).DefaultIfEmpty(0).Max());

        foreach (var item in source)
        {
            TimeSeriesBars.Add(new ChartBarItem
            {
                Label = item.Label,
                Count = item.Count,
                Width = 300d * item.Count / max,
                Fill = "#00ACC1"
            });
        }

        if (source.Count == 0)
        {
            LineChartPoints = [];
            return;
        }

        var points = new PointCollection();
        // The points spread evenly over 420 units: five buckets give a step of 105, so x runs 0,
        // 105, 210, 315, 420. A single bucket uses step 420 but still lands at x 0, because i is
        // 0.
        var step = source.Count == 1 ? 420d : 420d / (source.Count - 1);
        for (var i = 0; i < source.Count; i++)
        {
            var x = i * step;
            // The y axis is flipped to fit the 120-unit chart height: a bucket equal to the
            // maximum plots at y 0 (top), and a zero bucket plots at y 120 (bottom).
            var y = 120d - (120d * source[i].Count / max);
            points.Add(new Microsoft.Maui.Graphics.Point(x, y));
        }

        LineChartPoints = points;
    }

    /// <summary>
    /// Returns path markup for a wedge of radius r around (cx, cy), from startDeg clockwise through
    /// sweepDeg degrees.
    /// </summary>
    private static string BuildPieSlicePath(double cx, double cy, double r, double startDeg, double sweepDeg)
    {
        if (sweepDeg >= 360d)
        {
            // A full circle is drawn as two half arcs, because one arc whose start and end points
            // are the same draws nothing. This case arises when only one category has submissions.
            return $"M {cx - r},{cy} A {r},{r} 0 1 1 {cx + r},{cy} A {r},{r} 0 1 1 {cx - r},{cy} Z";
        }

        var endDeg = startDeg + sweepDeg;
        var startRad = Math.PI * startDeg / 180d;
        var endRad = Math.PI * endDeg / 180d;

        var x1 = cx + (r * Math.Cos(startRad));
        var y1 = cy + (r * Math.Sin(startRad));
        var x2 = cx + (r * Math.Cos(endRad));
        var y2 = cy + (r * Math.Sin(endRad));
        // The large-arc flag chooses the longer of the two possible arcs; any sweep over 180, such
        // as 270, needs it set to 1.
        var largeArc = sweepDeg > 180d ? 1 : 0;

        // Moves to the centre, draws a line to the start point, draws the arc clockwise (sweep
        // flag 1) to the end point, and closes the path back to the centre.
        return $"M {cx},{cy} L {x1},{y1} A {r},{r} 0 {largeArc} 1 {x2},{y2} Z";
    }

    /// <summary>
    /// One bar in either bar chart; Width is already scaled in chart units by the builder that
    /// creates it.
    /// </summary>
    public sealed class ChartBarItem
    {
        public string Label { get; set; } = string.Empty;
        public int Count { get; set; }
        public double Width { get; set; }
        public string Fill { get; set; } = "#1E88E5";
    }

    /// <summary>
    /// One pie wedge; PathData holds the markup made by BuildPieSlicePath for a 140-unit box
    /// centred at (70, 70).
    /// </summary>
    public sealed class PieSliceItem
    {
        public string Label { get; set; } = string.Empty;
        public int Count { get; set; }
        public string Fill { get; set; } = "#1E88E5";
        public string PathData { get; set; } = string.Empty;
    }
}

/*
 * Loads one company's compliance score for today from the scoring service and turns it into
 * bindable display state: the score, risk level, trend, a factor list, and text sections. Each
 * text section is built by matching factor descriptions against keywords, case-insensitively. The
 * constructor starts the first load, and RefreshCommand reloads later. The other classes are plain
 * property holders for calendar days, e-file counts and filing, payment and alert details.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models.Compliance;
using zendeDex.Services.Compliance;

namespace zendeDex.ViewModels.Compliance;

public sealed class ComplianceReportViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IComplianceScoringService _scoringService;
    private int _score;
    private ComplianceRiskLevel _riskLevel = ComplianceRiskLevel.Medium;
    private ComplianceTrend _trend = ComplianceTrend.Stable;
    private string _recommendations = string.Empty;
    private string _federalBreakdown = string.Empty;
    private string _stateBreakdown = string.Empty;
    private string _paymentIssues = string.Empty;
    private string _filingIssues = string.Empty;
    private string _nextDayTriggers = string.Empty;
    private string _outstandingLiabilities = string.Empty;
    private string _statusMessage = string.Empty;
    private bool _isBusy;

    public ComplianceReportViewModel(Guid companyId, IComplianceScoringService scoringService)
    {
        _companyId = companyId;
        _scoringService = scoringService;
        Factors = [];
        // The command is disabled while a load is running, so two refreshes from the command
        // cannot overlap.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync, _ => !IsBusy);
        // The first load starts without being awaited. RefreshAsync catches failures from the
        // scoring call itself and reports them through StatusMessage.
        _ = RefreshAsync();
    }

    public int Score { get => _score; private set => SetProperty(ref _score, value); }
    public ComplianceRiskLevel RiskLevel { get => _riskLevel; private set => SetProperty(ref _riskLevel, value); }
    public ComplianceTrend Trend { get => _trend; private set => SetProperty(ref _trend, value); }
    public ObservableCollection<ComplianceFactor> Factors { get; }
    public string Recommendations { get => _recommendations; private set => SetProperty(ref _recommendations, value); }
    public string FederalBreakdown { get => _federalBreakdown; private set => SetProperty(ref _federalBreakdown, value); }
    public string StateBreakdown { get => _stateBreakdown; private set => SetProperty(ref _stateBreakdown, value); }
    public string PaymentIssues { get => _paymentIssues; private set => SetProperty(ref _paymentIssues, value); }
    public string FilingIssues { get => _filingIssues; private set => SetProperty(ref _filingIssues, value); }
    public string NextDayTriggers { get => _nextDayTriggers; private set => SetProperty(ref _nextDayTriggers, value); }
    public string OutstandingLiabilities { get => _outstandingLiabilities; private set => SetProperty(ref _outstandingLiabilities, value); }
    public string StatusMessage { get => _statusMessage; private set => SetProperty(ref _statusMessage, value); }
    /// <summary>
    /// The setter only calls InvalidateRequerySuggested when the value actually changes. This makes
    /// WPF re-check the command's CanExecute, so the refresh button enables and disables with the
    /// load.
    /// </summary>
    public bool IsBusy { get => _isBusy; private set { if (SetProperty(ref _isBusy, value)) CommandManager.InvalidateRequerySuggested(); } }
    public ICommand RefreshCommand { get; }

    private async Task RefreshAsync()
    {
        IsBusy = true;
        // Clearing the message first removes any error from an earlier failed attempt while the
        // new one runs.
        StatusMessage = string.Empty;
        try
        {
            var score = await _scoringService.CalculateComplianceScoreAsync(_companyId, DateTime.Today);
            Score = score.Score;
            RiskLevel = score.RiskLevel;
            Trend = score.Trend;
            // The collection is cleared and refilled in place, so bound views keep the same
            // instance. Sorting is ascending by WeightImpact, so the most negative factors come
            // first.
            Factors.Clear();
            foreach (var item in score.Factors.OrderBy(x => x.WeightImpact)) Factors.Add(item);
            Recommendations = BuildRecommendations(score);
            // A factor matches a section if its description contains any of the keywords, so one
            // factor can appear in several sections. For example, an overdue federal payment
            // appears under federal, payment and outstanding.
            FederalBreakdown = BuildSection(score, "federal", "941", "940");
            StateBreakdown = BuildSection(score, "state", "SUTA", "withholding");
            PaymentIssues = BuildSection(score, "payment");
            FilingIssues = BuildSection(score, "filing", "W-2", "1099", "year-end");
            NextDayTriggers = BuildSection(score, "next-day");
            OutstandingLiabilities = BuildSection(score, "overdue", "outstanding");
            StatusMessage = $"Calculated at {score.LastCalculated:g}";
        }
        catch (Exception ex)
        {
            // On failure the previous score, factors and sections are left as they were; only the
            // message changes.
            StatusMessage = $"Could not calculate report: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private static string BuildRecommendations(ComplianceScore score)
    {
        var tips = new List<string>();
        // Each check adds at most one tip, however many factors match.
        if (score.Factors.Any(f => f.Description.Contains("overdue", StringComparison.OrdinalIgnoreCase)))
            tips.Add("Resolve overdue liabilities first and schedule immediate payments.");
        if (score.Factors.Any(f => f.Description.Contains("failed", StringComparison.OrdinalIgnoreCase) || f.Description.Contains("rejected", StringComparison.OrdinalIgnoreCase)))
            tips.Add("Review failed/rejected payments and filings; correct credentials or filing payloads.");
        // Matching ignores case, so descriptions written as "next-day" also trigger this tip.
        if (score.Factors.Any(f => f.Description.Contains("Next-day", StringComparison.OrdinalIgnoreCase)))
            tips.Add("Prioritize federal next-day deposit triggers on the next business day.");
        // Ensures tips[0] below always exists.
        if (tips.Count == 0) tips.Add("Maintain current cadence and continue timely deposits/filings.");
        // The first tip gets its bullet directly, and the separator adds a bullet to each later
        // tip. Two tips A and B produce "• A\n• B".
        return string.Join("\n• ", new[] { $"• {tips[0]}" }.Concat(tips.Skip(1).Select(t => t)));
    }

    private static string BuildSection(ComplianceScore score, params string[] keywords)
    {
        var matched = score.Factors
            .Where(f => keywords.Any(k => f.Description.Contains(k, StringComparison.OrdinalIgnoreCase)))
            .Select(f => $"• {f.Description} ({f.WeightImpact:+#;-#;0})")
            .ToList();
        // An empty match gives a fixed message instead of an empty string.
        return matched.Count == 0 ? "No notable issues detected." : string.Join("\n", matched);
    }
}

/// <summary>
/// Holds the state for one cell of a compliance calendar. The badge colours default to hex colour
/// strings, and IsPlaceholder marks a cell that is not a real day.
/// </summary>
public sealed class ComplianceCalendarDayItem
{
    public DateTime Date { get; set; }
    public int Day { get; set; }
    public bool IsPlaceholder { get; set; }
    public int DeadlineCount { get; set; }
    public int PaymentCount { get; set; }
    public string BadgeBackground { get; set; } = "#F9FAFB";
    public string BadgeForeground { get; set; } = "#374151";
    public string BadgeLabel { get; set; } = string.Empty;
}

/// <summary>
/// Holds accepted, rejected and pending counts for one form type.
/// </summary>
public sealed class EFileStatusSummaryItem
{
    public string FormType { get; set; } = string.Empty;
    public int Accepted { get; set; }
    public int Rejected { get; set; }
    public int Pending { get; set; }
}

/// <summary>
/// Holds the raw XML texts and messages shown for one filing.
/// </summary>
public sealed class FilingDetailModel
{
    public string Title { get; set; } = string.Empty;
    public string FilingXml { get; set; } = string.Empty;
    public string EnvelopeXml { get; set; } = string.Empty;
    public string AcknowledgmentXml { get; set; } = string.Empty;
    public string ErrorMessages { get; set; } = string.Empty;
    public string CorrectionOptions { get; set; } = string.Empty;
}

/// <summary>
/// Holds the payment fields shown in a payment detail view.
/// </summary>
public sealed class PaymentDetailModel
{
    public string Title { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public string Status { get; set; } = string.Empty;
    public DateTime DueDate { get; set; }
    public string Method { get; set; } = string.Empty;
    public string TaxPeriod { get; set; } = string.Empty;
    public string ConfirmationNumber { get; set; } = string.Empty;
    public string PaymentHistory { get; set; } = string.Empty;
}

/// <summary>
/// Holds an alert's display fields. DueDate is nullable because an alert may have no due date.
/// </summary>
public sealed class AlertDetailModel
{
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string Severity { get; set; } = string.Empty;
    public DateTime? DueDate { get; set; }
    public string Jurisdiction { get; set; } = string.Empty;
    public string SuggestedAction { get; set; } = string.Empty;
}

/*
 * Shows a company's compliance score for today in a dashboard widget, with its risk level, trend
 * arrow and three factors. The constructor starts a first refresh at once, and RefreshCommand
 * repeats it. IsBusy keeps refreshes from overlapping. Results and errors both end up in bound
 * properties: the score values on success, and StatusMessage in either case.
 */
using zendeDex.Models.Compliance;
using zendeDex.Services.Compliance;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace zendeDex.ViewModels.Dashboard
{
    public sealed class ComplianceWidgetViewModel : ViewModelBase
    {
        private readonly Guid _companyId;
        private readonly IComplianceScoringService _scoringService;
        private readonly Action _openFullReport;

        private int _score;
        /// <summary>
        /// Medium and Stable are the values shown until the first refresh completes.
        /// </summary>
        private ComplianceRiskLevel _riskLevel = ComplianceRiskLevel.Medium;
        private ComplianceTrend _trend = ComplianceTrend.Stable;
        private bool _isBusy;
        private string _statusMessage = string.Empty;

        public ComplianceWidgetViewModel(
            Guid companyId,
            IComplianceScoringService scoringService,
            Action openFullReport)
        {
            _companyId = companyId;
            _scoringService = scoringService;
            _openFullReport = openFullReport;

            TopFactors = new ObservableCollection<ComplianceFactor>();
            // The command can run only while no refresh is in progress.
            RefreshCommand = new AsyncRelayCommand(RefreshAsync, _ => !IsBusy);
            OpenFullReportCommand = new RelayCommand(() => _openFullReport());
        
            // Scoring failures are caught inside RefreshAsync, so the discarded task does not
            // carry them.
            _ = RefreshAsync();
        }

        public int Score
        {
            get => _score;
            private set => SetProperty(ref _score, value);
        }

        public ComplianceRiskLevel RiskLevel
        {
            get => _riskLevel;
            private set => SetProperty(ref _riskLevel, value);
        }

        public ComplianceTrend Trend
        {
            get => _trend;
            private set => SetProperty(ref _trend, value);
        }

        public ObservableCollection<ComplianceFactor> TopFactors { get; }

        /// <summary>
        /// This is computed from Trend and has no setter to raise a change, so RefreshAsync raises
        /// it by hand.
        /// </summary>
        public string TrendGlyph => ComplianceUiSymbols.TrendArrow(Trend);

        public string StatusMessage
        {
            get => _statusMessage;
            private set => SetProperty(ref _statusMessage, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                if (SetProperty(ref _isBusy, value))
                    CommandManager.InvalidateRequerySuggested();
            }
        }

        public ICommand RefreshCommand { get; }
        public ICommand OpenFullReportCommand { get; }

        private async Task RefreshAsync()
        {
            IsBusy = true;
            // This clears the previous result or error so it does not stay on screen during the
            // reload.
            StatusMessage = string.Empty;

            try
            {
                var score = await _scoringService.CalculateComplianceScoreAsync(_companyId, DateTime.Today);
                Score = score.Score;
                RiskLevel = score.RiskLevel;
                Trend = score.Trend;
                OnPropertyChanged(nameof(TrendGlyph));

                TopFactors.Clear();
                // The order is ascending, so the lowest WeightImpact values are kept. For impacts
                // 5, -2, 8 and 1, the list is -2, 1, 5.
                foreach (var factor in score.Factors
                             .OrderBy(f => f.WeightImpact)
                             .Take(3))
                {
                    TopFactors.Add(factor);
                }

                StatusMessage = $"Last updated {score.LastCalculated:g}";
            }
            catch (Exception ex)
            {
                // If the scoring call throws, the earlier Score, RiskLevel, Trend and factors stay
                // as they were.
                StatusMessage = "Unable to calculate compliance score: " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}

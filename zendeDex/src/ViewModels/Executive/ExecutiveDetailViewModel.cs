/*
 * Backs a detail view of executive dashboard rows. The constructor builds three bindable lists
 * from the rows once: the rows newest first, plus totals per source and per store. The lists are
 * filled only here and never refreshed. The three export commands pass the unsorted original rows
 * to the export service and report the returned path through StatusMessage. The close command just
 * invokes the delegate the caller supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Services.Executive;

namespace zendeDex.ViewModels.Executive
{
    public sealed class ExecutiveDetailViewModel : ViewModelBase
    {
        private readonly ExecutiveExportService _exportService;
        private readonly Action _close;
        private readonly string _companyName;
        private readonly DateTime _startDate;
        private readonly DateTime _endDate;
        private readonly ExecutiveDashboardData _dashboardData;
        private readonly IReadOnlyList<ExecutiveDetailRow> _rows;
        private string _statusMessage = "Ready";

        public ExecutiveDetailViewModel(
            string companyName,
            DateTime startDate,
            DateTime endDate,
            ExecutiveDashboardData dashboardData,
            IReadOnlyList<ExecutiveDetailRow> rows,
            ExecutiveExportService exportService,
            Action close)
        {
            _companyName = companyName;
            _startDate = startDate;
            _endDate = endDate;
            _dashboardData = dashboardData;
            _rows = rows;
            _exportService = exportService;
            _close = close;

            // Sorting happens only for display; the exports below use _rows in its original order.
            DetailRows = new System.Collections.ObjectModel.ObservableCollection<ExecutiveDetailRow>(_rows.OrderByDescending(x => x.Date));

            SourceBreakdown = new System.Collections.ObjectModel.ObservableCollection<ExecutiveSourceBreakdown>(
                _rows
                    .GroupBy(x => x.Source)
                    .Select(g => new ExecutiveSourceBreakdown
                    {
                        Source = g.Key,
                        TotalAmount = Math.Round(g.Sum(x => x.Amount), 2, MidpointRounding.AwayFromZero),
                        RowCount = g.Count()
                    })
                    .OrderByDescending(x => Math.Abs(x.TotalAmount)));

            StoreBreakdown = new System.Collections.ObjectModel.ObservableCollection<ExecutiveStoreBreakdown>(
                _rows
                    .GroupBy(x => string.IsNullOrWhiteSpace(x.Store) ? "Main" : x.Store)
                    .Select(g => new ExecutiveStoreBreakdown
                    {
                        Store = g.Key,
                        TotalAmount = Math.Round(g.Sum(x => x.Amount), 2, MidpointRounding.AwayFromZero),
                        RowCount = g.Count()
                    })
                    .OrderByDescending(x => Math.Abs(x.TotalAmount)));

            CloseCommand = new RelayCommand(() => _close());
            // The three export commands share one pattern: await the service, then write the
            // returned file path to StatusMessage.
            ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
            ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);
            ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
        }

        public System.Collections.ObjectModel.ObservableCollection<ExecutiveDetailRow> DetailRows { get; }

        public System.Collections.ObjectModel.ObservableCollection<ExecutiveSourceBreakdown> SourceBreakdown { get; }

        public System.Collections.ObjectModel.ObservableCollection<ExecutiveStoreBreakdown> StoreBreakdown { get; }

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
            var path = await _exportService.ExportCsvAsync(_rows, "ExecutiveDashboard_Detail").ConfigureAwait(true);
            StatusMessage = $"CSV exported: {path}";
        }

        private async Task ExportExcelAsync()
        {
            var path = await _exportService.ExportExcelAsync(_rows, "ExecutiveDashboard_Detail").ConfigureAwait(true);
            StatusMessage = $"Excel exported: {path}";
        }

        /// <summary>
        /// If the export throws, the StatusMessage assignment is skipped and the previous message
        /// stays on screen.
        /// </summary>
        private async Task ExportPdfAsync()
        {
            // PDF is the only export that also gets the company name, date range and dashboard
            // summary; CSV and Excel receive just the rows and the file-name base.
            var path = await _exportService
                .ExportPdfAsync(_companyName, _startDate, _endDate, _dashboardData, _rows, "ExecutiveDashboard_Detail")
                .ConfigureAwait(true);
            StatusMessage = $"PDF exported: {path}";
        }
    }

    /// <summary>
    /// A plain result type for one source group, with no change notification. The constructor
    /// creates these and nothing in the view model modifies them afterwards.
    /// </summary>
    public sealed class ExecutiveSourceBreakdown
    {
        public string Source { get; set; } = string.Empty;

        public decimal TotalAmount { get; set; }

        public int RowCount { get; set; }
    }

    public sealed class ExecutiveStoreBreakdown
    {
        public string Store { get; set; } = string.Empty;

        public decimal TotalAmount { get; set; }

        public int RowCount { get; set; }
    }
}

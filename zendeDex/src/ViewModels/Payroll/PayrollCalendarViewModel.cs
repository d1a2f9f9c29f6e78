/*
 * Drives a payroll calendar grid in month layout (42 cells) or week layout (7 cells). Each day
 * gets a badge derived from payroll batches and liabilities, and picking a day opens a detail
 * popup. Navigation commands and filter toggles update the displayed range or flags and then call
 * LoadMonthAsync, which fetches data and rebuilds Days on the main thread. Selecting a day
 * refetches data and calls RebuildDayDetail, which fills the popup and stores the selected date
 * and pay period in private fields. Because those fields survive reloads, highlights are reapplied
 * to each new grid. ContinuePayroll passes the draft batch's dates to shell navigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models.Liabilities;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Payroll;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Layouts;

namespace zendeDex.ViewModels.Payroll;

public sealed class PayrollCalendarViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IPayrollBatchService _payrollBatchService;
    private readonly IPayrollLiabilityService _payrollLiabilityService;
    private readonly ICompanyShellNavigation _shell;

    /// <summary>
    /// Starts at the first of the current month. The week start is the Sunday on or before today,
    /// because DayOfWeek numbers Sunday as 0: on a Wednesday (3) it subtracts three days.
    /// </summary>
    private DateTime _displayMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime _displayWeekStart = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
    private bool _isWeekView;
    private bool _showSavedDrafts = true;
    private bool _showFinalized = true;
    private bool _showLiabilityDue = true;
    private bool _showOverdue = true;
    /// <summary>
    /// These three fields hold the last selection, are read by every grid rebuild, and are written
    /// only by RebuildDayDetail.
    /// </summary>
    private DateTime? _selectedDate;
    private DateTime? _selectedPeriodStart;
    private DateTime? _selectedPeriodEnd;
    private PayrollCalendarDayDetail? _selectedDayDetail;
    private bool _isDetailPopupOpen;
    private PayrollBatch? _selectedDayDraftBatch;
    private string _statusMessage = "Loading payroll calendar...";
    private double _detailScrollOffset;
    /// <summary>
    /// Incremented on every detail rebuild, so bound views see a change even when the scroll offset
    /// itself stays the same.
    /// </summary>
    private int _detailScrollRestoreVersion;

    public PayrollCalendarViewModel(
        Guid companyId,
        IPayrollBatchService payrollBatchService,
        IPayrollLiabilityService payrollLiabilityService,
        ICompanyShellNavigation shell)
    {
        _companyId = companyId;
        _payrollBatchService = payrollBatchService;
        _payrollLiabilityService = payrollLiabilityService;
        _shell = shell;

        Days = [];

        PrevMonthCommand = new AsyncRelayCommand(async () => await MoveMonthAsync(-1));
        NextMonthCommand = new AsyncRelayCommand(async () => await MoveMonthAsync(1));
        GoToTodayCommand = new AsyncRelayCommand(GoToTodayAsync);
        RefreshCommand = new AsyncRelayCommand(LoadMonthAsync);
        SetMonthViewCommand = new AsyncRelayCommand(SetMonthViewAsync);
        SetWeekViewCommand = new AsyncRelayCommand(SetWeekViewAsync);
        SelectDayCommand = new RelayCommand(param => SelectDay(param as PayrollCalendarDayItem));
        ClosePopupCommand = new RelayCommand(ClosePopup);
        // The enabled state depends on RebuildDayDetail having found a draft batch for the
        // selected day.
        ContinuePayrollCommand = new RelayCommand(ContinuePayroll, () => SelectedDayDraftBatch is not null);

        // Queues the first load instead of running it inside the constructor. The task is
        // discarded, so failures show only through StatusMessage.
        MainThread.BeginInvokeOnMainThread(() => _ = LoadMonthAsync());
    }

    public ObservableCollection<PayrollCalendarDayItem> Days { get; }

    public DateTime DisplayMonth
    {
        get => _displayMonth;
        private set
        {
            if (!SetProperty(ref _displayMonth, value))
                return;

            OnPropertyChanged(nameof(DisplayMonthLabel));
        }
    }

    public string DisplayMonthLabel => DisplayMonth.ToString("MMMM yyyy");

    public string DisplayRangeLabel => IsWeekView
        ? $"Week of {DisplayWeekStart:MMM d, yyyy}"
        : DisplayMonthLabel;

    public DateTime DisplayWeekStart
    {
        get => _displayWeekStart;
        private set
        {
            // Stores only the date part, so any time of day passed in is dropped before
            // comparison.
            if (!SetProperty(ref _displayWeekStart, value.Date))
                return;

            OnPropertyChanged(nameof(DisplayRangeLabel));
        }
    }

    public bool IsWeekView
    {
        get => _isWeekView;
        private set
        {
            if (!SetProperty(ref _isWeekView, value))
                return;

            OnPropertyChanged(nameof(IsMonthView));
            OnPropertyChanged(nameof(DisplayRangeLabel));
        }
    }

    public bool IsMonthView => !IsWeekView;

    public bool ShowSavedDrafts
    {
        get => _showSavedDrafts;
        set
        {
            if (!SetProperty(ref _showSavedDrafts, value))
                return;

            // Every toggle of a filter reruns the whole load so badges are recomputed. The task is
            // not awaited, and errors surface only in StatusMessage.
            _ = LoadMonthAsync();
        }
    }

    public bool ShowFinalized
    {
        get => _showFinalized;
        set
        {
            if (!SetProperty(ref _showFinalized, value))
                return;

            _ = LoadMonthAsync();
        }
    }

    public bool ShowLiabilityDue
    {
        get => _showLiabilityDue;
        set
        {
            if (!SetProperty(ref _showLiabilityDue, value))
                return;

            _ = LoadMonthAsync();
        }
    }

    public bool ShowOverdue
    {
        get => _showOverdue;
        set
        {
            if (!SetProperty(ref _showOverdue, value))
                return;

            _ = LoadMonthAsync();
        }
    }

    public PayrollCalendarDayDetail? SelectedDayDetail
    {
        get => _selectedDayDetail;
        private set => SetProperty(ref _selectedDayDetail, value);
    }

    public bool IsDetailPopupOpen
    {
        get => _isDetailPopupOpen;
        private set => SetProperty(ref _isDetailPopupOpen, value);
    }

    public PayrollBatch? SelectedDayDraftBatch
    {
        get => _selectedDayDraftBatch;
        private set
        {
            if (!SetProperty(ref _selectedDayDraftBatch, value))
                return;

            // ContinuePayrollCommand's CanExecute reads this property, so the command is asked to
            // re-query whenever the draft batch changes.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public double DetailScrollOffset
    {
        get => _detailScrollOffset;
        // Negative offsets are clamped to 0.
        set => SetProperty(ref _detailScrollOffset, Math.Max(0, value));
    }

    public int DetailScrollRestoreVersion
    {
        get => _detailScrollRestoreVersion;
        private set => SetProperty(ref _detailScrollRestoreVersion, value);
    }

    public ICommand PrevMonthCommand { get; }
    public ICommand NextMonthCommand { get; }
    public ICommand GoToTodayCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand SetMonthViewCommand { get; }
    public ICommand SetWeekViewCommand { get; }
    public ICommand SelectDayCommand { get; }
    public ICommand ClosePopupCommand { get; }
    public ICommand ContinuePayrollCommand { get; }

    /// <summary>
    /// In week view, each delta moves the grid seven days. In month view it moves whole months and
    /// resets the week start to the Sunday on or before the new first day: if the 1st is a Thursday
    /// (4), that is the Sunday four days earlier.
    /// </summary>
    private async Task MoveMonthAsync(int delta)
    {
        if (IsWeekView)
        {
            DisplayWeekStart = DisplayWeekStart.AddDays(delta * 7);
        }
        else
        {
            DisplayMonth = DisplayMonth.AddMonths(delta);
            DisplayWeekStart = new DateTime(DisplayMonth.Year, DisplayMonth.Month, 1)
                .AddDays(-(int)new DateTime(DisplayMonth.Year, DisplayMonth.Month, 1).DayOfWeek);
        }

        await LoadMonthAsync();
    }

    private async Task GoToTodayAsync()
    {
        DisplayMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        DisplayWeekStart = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
        await LoadMonthAsync();
    }

    /// <summary>
    /// Switching to month view always jumps to the current month, not to the month of the week that
    /// was showing.
    /// </summary>
    private async Task SetMonthViewAsync()
    {
        IsWeekView = false;
        DisplayMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        await LoadMonthAsync();
    }

    private async Task SetWeekViewAsync()
    {
        IsWeekView = true;
        DisplayWeekStart = DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek);
        await LoadMonthAsync();
    }

    private async Task LoadMonthAsync()
    {
        // Hands control back to the caller before any fetching, so a setter or the constructor's
        // queued call returns first.
        await Task.Yield();

        try
        {
            var firstDay = new DateTime(DisplayMonth.Year, DisplayMonth.Month, 1);
            // The month grid starts on the Sunday on or before the 1st and spans six full weeks,
            // which covers any month. gridEnd is inclusive: start plus 41 days, or plus 6 in week
            // view.
            var gridStart = IsWeekView ? DisplayWeekStart : firstDay.AddDays(-(int)firstDay.DayOfWeek);
            var totalCells = IsWeekView ? 7 : 42;
            var gridEnd = gridStart.AddDays(totalCells - 1);

            // Batches are fetched for the whole company without a date filter. Liabilities are
            // limited to the grid range. Both are filtered per day inside the loop.
            var batches = await _payrollBatchService.GetBatchesAsync(_companyId).ConfigureAwait(false);
            var liabilities = await _payrollLiabilityService
                .GetLiabilitiesAsync(_companyId, new DateRange(gridStart, gridEnd))
                .ConfigureAwait(false);

            // Rebuild UI on main thread only.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Days.Clear();

                for (var i = 0; i < totalCells; i++)
                {
                    var day = gridStart.AddDays(i).Date;

                    // A batch belongs to a day if the day is its pay date or falls inside its pay
                    // period. The list is ordered newest first by CreatedAt.
                    var dayBatches = batches
                        .Where(x => x.PayDate.Date == day || (day >= x.PayPeriodStart.Date && day <= x.PayPeriodEnd.Date))
                        .OrderByDescending(x => x.CreatedAt)
                        .ToList();

                    var dayLiabilities = liabilities
                        .Where(x => x.DueDate.Date == day)
                        .ToList();

                    var badge = ResolveBadge(dayBatches, dayLiabilities, ShowSavedDrafts, ShowFinalized, ShowLiabilityDue, ShowOverdue);
                    var isSelectedDate = _selectedDate.HasValue && day == _selectedDate.Value.Date;
                    var isInSelectedPeriod = _selectedPeriodStart.HasValue
                        && _selectedPeriodEnd.HasValue
                        && day >= _selectedPeriodStart.Value.Date
                        && day <= _selectedPeriodEnd.Value.Date;

                    // Selection flags are computed here from the stored fields, so the new items
                    // start out already highlighted.
                    Days.Add(new PayrollCalendarDayItem
                    {
                        Date = day,
                        IsCurrentMonth = day.Month == DisplayMonth.Month,
                        IsToday = day == DateTime.Today,
                        BadgeText = badge.Text,
                        BadgeBackground = badge.Background,
                        BadgeForeground = badge.Foreground,
                        IsSelectedDate = isSelectedDate,
                        IsInSelectedPeriod = isInSelectedPeriod
                    });
                }

                ApplySelectionHighlights();
                StatusMessage = IsWeekView
                    ? $"Loaded payroll week: {DisplayRangeLabel}."
                    : $"Loaded payroll calendar for {DisplayMonthLabel}.";

                // An open popup is rebuilt from the freshly loaded lists. Its liabilities then
                // come only from the grid range, not from the ±14-day window used by
                // SelectDayAsync.
                if (SelectedDayDetail is not null && IsDetailPopupOpen)
                    RebuildDayDetail(SelectedDayDetail.Date, batches, liabilities);
            }).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The error message is set on the main thread, matching the successful path.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                StatusMessage = $"Could not load payroll calendar: {ex.Message}";
            }).ConfigureAwait(false);
        }
    }

    private void SelectDay(PayrollCalendarDayItem? day)
    {
        if (day is null)
            return;

        // Not awaited; SelectDayAsync catches its own exceptions and reports them through
        // StatusMessage.
        _ = SelectDayAsync(day.Date);
    }

    private async Task SelectDayAsync(DateTime date)
    {
        try
        {
            var allBatches = await _payrollBatchService.GetBatchesAsync(_companyId);
            var range = new DateRange(date.AddDays(-14), date.AddDays(14));
            // Fetches liabilities 14 days either side of the date, but RebuildDayDetail keeps only
            // those due exactly on it.
            var allLiabilities = await _payrollLiabilityService.GetLiabilitiesAsync(_companyId, range);

            RebuildDayDetail(date.Date, allBatches, allLiabilities);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Could not load payroll calendar: {ex.Message}";
        }
    }

    /// <summary>
    /// Filters the given lists to the date, builds the popup rows and totals, picks a draft batch
    /// and the pay period to highlight, and then opens the popup. It runs on whatever context its
    /// caller is on.
    /// </summary>
    private void RebuildDayDetail(
        DateTime date,
        IReadOnlyList<PayrollBatch> batches,
        IReadOnlyList<PayrollLiabilitySummary> liabilities)
    {
        var dayBatches = batches
            .Where(x => x.PayDate.Date == date || (date >= x.PayPeriodStart.Date && date <= x.PayPeriodEnd.Date))
            .OrderByDescending(x => x.CreatedAt)
            .ToList();

        var dayLiabilities = liabilities
            .Where(x => x.DueDate.Date == date)
            .OrderBy(x => x.JurisdictionCode)
            .ThenBy(x => x.LiabilityType)
            .ToList();

        // Unpaid equals due minus paid minus scheduled, floored at zero: 500 due, 200 paid and 400
        // scheduled gives -100, which becomes 0.
        var unpaidLiabilityTotal = dayLiabilities.Sum(x => Math.Max(0m, x.AmountDue - x.AmountPaid - x.AmountScheduled));

        var batchRows = dayBatches
            .Select(x => new PayrollBatchDetailRow(
                x.Status.ToString(),
                $"{x.PayPeriodStart:d} - {x.PayPeriodEnd:d}",
                x.PayDate.ToString("d"),
                x.TotalGross,
                x.TotalTaxes,
                x.TotalNet))
            .ToList();

        var liabilityRows = dayLiabilities
            .Select(x =>
            {
                var unpaid = Math.Max(0m, x.AmountDue - x.AmountPaid - x.AmountScheduled);
                return new PayrollLiabilityDetailRow(
                    x.JurisdictionCode,
                    x.LiabilityType.ToString(),
                    x.DueDate.ToString("d"),
                    unpaid,
                    x.Status.ToString());
            })
            .ToList();

        SelectedDayDetail = new PayrollCalendarDayDetail(
            date,
            dayBatches.Count,
            dayLiabilities.Count,
            unpaidLiabilityTotal,
            batchRows,
            liabilityRows);

        // Because dayBatches is ordered newest first, this picks the most recently created draft
        // for the day, or null.
        SelectedDayDraftBatch = dayBatches.FirstOrDefault(x => x.Status == PayrollBatchStatus.Draft);

        _selectedDate = date.Date;
        // Prefers the newest batch whose pay period covers the date. Otherwise it falls back to
        // the newest batch that matched only by pay date, so the highlighted period can lie
        // entirely away from the clicked day.
        var selectedBatch = dayBatches.FirstOrDefault(x => date >= x.PayPeriodStart.Date && date <= x.PayPeriodEnd.Date)
            ?? dayBatches.FirstOrDefault();

        _selectedPeriodStart = selectedBatch?.PayPeriodStart.Date;
        _selectedPeriodEnd = selectedBatch?.PayPeriodEnd.Date;
        ApplySelectionHighlights();
        // Bumped before the popup opens, so the view sees the new version together with the fresh
        // detail.
        DetailScrollRestoreVersion++;
        IsDetailPopupOpen = true;
    }

    private void ContinuePayroll()
    {
        var batch = SelectedDayDraftBatch;
        if (batch is null)
            return;

        // Navigates with the draft's period and pay date, then closes the popup.
        _shell.ShowRunPayroll(batch.PayPeriodStart.Date, batch.PayPeriodEnd.Date, batch.PayDate.Date);
        IsDetailPopupOpen = false;
    }

    private void ClosePopup()
    {
        IsDetailPopupOpen = false;
    }

    /// <summary>
    /// Updates the existing day items in place instead of recreating them, so selection changes
    /// need no reload.
    /// </summary>
    private void ApplySelectionHighlights()
    {
        foreach (var day in Days)
        {
            day.IsSelectedDate = _selectedDate.HasValue && day.Date == _selectedDate.Value.Date;
            day.IsInSelectedPeriod = _selectedPeriodStart.HasValue
                                     && _selectedPeriodEnd.HasValue
                                     && day.Date >= _selectedPeriodStart.Value.Date
                                     && day.Date <= _selectedPeriodEnd.Value.Date;
        }
    }

    /// <summary>
    /// Badges follow a fixed priority: Overdue, then Finalized or Exported, then a saved Draft,
    /// then any liability due. A disabled flag skips its tier and lets a lower one win. For
    /// example, a day with an overdue liability and a draft batch shows "Overdue", or "Saved" when
    /// ShowOverdue is off.
    /// </summary>
    private static (string Text, string Background, string Foreground) ResolveBadge(
        IReadOnlyList<PayrollBatch> dayBatches,
        IReadOnlyList<PayrollLiabilitySummary> dayLiabilities,
        bool showSavedDrafts,
        bool showFinalized,
        bool showLiabilityDue,
        bool showOverdue)
    {
        if (showOverdue && dayLiabilities.Any(x => x.Status == PayrollLiabilityStatus.Overdue))
            return ("Overdue", "#FDECEC", "#991B1B");

        if (showFinalized && dayBatches.Any(x =>
                x.Status == PayrollBatchStatus.Finalized ||
                x.Status == PayrollBatchStatus.Exported))
            return ("Finalized", "#E8F5E9", "#14532D");

        if (showSavedDrafts && dayBatches.Any(x => x.Status == PayrollBatchStatus.Draft))
            return ("Saved", "#FFF8E1", "#92400E");

        if (showLiabilityDue && dayLiabilities.Count > 0)
            return ("Liability Due", "#EEF6FF", "#1E3A8A");

        // When no tier applies, the text is empty and the background is transparent, so the cell
        // shows no badge.
        return (string.Empty, "Transparent", "#64748B");
    }
}

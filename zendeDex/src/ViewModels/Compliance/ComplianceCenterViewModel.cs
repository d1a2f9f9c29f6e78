/*
 * Drives a compliance dashboard. It loads the company list and fetches one year's compliance
 * summary from the aggregation service, then spreads that summary into observable collections:
 * counters, filings, payments, alerts, per-form e-file tallies and a month calendar grid. Changing
 * the company or the year fetches again through RefreshAsync. Changing the month only rebuilds the
 * calendar from the cached _currentSummary, so the service is not called again. Picking a day
 * filters the cached summary into daily lists, and the detail commands build detail models from
 * the current filing, payment or alert selection, with filings read from their package on disk.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Services.Compliance;
using zendeDex.Services.EFile;
using System.Text.Json;

namespace zendeDex.ViewModels.Compliance;

public sealed class ComplianceCenterViewModel : ViewModelBase
{
    private readonly ComplianceAggregationService _aggregationService;
    private readonly EFilePackagingService _packagingService;

    private CompanyFilterItem? _selectedCompany;
    /// <summary>
    /// Year and month start at today's values, so the first refresh and calendar show the current
    /// month.
    /// </summary>
    private int _selectedYear = DateTime.Today.Year;
    private int _selectedMonth = DateTime.Today.Month;
    private ComplianceCalendarDayItem? _selectedCalendarDay;

    private ComplianceFilingStatusItem? _selectedFiling;
    private CompliancePaymentItem? _selectedPayment;
    private ComplianceAlertItem? _selectedAlert;

    private int _filingsAccepted;
    private int _filingsRejected;
    private int _filingsPending;
    private int _paymentsDue;
    private int _paymentsOverdue;

    private string _statusMessage = string.Empty;
    private FilingDetailModel? _filingDetail;
    private PaymentDetailModel? _paymentDetail;
    private AlertDetailModel? _alertDetail;

    /// <summary>
    /// Last summary that was applied. The calendar and the daily lists are rebuilt from it without
    /// fetching again. It stays null until a refresh succeeds, and until then
    /// BuildCalendarFromCurrentSummary and SelectCalendarDay do nothing.
    /// </summary>
    private ComplianceSummary? _currentSummary;
    /// <summary>
    /// Bumped at the start of each refresh. A refresh whose captured number no longer matches after
    /// its await discards its result, so a slow older request cannot overwrite a newer one.
    /// </summary>
    private int _refreshVersion;

    public ComplianceCenterViewModel(
        ComplianceAggregationService aggregationService,
        EFilePackagingService packagingService)
    {
        _aggregationService = aggregationService;
        _packagingService = packagingService;

        CompanyOptions = new ObservableCollection<CompanyFilterItem>();
        YearOptions = new ObservableCollection<int>();
        MonthOptions = new ObservableCollection<MonthOption>();
        CalendarDays = new ObservableCollection<ComplianceCalendarDayItem>();
        FilingStatuses = new ObservableCollection<ComplianceFilingStatusItem>();
        PaymentObligations = new ObservableCollection<CompliancePaymentItem>();
        Alerts = new ObservableCollection<ComplianceAlertItem>();
        DailyDeadlines = new ObservableCollection<ComplianceDeadlineItem>();
        DailyPayments = new ObservableCollection<CompliancePaymentItem>();
        EFileStatusSummary = new ObservableCollection<EFileStatusSummaryItem>();

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        SelectCalendarDayCommand = new RelayCommand(p => SelectCalendarDay(p as ComplianceCalendarDayItem));
        // These can-execute checks read the current selections, and the selection setters below
        // ask WPF to requery them.
        OpenFilingDetailCommand = new AsyncRelayCommand(OpenFilingDetailAsync, _ => SelectedFiling is not null);
        OpenPaymentDetailCommand = new RelayCommand(OpenPaymentDetail, () => SelectedPayment is not null);
        OpenAlertDetailCommand = new RelayCommand(OpenAlertDetail, () => SelectedAlert is not null);

        // Year and month lists are built synchronously, so the pickers have values before the
        // async load finishes.
        BuildYearOptions();
        BuildMonthOptions();
        // A constructor cannot await, so loading runs fire-and-forget. InitializeAsync catches its
        // own exceptions and reports them in StatusMessage.
        _ = InitializeAsync();
    }

    public ObservableCollection<CompanyFilterItem> CompanyOptions { get; }
    public ObservableCollection<int> YearOptions { get; }
    public ObservableCollection<MonthOption> MonthOptions { get; }

    public ObservableCollection<ComplianceCalendarDayItem> CalendarDays { get; }
    public ObservableCollection<ComplianceFilingStatusItem> FilingStatuses { get; }
    public ObservableCollection<CompliancePaymentItem> PaymentObligations { get; }
    public ObservableCollection<ComplianceAlertItem> Alerts { get; }

    public ObservableCollection<ComplianceDeadlineItem> DailyDeadlines { get; }
    public ObservableCollection<CompliancePaymentItem> DailyPayments { get; }
    public ObservableCollection<EFileStatusSummaryItem> EFileStatusSummary { get; }

    public CompanyFilterItem? SelectedCompany
    {
        get => _selectedCompany;
        set
        {
            // SetProperty returns false when the value is unchanged, so picking the same company
            // again does not fetch again.
            if (!SetProperty(ref _selectedCompany, value)) return;
            _ = RefreshAsync();
        }
    }

    public int SelectedYear
    {
        get => _selectedYear;
        set
        {
            if (!SetProperty(ref _selectedYear, value)) return;
            _ = RefreshAsync();
        }
    }

    public int SelectedMonth
    {
        get => _selectedMonth;
        set
        {
            if (!SetProperty(ref _selectedMonth, value)) return;
            // GetSummaryAsync takes no month; a summary covers the whole year, so only the grid
            // needs redrawing.
            BuildCalendarFromCurrentSummary();
        }
    }

    public ComplianceCalendarDayItem? SelectedCalendarDay
    {
        get => _selectedCalendarDay;
        private set => SetProperty(ref _selectedCalendarDay, value);
    }

    public ComplianceFilingStatusItem? SelectedFiling
    {
        get => _selectedFiling;
        // InvalidateRequerySuggested asks WPF's CommandManager to raise RequerySuggested, so the
        // Open*Detail can-execute checks that read these selections can be re-run.
        set { if (SetProperty(ref _selectedFiling, value)) System.Windows.Input.CommandManager.InvalidateRequerySuggested(); }
    }

    public CompliancePaymentItem? SelectedPayment
    {
        get => _selectedPayment;
        set { if (SetProperty(ref _selectedPayment, value)) System.Windows.Input.CommandManager.InvalidateRequerySuggested(); }
    }

    public ComplianceAlertItem? SelectedAlert
    {
        get => _selectedAlert;
        set { if (SetProperty(ref _selectedAlert, value)) System.Windows.Input.CommandManager.InvalidateRequerySuggested(); }
    }

    public int FilingsAccepted
    {
        get => _filingsAccepted;
        private set => SetProperty(ref _filingsAccepted, value);
    }

    public int FilingsRejected
    {
        get => _filingsRejected;
        private set => SetProperty(ref _filingsRejected, value);
    }

    public int FilingsPending
    {
        get => _filingsPending;
        private set => SetProperty(ref _filingsPending, value);
    }

    public int PaymentsDue
    {
        get => _paymentsDue;
        private set => SetProperty(ref _paymentsDue, value);
    }

    public int PaymentsOverdue
    {
        get => _paymentsOverdue;
        private set => SetProperty(ref _paymentsOverdue, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public FilingDetailModel? FilingDetail
    {
        get => _filingDetail;
        private set => SetProperty(ref _filingDetail, value);
    }

    public PaymentDetailModel? PaymentDetail
    {
        get => _paymentDetail;
        private set => SetProperty(ref _paymentDetail, value);
    }

    public AlertDetailModel? AlertDetail
    {
        get => _alertDetail;
        private set => SetProperty(ref _alertDetail, value);
    }

    public ICommand RefreshCommand { get; }
    public ICommand SelectCalendarDayCommand { get; }
    public ICommand OpenFilingDetailCommand { get; }
    public ICommand OpenPaymentDetailCommand { get; }
    public ICommand OpenAlertDetailCommand { get; }

    private async Task InitializeAsync()
    {
        try
        {
            CompanyOptions.Clear();
            // A null CompanyId is passed straight to GetSummaryAsync and labelled as covering all
            // companies.
            CompanyOptions.Add(new CompanyFilterItem { CompanyId = null, Name = "All Companies" });
            var companies = await _aggregationService.GetCompaniesAsync();
            foreach (var c in companies)
                CompanyOptions.Add(new CompanyFilterItem { CompanyId = c.CompanyId, Name = c.Name });

            // Changing the selection from null fires a refresh through the setter, and the next
            // line awaits a second refresh. The version check lets only the later one apply its
            // result.
            SelectedCompany = CompanyOptions.FirstOrDefault();
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load compliance data: " + ex.Message;
        }
    }

    private async Task RefreshAsync()
    {
        try
        {
            // The version is taken before the await so it identifies this call even if others
            // start while it waits.
            var version = ++_refreshVersion;
            var companyId = SelectedCompany?.CompanyId;
            var summary = await _aggregationService.GetSummaryAsync(companyId, SelectedYear);
            // Only the most recently started refresh applies its result.
            if (version != _refreshVersion) return;
            _currentSummary = summary;

            FilingsAccepted = summary.FilingsAccepted;
            FilingsRejected = summary.FilingsRejected;
            FilingsPending = summary.FilingsPending;
            PaymentsDue = summary.PaymentsDue;
            PaymentsOverdue = summary.PaymentsOverdue;

            // Newest filings first, payments by nearest due date, newest alerts first.
            Replace(FilingStatuses, summary.FilingStatuses.OrderByDescending(x => x.SubmittedUtc));
            Replace(PaymentObligations, summary.PaymentObligations.OrderBy(x => x.DueDate));
            Replace(Alerts, summary.Alerts.OrderByDescending(x => x.CreatedAt));
            // Tallies come from the unsorted summary list, because BuildEFileStatusSummary sorts
            // by form type itself.
            BuildEFileStatusSummary(summary.FilingStatuses);

            // Redrawn last so the grid uses the new summary together with whatever month is
            // currently selected.
            BuildCalendarFromCurrentSummary();

            StatusMessage = $"Loaded {FilingStatuses.Count} filings, {PaymentObligations.Count} payments, {Alerts.Count} alerts.";
        }
        catch (Exception ex)
        {
            // If GetSummaryAsync fails, _currentSummary and the lists from the last successful
            // refresh stay on screen.
            StatusMessage = "Could not load compliance data: " + ex.Message;
        }
    }

    private void BuildCalendarFromCurrentSummary()
    {
        CalendarDays.Clear();
        DailyDeadlines.Clear();
        DailyPayments.Clear();
        // The old selected day item belongs to the grid being discarded, so the selection is
        // dropped.
        SelectedCalendarDay = null;

        if (_currentSummary is null) return;

        // SelectedMonth comes from MonthOptions (1 to 12), so this first-of-month date can be
        // built.
        var first = new DateTime(SelectedYear, SelectedMonth, 1);
        var daysInMonth = DateTime.DaysInMonth(SelectedYear, SelectedMonth);

        // Pad previous month to align weekday
        var firstDow = (int)first.DayOfWeek; // Sunday=0
        // DayOfWeek counts Sunday as 0, so columns run Sunday to Saturday. For a month starting on
        // Friday (5), five leading placeholders are added.
        for (var i = 0; i < firstDow; i++)
        {
            CalendarDays.Add(new ComplianceCalendarDayItem
            {
                IsPlaceholder = true,
                Day = 0,
                BadgeBackground = "Transparent",
                BadgeForeground = "#9CA3AF"
            });
        }

        for (var day = 1; day <= daysInMonth; day++)
        {
            var date = new DateTime(SelectedYear, SelectedMonth, day);
            // Only the date part is compared, so time of day never moves an item to another day.
            // Each day scans the whole year's lists.
            var dayDeadlines = _currentSummary.Deadlines.Where(x => x.DueDate.Date == date.Date).ToList();
            var dayPayments = _currentSummary.PaymentObligations.Where(x => x.DueDate.Date == date.Date).ToList();

            var badge = ResolveDayBadge(dayDeadlines, dayPayments, date);

            CalendarDays.Add(new ComplianceCalendarDayItem
            {
                Date = date,
                Day = day,
                DeadlineCount = dayDeadlines.Count,
                PaymentCount = dayPayments.Count,
                BadgeBackground = badge.background,
                BadgeForeground = badge.foreground,
                BadgeLabel = badge.label,
                IsPlaceholder = false
            });
        }

        // Pads the end to complete the last week row. With 5 leading cells and 31 days there are
        // 36 cells, so 6 trailing placeholders make 42.
        while (CalendarDays.Count % 7 != 0)
        {
            CalendarDays.Add(new ComplianceCalendarDayItem
            {
                IsPlaceholder = true,
                Day = 0,
                BadgeBackground = "Transparent",
                BadgeForeground = "#9CA3AF"
            });
        }

        // Placeholders keep the default Date and never match today. If today is outside the shown
        // month, no day is selected and the daily lists stay empty.
        var firstValid = CalendarDays.FirstOrDefault(x => x.Date.Date == DateTime.Today.Date);
        if (firstValid is not null)
            SelectCalendarDay(firstValid);
    }

    /// <summary>
    /// Rules are checked in priority order and the first match wins. A day with one DueSoon
    /// deadline and one Filed deadline shows "Due Soon".
    /// </summary>
    private static (string background, string foreground, string label) ResolveDayBadge(
        IReadOnlyList<ComplianceDeadlineItem> deadlines,
        IReadOnlyList<CompliancePaymentItem> payments,
        DateTime date)
    {
        // A payment counts as overdue when its status is "Scheduled" (any case) and it fell due
        // before midnight today.
        if (deadlines.Any(x => x.Status == ComplianceDeadlineStatus.Overdue)
            || payments.Any(x => string.Equals(x.Status, "Scheduled", StringComparison.OrdinalIgnoreCase) && x.DueDate < DateTime.Today))
            return ("#FEE2E2", "#991B1B", "Overdue");

        if (deadlines.Any(x => x.Status == ComplianceDeadlineStatus.DueSoon))
            return ("#FEF3C7", "#92400E", "Due Soon");

        if (deadlines.Any(x => x.Status == ComplianceDeadlineStatus.Filed))
            return ("#DCFCE7", "#166534", "Filed");

        // The day has items, but none of them has one of the statuses above.
        if (deadlines.Count > 0 || payments.Count > 0)
            return ("#DBEAFE", "#1D4ED8", "Scheduled");

        // Empty days have no label; today gets a slightly darker fill than other days.
        return (date.Date == DateTime.Today.Date ? "#E5E7EB" : "#F9FAFB", "#374151", string.Empty);
    }

    private void SelectCalendarDay(ComplianceCalendarDayItem? day)
    {
        // A command parameter that is not a day item arrives as null and is ignored, as are
        // padding cells.
        if (day is null || day.IsPlaceholder || _currentSummary is null) return;

        SelectedCalendarDay = day;

        // Uses the same date-part match as the badge counts, so these lists agree with the cell's
        // DeadlineCount and PaymentCount.
        Replace(DailyDeadlines,
            _currentSummary.Deadlines
                .Where(x => x.DueDate.Date == day.Date.Date)
                .OrderBy(x => x.CompanyName)
                .ThenBy(x => x.FormType));

        Replace(DailyPayments,
            _currentSummary.PaymentObligations
                .Where(x => x.DueDate.Date == day.Date.Date)
                .OrderBy(x => x.CompanyName)
                .ThenBy(x => x.PaymentType));
    }

    private async Task OpenFilingDetailAsync()
    {
        // The command's can-execute check also tests this, but the method can still be reached
        // after the selection clears.
        if (SelectedFiling is null) return;

        var envelopeXml = string.Empty;
        var filingXml = string.Empty;

        try
        {
            // Without a package path, both XML texts stay empty.
            if (!string.IsNullOrWhiteSpace(SelectedFiling.PackagePath))
            {
                var pkg = _packagingService.ReadPackageFromDisk(SelectedFiling.PackagePath);
                // The package's envelope object is serialized back to XML text for display. The
                // filing XML is the first raw payload, or empty if there is none.
                var envelopeSerializer = new System.Xml.Serialization.XmlSerializer(typeof(zendeDex.EFile.Models.EFile.EFileEnvelope));
                using var envelopeWriter = new StringWriter();
                envelopeSerializer.Serialize(envelopeWriter, pkg.Envelope);
                envelopeXml = envelopeWriter.ToString();
                filingXml = pkg.RawPayloads.FirstOrDefault() ?? string.Empty;
            }
        }
        catch
        {
            // Any read or serialize failure shows this text in place of the envelope. filingXml
            // keeps whatever it held when the failure happened.
            envelopeXml = "Envelope not available.";
        }

        // A null, malformed or empty error list falls back to ErrorSummary below; otherwise the
        // messages are shown one per line.
        var errors = DeserializeList(SelectedFiling.ErrorMessagesJson);

        FilingDetail = new FilingDetailModel
        {
            Title = $"{SelectedFiling.FormType} - {SelectedFiling.CompanyName}",
            FilingXml = filingXml,
            EnvelopeXml = envelopeXml,
            AcknowledgmentXml = SelectedFiling.AcknowledgmentXml,
            ErrorMessages = errors.Count == 0 ? SelectedFiling.ErrorSummary : string.Join(Environment.NewLine, errors),
            CorrectionOptions = "Use E-File Dashboard to regenerate XML and resubmit corrected return."
        };

        // The method has no other await; this lets it keep the Task-returning form that
        // AsyncRelayCommand takes.
        await Task.CompletedTask;
    }

    private void OpenPaymentDetail()
    {
        if (SelectedPayment is null) return;

        // Fields are copied from the selected payment. A blank RawResponse is replaced with a
        // fixed message.
        PaymentDetail = new PaymentDetailModel
        {
            Title = $"{SelectedPayment.PaymentType} - {SelectedPayment.CompanyName}",
            Amount = SelectedPayment.Amount,
            DueDate = SelectedPayment.DueDate,
            Status = SelectedPayment.Status,
            Method = SelectedPayment.Method,
            TaxPeriod = SelectedPayment.TaxPeriod,
            ConfirmationNumber = SelectedPayment.ConfirmationNumber,
            PaymentHistory = string.IsNullOrWhiteSpace(SelectedPayment.RawResponse) ? "No raw response history." : SelectedPayment.RawResponse
        };
    }

    private void OpenAlertDetail()
    {
        if (SelectedAlert is null) return;

        // Alert fields are copied as they are; the suggested action is fixed text for every alert.
        AlertDetail = new AlertDetailModel
        {
            Title = SelectedAlert.Title,
            Message = SelectedAlert.Message,
            Severity = SelectedAlert.Severity,
            Jurisdiction = SelectedAlert.Jurisdiction,
            DueDate = SelectedAlert.DueDate,
            SuggestedAction = "Open the related filing/payment workspace and resolve before due date."
        };
    }

    private void BuildEFileStatusSummary(IEnumerable<ComplianceFilingStatusItem> filings)
    {
        // Statuses are compared case-insensitively. "Failed" counts as rejected, and "Submitted"
        // or "Pending" as pending. Any other status is in none of the three counts. A form with
        // Accepted, failed and Draft filings gives 1, 1, 0.
        var grouped = filings
            .GroupBy(x => x.FormType)
            .Select(g => new EFileStatusSummaryItem
            {
                FormType = g.Key,
                Accepted = g.Count(x => string.Equals(x.Status, "Accepted", StringComparison.OrdinalIgnoreCase)),
                Rejected = g.Count(x => string.Equals(x.Status, "Rejected", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(x.Status, "Failed", StringComparison.OrdinalIgnoreCase)),
                Pending = g.Count(x => string.Equals(x.Status, "Submitted", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(x.Status, "Pending", StringComparison.OrdinalIgnoreCase))
            })
            .OrderBy(x => x.FormType)
            .ToList();

        Replace(EFileStatusSummary, grouped);
    }

    private static List<string> DeserializeList(string? json)
    {
        try
        {
            // Null input is treated as "[]". A JSON literal null deserializes to null and becomes
            // an empty list, and bad JSON is caught below.
            return JsonSerializer.Deserialize<List<string>>(json ?? "[]") ?? [];
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// Clears and refills in place, so views bound to the get-only collection properties keep the
    /// same instance and receive change notifications.
    /// </summary>
    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> source)
    {
        target.Clear();
        foreach (var item in source)
            target.Add(item);
    }

    private void BuildYearOptions()
    {
        YearOptions.Clear();
        var y = DateTime.Today.Year;
        // Offers five years: three before the current year through one after it.
        for (var i = y - 3; i <= y + 1; i++)
            YearOptions.Add(i);
    }

    private void BuildMonthOptions()
    {
        MonthOptions.Clear();
        // The fixed year only supplies a valid date. "MMMM" gives the full month name in the
        // current culture.
        for (var m = 1; m <= 12; m++)
            MonthOptions.Add(new MonthOption
            {
                Month = m,
                Name = new DateTime(2000, m, 1).ToString("MMMM")
            });
    }
}

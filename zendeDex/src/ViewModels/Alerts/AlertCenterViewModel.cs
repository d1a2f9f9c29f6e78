/*
 * Shows a company's active reminder alerts and lets the user narrow them by jurisdiction, severity
 * and type, dismiss one, or act on it. The full result of each load is kept in _all, and
 * ApplyFilters rebuilds the bound Alerts collection from it whenever a load finishes or any filter
 * changes, so filtering never re-queries the engine. IsBusy and the selection gate the commands,
 * and both trigger a command requery when they change. Acting on an alert opens payment history
 * for payment alerts. For alerts tied to a payroll liability, it opens a prefilled federal or
 * state payment dialog. Otherwise it shows the alert's text.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Liabilities;
using zendeDex.Models.Reminders;
using zendeDex.Models.StateTax;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.Alerts;

public sealed class AlertCenterViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly IReminderEngineService _reminderEngineService;
    private readonly IPayrollLiabilityService _liabilityService;
    private readonly IReportService _reportService;
    private readonly ITaxPaymentService _taxPaymentService;
    /// <summary>
    /// Called after every successful load so the host can update whatever reflects alert counts.
    /// </summary>
    private readonly Action _onAlertsChanged;
    private ReminderAlert? _selectedAlert;
    private bool _isBusy;
    /// <summary>
    /// The last unfiltered dataset; filters are applied locally to this copy.
    /// </summary>
    private List<ReminderAlert> _all = [];

    /// <summary>
    /// Each filter starts at "All", which ApplyFilters treats as no restriction.
    /// </summary>
    private string _selectedJurisdiction = "All";
    private string _selectedSeverity = "All";
    private string _selectedType = "All";
    private string _statusMessage = string.Empty;

    public AlertCenterViewModel(
        Guid companyId,
        Company company,
        IReminderEngineService reminderEngineService,
        IPayrollLiabilityService liabilityService,
        IReportService reportService,
        ITaxPaymentService taxPaymentService,
        Action onAlertsChanged)
    {
        _companyId = companyId;
        _company = company;
        _reminderEngineService = reminderEngineService;
        _liabilityService = liabilityService;
        _reportService = reportService;
        _taxPaymentService = taxPaymentService;
        _onAlertsChanged = onAlertsChanged;
        Alerts = [];
        JurisdictionFilters = ["All", "Federal", "State"];
        SeverityFilters = ["All", "Info", "Warning", "Critical"];
        TypeFilters = ["All", "Upcoming", "Overdue", "Filing", "Payment", "YearEnd", "NextDay"];
        // All commands are disabled while a load is running; dismiss and open also need a selected
        // alert.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync, _ => !IsBusy);
        DismissCommand = new AsyncRelayCommand(DismissSelectedAsync, _ => !IsBusy && SelectedAlert is not null);
        OpenActionCommand = new AsyncRelayCommand(OpenActionAsync, _ => !IsBusy && SelectedAlert is not null);
        _ = RefreshAsync();
    }

    public ObservableCollection<ReminderAlert> Alerts { get; }
    public ObservableCollection<string> JurisdictionFilters { get; }
    public ObservableCollection<string> SeverityFilters { get; }
    public ObservableCollection<string> TypeFilters { get; }

    public ReminderAlert? SelectedAlert
    {
        get => _selectedAlert;
        set
        {
            // SetProperty returns false when the value is unchanged, so the requery below runs
            // only on a real change.
            if (!SetProperty(ref _selectedAlert, value))
                return;

            // Forces WPF to re-evaluate CanExecute, enabling or disabling Dismiss and Open as the
            // selection appears or clears.
            CommandManager.InvalidateRequerySuggested();
        }
    }

    public string SelectedJurisdiction
    {
        get => _selectedJurisdiction;
        set
        {
            if (!SetProperty(ref _selectedJurisdiction, value))
                return;

            ApplyFilters();
        }
    }

    public string SelectedSeverity
    {
        get => _selectedSeverity;
        set
        {
            if (!SetProperty(ref _selectedSeverity, value))
                return;

            ApplyFilters();
        }
    }

    public string SelectedType
    {
        get => _selectedType;
        set
        {
            if (!SetProperty(ref _selectedType, value))
                return;

            ApplyFilters();
        }
    }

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
            if (!SetProperty(ref _isBusy, value))
                return;

            CommandManager.InvalidateRequerySuggested();
        }
    }

    public ICommand RefreshCommand { get; }
    public ICommand DismissCommand { get; }
    public ICommand OpenActionCommand { get; }

    private async Task RefreshAsync()
    {
        // Setting busy disables all three commands until the finally block clears it, so a second
        // refresh cannot overlap.
        IsBusy = true;
        StatusMessage = string.Empty;
        try
        {
            var dataset = await _reminderEngineService.GetActiveAlertsAsync(_companyId).ConfigureAwait(true);
            _all = dataset;
            ApplyFilters();
            StatusMessage = $"{Alerts.Count} active alert(s).";
            _onAlertsChanged();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Could not load alerts: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void ApplyFilters()
    {
        IEnumerable<ReminderAlert> filtered = _all;

        // "State" keeps every alert whose jurisdiction is not exactly "Federal", including any
        // other or empty value.
        if (SelectedJurisdiction == "Federal")
            filtered = filtered.Where(a => a.Jurisdiction == "Federal");
        else if (SelectedJurisdiction == "State")
            filtered = filtered.Where(a => a.Jurisdiction != "Federal");

        // Severity is parsed by enum name; if the text is not a member name, TryParse fails and no
        // severity filter is applied.
        if (SelectedSeverity != "All" && Enum.TryParse(SelectedSeverity, out ReminderSeverity sev))
            filtered = filtered.Where(a => a.Severity == sev);

        // The type match ignores case, so "yearend" would match an alert type of "YearEnd".
        if (SelectedType != "All")
            filtered = filtered.Where(a => string.Equals(a.AlertType, SelectedType, StringComparison.OrdinalIgnoreCase));

        // Highest severity comes first, then the earliest due date, then the newest creation time.
        // For example, two Critical alerts due on the same day list the later-created one first.
        var ordered = filtered
            .OrderByDescending(a => a.Severity)
            .ThenBy(a => a.DueDate)
            .ThenByDescending(a => a.CreatedAt)
            .ToList();

        Alerts.Clear();
        foreach (var a in ordered)
            Alerts.Add(a);

        // A selection that is still visible is kept; otherwise the first alert is selected, or
        // none when the list is empty.
        if (SelectedAlert is null || !Alerts.Contains(SelectedAlert))
            SelectedAlert = Alerts.FirstOrDefault();
    }

    private async Task DismissSelectedAsync()
    {
        if (SelectedAlert is null) return;
        await _reminderEngineService.DismissAlertAsync(SelectedAlert.AlertId).ConfigureAwait(true);
        // Reloading notifies the host as well as rebuilding the list after the dismissal.
        await RefreshAsync().ConfigureAwait(true);
    }

    private async Task OpenActionAsync()
    {
        if (SelectedAlert is null) return;

        // Payment alerts open the payment history dialog instead of a payment form, and skip the
        // liability lookup.
        if (SelectedAlert.AlertType == "Payment")
        {
            ModalModuleHost.ShowDialogAsync(
                AppResources.ReportsHome_PaymentHistory,
                close => new zendeDex.ViewModels.Taxes.PaymentHistoryViewModel(_companyId, _taxPaymentService, close));
            return;
        }

        // Only liabilities within twelve months before or after today are searched, so a related
        // liability outside that window is not found and falls through to the plain message.
        if (!string.IsNullOrWhiteSpace(SelectedAlert.RelatedLiabilityId))
        {
            var liabilities = await _liabilityService.GetLiabilitiesAsync(
                    _companyId,
                    new DateRange(DateTime.Today.AddMonths(-12), DateTime.Today.AddMonths(12)))
                .ConfigureAwait(true);

            var li = liabilities.FirstOrDefault(x => x.LiabilityId == SelectedAlert.RelatedLiabilityId);
            if (li is not null)
            {
                if (li.JurisdictionType == LiabilityJurisdictionType.Federal)
                {
                    // Federal liability types map to EFTPS payment types; any type not listed
                    // becomes the general federal payroll tax liability.
                    var payType = li.LiabilityType switch
                    {
                        PayrollLiabilityType.Form941Deposit => zendeDex.Models.Eftps.EftpsPaymentType.Form941Deposit,
                        PayrollLiabilityType.Form941Quarterly => zendeDex.Models.Eftps.EftpsPaymentType.Form941BalanceDue,
                        PayrollLiabilityType.Form940Annual => zendeDex.Models.Eftps.EftpsPaymentType.Form940Annual,
                        _ => zendeDex.Models.Eftps.EftpsPaymentType.FederalPayrollTaxLiability,
                    };

                    // Remaining amount is due minus paid minus already scheduled, floored at zero.
                    // For example, 1000 due, 400 paid and 700 scheduled gives -100, which becomes
                    // 0.
                    var remaining = Math.Max(0m, li.AmountDue - li.AmountPaid - li.AmountScheduled);
                    ModalModuleHost.ShowDialogAsync(
                        "Pay Federal Payroll Tax (EFTPS)",
                        close => new zendeDex.ViewModels.Taxes.PayTaxViewModel(
                            _companyId,
                            _company,
                            _reportService,
                            _taxPaymentService,
                            close,
                            initialPaymentType: payType,
                            initialAmount: remaining,
                            initialTaxPeriod: li.Period,
                            initialExpectedFrequency: li.ExpectedDepositFrequency,
                            initialNextDayRequired: li.IsNextDayRequired,
                            taxLiabilityContext: TaxLiabilityPaymentContext.FromSummary(li)));
                    return;
                }

                // Every non-federal liability opens the state dialog; Suta maps to the SUTA
                // payment type and all other types to withholding.
                var stateRemaining = Math.Max(0m, li.AmountDue - li.AmountPaid - li.AmountScheduled);
                ModalModuleHost.ShowDialogAsync(
                    "Pay State Tax",
                    close => new zendeDex.ViewModels.Taxes.PayStateTaxViewModel(
                        _companyId,
                        _company,
                        _reportService,
                        _taxPaymentService,
                        close,
                        initialStateCode: li.JurisdictionCode,
                        initialPaymentType: li.LiabilityType == PayrollLiabilityType.Suta
                            ? StateTaxPaymentType.Suta
                            : StateTaxPaymentType.Withholding,
                        initialAmount: stateRemaining,
                        initialTaxPeriod: li.Period,
                        initialExpectedFrequency: li.ExpectedDepositFrequency,
                        taxLiabilityContext: TaxLiabilityPaymentContext.FromSummary(li)));
                return;
            }
        }

        // Reached when the alert has no related liability or the liability was not found; it shows
        // the alert's own title and message.
        await UiDialogHelper.ShowInfoAsync(SelectedAlert.Title, SelectedAlert.Message).ConfigureAwait(true);
    }
}

using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Payroll;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.EmployeeScreens;

/// <summary>
/// The company's employee roster (the "Employee" module): cards or a table, filtered by a search
/// text and a status, with each row's pay, readiness, portal and year-to-date totals. Rows open
/// the employee card; the payroll actions hand over to the company shell. The view mode, search
/// and status filter are kept in settings.
/// </summary>
public class EmployeeListViewModel : ViewModelBase
{
    private const string ViewModeCards = "Cards";
    private const string StatusAll = "All";

    private readonly Guid _companyId;
    private readonly IEmployeeService _employeeService;
    private readonly IPaycheckService _paycheckService;
    private readonly ISettingsService _settingsService;
    private readonly ICompanyShellNavigation _shell;
    private readonly IPayrollReadinessService _readinessService = new PayrollReadinessService();
    private readonly List<EmployeeListRow> _allRows = new();

    private string _searchText = string.Empty;
    private string _selectedStatusFilter = StatusAll;
    private string _selectedViewMode = ViewModeCards;
    private bool _suppressPreferenceSave;

    public EmployeeListViewModel(
        Guid companyId,
        IEmployeeService employeeService,
        IPaycheckService paycheckService,
        ISettingsService settingsService,
        ICompanyShellNavigation shell)
    {
        _companyId = companyId;
        _employeeService = employeeService;
        _paycheckService = paycheckService;
        _settingsService = settingsService;
        _shell = shell;

        Employees = new ObservableCollection<EmployeeListRow>();
        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        AddEmployeeCommand = new RelayCommand(() => _shell.ShowAddEmployee(null));
        OpenEmployeeCommand = new RelayCommand(p => { if (p is EmployeeListRow row) _shell.ShowAddEmployee(row.Id); });
        ViewPaychecksCommand = new RelayCommand(p => { if (p is EmployeeListRow row) _shell.ShowPaycheckHistory(row.Id); });
        DeleteEmployeeCommand = new RelayCommand(p => { if (p is EmployeeListRow row) _ = DeleteAsync(row); });
        RunPayrollCommand = new RelayCommand(() => _shell.ShowRunPayroll());
        RunSelectedPayrollCommand = new RelayCommand(RunSelectedPayroll);
        SchedulePayrollCommand = new RelayCommand(() => _shell.ShowPayrollSchedule());
        PayrollCalendarCommand = new RelayCommand(() => _shell.ShowPayrollCalendar());

        _ = InitializeAsync();
    }

    /// <summary>The rows that pass the search and status filter.</summary>
    public ObservableCollection<EmployeeListRow> Employees { get; }

    public IReadOnlyList<string> ViewModes { get; } = new[] { ViewModeCards, "Table" };

    public IReadOnlyList<string> StatusFilters { get; } = new[] { StatusAll, nameof(EmployeeStatus.Active), nameof(EmployeeStatus.Terminated) };

    /// <summary>Matches name, job title, department, store, email, phone or the SSN's last four.</summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value ?? string.Empty))
                ApplyFilterAndSave();
        }
    }

    public string SelectedStatusFilter
    {
        get => _selectedStatusFilter;
        set
        {
            // Blank becomes All. Any other value that is neither Active nor Terminated makes
            // Matches skip both status checks, so every status is shown.
            if (SetProperty(ref _selectedStatusFilter, string.IsNullOrWhiteSpace(value) ? StatusAll : value))
                ApplyFilterAndSave();
        }
    }

    public string SelectedViewMode
    {
        get => _selectedViewMode;
        set
        {
            // Only "Cards" (any case) is the card view. Every other value shows the table.
            if (!SetProperty(ref _selectedViewMode, string.IsNullOrWhiteSpace(value) ? ViewModeCards : value))
                return;
            OnPropertyChanged(nameof(IsCardView));
            OnPropertyChanged(nameof(IsTableView));
            _ = SavePreferencesAsync();
        }
    }

    public bool IsCardView => string.Equals(SelectedViewMode, ViewModeCards, StringComparison.OrdinalIgnoreCase);

    public bool IsTableView => !IsCardView;

    public bool IsEmpty => Employees.Count == 0;

    /// <summary>
    /// Counts ticked rows across the whole roster, not just the filtered list, so rows hidden by
    /// the search or status filter stay in the count.
    /// </summary>
    public string SelectedCountText => string.Format(AppResources.EmployeeList_SelectedFormat, _allRows.Count(r => r.IsSelected));

    public ICommand RefreshCommand { get; }
    public ICommand AddEmployeeCommand { get; }
    public ICommand OpenEmployeeCommand { get; }
    public ICommand ViewPaychecksCommand { get; }
    public ICommand DeleteEmployeeCommand { get; }
    public ICommand RunPayrollCommand { get; }
    public ICommand RunSelectedPayrollCommand { get; }
    public ICommand SchedulePayrollCommand { get; }
    public ICommand PayrollCalendarCommand { get; }

    private async Task InitializeAsync()
    {
        // Preferences must be restored before the first load so that its filter pass uses the
        // saved search and status. During the restore the setters filter an empty roster, which
        // costs nothing.
        await LoadPreferencesAsync().ConfigureAwait(true);
        await LoadAsync().ConfigureAwait(true);
    }

    /// <summary>Reloads the roster from the company database.</summary>
    public async Task LoadAsync()
    {
        var rows = new List<EmployeeListRow>();
        var year = DateTime.Today.Year;
        // This makes two awaited calls per employee, one after another, so 50 employees mean 101
        // service calls.
        foreach (var employee in await _employeeService.GetAllAsync(_companyId).ConfigureAwait(true))
        {
            var taxSetup = await _employeeService.GetTaxSetupAsync(_companyId, employee.Id).ConfigureAwait(true);
            // Void paychecks count neither toward the year-to-date totals nor as the last
            // paycheck.
            var paychecks = (await _paycheckService.GetByEmployeeAsync(_companyId, employee.Id).ConfigureAwait(true))
                .Where(p => !p.IsVoid)
                .ToList();
            // The year is the calendar year of today's date, compared against each paycheck's pay
            // date.
            var thisYear = paychecks.Where(p => p.PayDate.Year == year).ToList();
            // The last paycheck can fall in an earlier year. With no paychecks, the date is null
            // and LastNet is 0.
            var last = paychecks.OrderByDescending(p => p.PayDate).FirstOrDefault();
            var row = new EmployeeListRow(employee)
            {
                IsPayrollReady = !_readinessService.HasBlockingIssues(_readinessService.Evaluate(employee, taxSetup)),
                YtdGross = thisYear.Sum(p => p.GrossPay),
                YtdNet = thisYear.Sum(p => p.NetPay),
                YtdSs = thisYear.Sum(p => p.SocialSecurityTax),
                YtdMedicare = thisYear.Sum(p => p.MedicareTax),
                LastPaycheckDate = last?.PayDate,
                LastNet = last?.NetPay ?? 0m
            };
            row.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(EmployeeListRow.IsSelected))
                    OnPropertyChanged(nameof(SelectedCountText));
            };
            rows.Add(row);
        }

        // Rows are built into a local list and swapped in only after every employee has loaded. If
        // a service call throws mid-loop, the previous roster stays.
        _allRows.Clear();
        _allRows.AddRange(rows);
        ApplyFilter();
        // Reloaded rows are new objects with IsSelected false, so any reload clears the selection.
        // The count is raised here because no row event fires for that.
        OnPropertyChanged(nameof(SelectedCountText));
    }

    private void ApplyFilterAndSave()
    {
        ApplyFilter();
        _ = SavePreferencesAsync();
    }

    private void ApplyFilter()
    {
        Employees.Clear();
        foreach (var row in _allRows.Where(Matches))
            Employees.Add(row);
        OnPropertyChanged(nameof(IsEmpty));
    }

    private bool Matches(EmployeeListRow row)
    {
        var employee = row.Employee;
        // OnLeave and Inactive employees pass only under All.
        if (string.Equals(SelectedStatusFilter, nameof(EmployeeStatus.Active), StringComparison.OrdinalIgnoreCase)
            && employee.Status != EmployeeStatus.Active)
            return false;
        if (string.Equals(SelectedStatusFilter, nameof(EmployeeStatus.Terminated), StringComparison.OrdinalIgnoreCase)
            && employee.Status != EmployeeStatus.Terminated)
            return false;

        // The query is trimmed and matched as a case-insensitive substring. For example, "12"
        // matches a phone containing 12 or an SSN last four of "1234".
        var query = SearchText.Trim();
        if (query.Length == 0)
            return true;

        return new[] { row.Name, employee.JobTitle, employee.Department, employee.StoreAssignment, employee.Email, employee.Phone, employee.SSNLast4 }
            .Any(field => !string.IsNullOrWhiteSpace(field) && field.Contains(query, StringComparison.OrdinalIgnoreCase));
    }

    private void RunSelectedPayroll()
    {
        // Takes ticked rows from the whole roster, so rows hidden by the current filter are
        // included. With none ticked, the payroll run opens without an employee list.
        var ids = _allRows.Where(r => r.IsSelected).Select(r => r.Id).ToList();
        if (ids.Count == 0)
            _shell.ShowRunPayroll();
        else
            _shell.ShowRunPayroll(ids);
    }

    private async Task DeleteAsync(EmployeeListRow row)
    {
        if (!await UiServiceLocator.Dialog.ShowConfirmAsync(AppResources.EmployeeList_DeleteEmployee, row.Name).ConfigureAwait(true))
            return;

        await _employeeService.DeleteAsync(_companyId, row.Id).ConfigureAwait(true);
        // The avatar file is removed only after the database delete succeeds.
        AvatarImageStorage.TryDeleteIfUnderAvatarsRoot(row.Employee.AvatarImagePath);
        await LoadAsync().ConfigureAwait(true);
    }

    private async Task LoadPreferencesAsync()
    {
        try
        {
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            // While this flag is set, the setters below filter but do not write the settings back.
            // The finally block clears it even when loading fails.
            _suppressPreferenceSave = true;
            SearchText = settings.EmployeeListSearchText ?? string.Empty;
            // Stored values are matched case-insensitively against the offered lists, so the
            // list's own spelling is kept. An unknown value falls back to the default.
            SelectedStatusFilter = StatusFilters.FirstOrDefault(s => string.Equals(s, settings.EmployeeListStatusFilter, StringComparison.OrdinalIgnoreCase)) ?? StatusAll;
            SelectedViewMode = ViewModes.FirstOrDefault(s => string.Equals(s, settings.EmployeeListViewMode, StringComparison.OrdinalIgnoreCase)) ?? ViewModeCards;
        }
        catch
        {
            // Unreadable settings keep the defaults.
        }
        finally
        {
            _suppressPreferenceSave = false;
        }
    }

    private async Task SavePreferencesAsync()
    {
        if (_suppressPreferenceSave)
            return;

        try
        {
            // Load, change, save keeps the other settings already stored.
            var settings = await _settingsService.LoadAsync().ConfigureAwait(true);
            settings.EmployeeListSearchText = SearchText;
            settings.EmployeeListStatusFilter = SelectedStatusFilter;
            settings.EmployeeListViewMode = SelectedViewMode;
            await _settingsService.SaveAsync(settings).ConfigureAwait(true);
        }
        catch
        {
            // Preferences are a convenience; a failed save keeps the roster working.
        }
    }
}

/// <summary>One employee on the roster with the figures its card and table row show.</summary>
public class EmployeeListRow : ViewModelBase
{
    private bool _isSelected;

    public EmployeeListRow(Employee employee)
    {
        Employee = employee;
    }

    public Employee Employee { get; }

    public Guid Id => Employee.Id;

    public string Name => string.IsNullOrWhiteSpace(Employee.FullName) ? Employee.NameOrder() : Employee.FullName;

    /// <summary>
    /// "?" when there is no name; otherwise the first letter of the trimmed name.
    /// </summary>
    public string Initial => string.IsNullOrWhiteSpace(Name) ? "?" : Name.Trim()[..1].ToUpperInvariant();

    public string StatusText => Employee.Status.ToString();

    /// <summary>
    /// Uses the salary only for salaried employees with a positive salary amount; otherwise
    /// PayRate.
    /// </summary>
    public decimal Rate => Employee.PayType == PayType.Salary && Employee.SalaryAmount > 0m ? Employee.SalaryAmount : Employee.PayRate;

    public string FrequencyText => string.Format(AppResources.EmployeeList_FrequencyFormat, Employee.PayFrequency);

    public string StoreText => string.Format(AppResources.EmployeeList_StoreFormat, Employee.StoreAssignment ?? string.Empty);

    public bool IsPayrollReady { get; init; }

    public string ReadinessText => IsPayrollReady ? AppResources.Common_Ok : AppResources.EmployeeCard_FixAllIssues;

    /// <summary>
    /// "—" when the employee has no portal user.
    /// </summary>
    public string PortalText => string.IsNullOrWhiteSpace(Employee.PortalUserId) ? "—" : Employee.PortalInviteStatus.ToString();

    public decimal YtdGross { get; init; }
    public decimal YtdNet { get; init; }
    public decimal YtdSs { get; init; }
    public decimal YtdMedicare { get; init; }
    public DateTime? LastPaycheckDate { get; init; }
    public decimal LastNet { get; init; }

    public string YtdGrossText => string.Format(AppResources.EmployeeList_YtdGrossFormat, YtdGross.ToString("C"));

    public string YtdNetText => string.Format(AppResources.EmployeeList_YtdNetFormat, YtdNet.ToString("C"));

    /// <summary>
    /// "d" and "C" format with the current culture's short date and currency.
    /// </summary>
    public string LastPaycheckText => string.Format(AppResources.EmployeeList_LastPaycheckFormat, LastPaycheckDate?.ToString("d") ?? "—");

    public string LastNetText => string.Format(AppResources.EmployeeList_LastNetFormat, LastNet.ToString("C"));

    /// <summary>Ticked rows are the ones "Run selected payroll" hands to the payroll run.</summary>
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}

using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.DirectDeposit;
using zendeDex.Models.Payroll;
using zendeDex.Models.Sync;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.DirectDeposit;
using zendeDex.Services.Payroll;
using zendeDex.Services.Portal;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.Employees;

/// <summary>
/// The employee card, for a new employee (no id) or an existing one: profile, pay setup, the
/// federal W-4 and state withholding setup, direct deposit accounts with their prenote, PTO and
/// sick balances, documents, emergency contacts, performance notes and the audit log; the sidebar
/// holds the avatar, payroll readiness, year-to-date totals, portal access and archive. Saving
/// writes the employee, tax setup and leave balances through EmployeeService, with an audit entry
/// for each pay rate or tax setup change.
/// </summary>
public class EmployeeCardViewModel : ViewModelBase
{
    private const string LockEntityName = "EmployeeCard";
    private const string W4Version2020OrLater = "2020OrLater";
    private const string W4Version2019OrEarlier = "2019OrEarlier";

    /// <summary>The stored filing status values, in the order of <see cref="FilingStatusOptions"/>.</summary>
    private static readonly string[] FilingStatusValues = { "Single", "Married Filing Jointly", "Head of Household", "Qualifying Widow(er)" };

    private readonly Guid _companyId;
    private readonly IEmployeeService _employeeService;
    private readonly IPrenoteService _prenoteService;
    private readonly IPortalManagementService _portalService;
    private readonly ICompanyService _companyService;
    private readonly IYtdCalculator _ytdCalculator;
    private readonly IWorkersCompService _workersCompService;
    private readonly IFilePickerService _filePicker;
    private readonly ICompanyShellNavigation _shell;
    private readonly IPayrollReadinessService _readinessService = new PayrollReadinessService();

    private Employee _employee;
    private EmployeeTaxSetup _taxSetup;
    private EmployeeLeaveBalances _leaveBalances;
    private Company? _company;
    private bool _isNewEmployee;
    private int _selectedTabIndex;
    private string _statusMessage = string.Empty;
    private bool _isSsnVisible;
    private bool _isReadOnlyLockMode;
    private string _lockBannerMessage = string.Empty;
    private RecordLock? _activeLock;
    private decimal _savedPayRate;
    private string _savedTaxSetupJson = string.Empty;
    private decimal _ytdGross;
    private decimal _ytdNet;
    private decimal _ytdSs;
    private decimal _ytdMedicare;
    private DirectDepositAccount? _selectedDirectDepositAccount;
    private EmployeeEmergencyContact? _selectedContact;

    public EmployeeCardViewModel(
        Guid companyId,
        Guid? employeeId,
        IEmployeeService employeeService,
        IPrenoteService prenoteService,
        IPortalManagementService portalService,
        ICompanyService companyService,
        IYtdCalculator ytdCalculator,
        IWorkersCompService workersCompService,
        IFilePickerService filePicker,
        ICompanyShellNavigation shell)
    {
        _companyId = companyId;
        _employeeService = employeeService;
        _prenoteService = prenoteService;
        _portalService = portalService;
        _companyService = companyService;
        _ytdCalculator = ytdCalculator;
        _workersCompService = workersCompService;
        _filePicker = filePicker;
        _shell = shell;
        _isNewEmployee = employeeId is null || employeeId == Guid.Empty;
        _employee = new Employee
        {
            Id = employeeId ?? Guid.Empty,
            CompanyId = companyId,
            Status = EmployeeStatus.Active,
            IsActive = true,
            PayFrequency = PayFrequency.Biweekly
        };
        _taxSetup = new EmployeeTaxSetup { FederalW4Version = W4Version2020OrLater };
        _leaveBalances = new EmployeeLeaveBalances();

        ReadinessIssues = new ObservableCollection<ReadinessIssue>();
        DirectDepositAccounts = new ObservableCollection<DirectDepositAccount>();
        Documents = new ObservableCollection<EmployeeDocument>();
        EmergencyContacts = new ObservableCollection<EmployeeEmergencyContact>();
        PerformanceNotes = new ObservableCollection<EmployeePerformanceNote>();
        AuditLogs = new ObservableCollection<EmployeeAuditLog>();

        SelectTabCommand = new RelayCommand(p =>
        {
            if (p is int i) SelectedTabIndex = i;
            else if (p != null && int.TryParse(p.ToString(), out var parsed)) SelectedTabIndex = parsed;
        });
        SaveCommand = new AsyncRelayCommand(SaveAsync);
        BackCommand = new AsyncRelayCommand(BackAsync);
        ToggleSsnCommand = new RelayCommand(() => IsSsnVisible = !IsSsnVisible);
        FixAllIssuesCommand = new RelayCommand(FixAllIssues);
        ArchiveCommand = new AsyncRelayCommand(ArchiveAsync);
        PickEmployeeAvatarCommand = new AsyncRelayCommand(() => SetAvatarFromAsync(CameraCaptureService.PickPhotoFromFileAsync()));
        CaptureEmployeeAvatarCommand = new AsyncRelayCommand(() => SetAvatarFromAsync(CapturePhotoAsync()));
        ClearEmployeeAvatarCommand = new AsyncRelayCommand(ClearAvatarAsync);
        SaveDirectDepositCommand = new AsyncRelayCommand(SaveDirectDepositAsync);
        MarkPrenoteApprovedCommand = new AsyncRelayCommand(MarkPrenoteApprovedAsync);
        DeleteDirectDepositCommand = new AsyncRelayCommand(DeleteDirectDepositAsync);
        AddContactCommand = new AsyncRelayCommand(AddContactAsync);
        DeleteContactCommand = new AsyncRelayCommand(DeleteContactAsync);
        AddPerformanceNoteCommand = new AsyncRelayCommand(AddPerformanceNoteAsync);
        UploadDocumentCommand = new AsyncRelayCommand(UploadDocumentAsync);
        ResetPortalAccessCommand = new AsyncRelayCommand(ResetPortalAccessAsync);
        DisablePortalAccessCommand = new AsyncRelayCommand(DisablePortalAccessAsync);
        RequestLockCommand = new AsyncRelayCommand(() => AcquireRecordLockAsync(requestOverrideIfExpired: true));

        _ = LoadAsync();
    }

    /// <summary>The employee being edited; the profile and pay fields bind to it directly.</summary>
    public Employee Employee
    {
        get => _employee;
        private set => SetProperty(ref _employee, value);
    }

    /// <summary>The federal W-4 and state withholding setup.</summary>
    public EmployeeTaxSetup TaxSetup
    {
        get => _taxSetup;
        private set => SetProperty(ref _taxSetup, value);
    }

    public EmployeeLeaveBalances LeaveBalances
    {
        get => _leaveBalances;
        private set => SetProperty(ref _leaveBalances, value);
    }

    public bool IsNewEmployee
    {
        get => _isNewEmployee;
        private set
        {
            if (!SetProperty(ref _isNewEmployee, value))
                return;
            OnPropertyChanged(nameof(ShowExistingEmployeeActions));
            OnPropertyChanged(nameof(ShowYtdPayrollSummary));
            OnPropertyChanged(nameof(ShowEmployeePortalSummary));
            OnPropertyChanged(nameof(PageTitle));
        }
    }

    public bool ShowExistingEmployeeActions => !IsNewEmployee;

    public string PageTitle => IsNewEmployee ? AppResources.EmployeeCard_NewEmployeeCard : AppResources.EmployeeCard_PageTitle;

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set => SetProperty(ref _selectedTabIndex, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public IReadOnlyList<EmployeeStatus> Statuses { get; } = Enum.GetValues<EmployeeStatus>();
    public IReadOnlyList<EmployeeGender> Genders { get; } = Enum.GetValues<EmployeeGender>();
    public IReadOnlyList<EmploymentType> EmploymentTypes { get; } = Enum.GetValues<EmploymentType>();
    public IReadOnlyList<PayType> PayTypes { get; } = Enum.GetValues<PayType>();
    public IReadOnlyList<PayFrequency> PayFrequencies { get; } = Enum.GetValues<PayFrequency>();
    public IReadOnlyList<EmployeeAccrualMethod> AccrualMethods { get; } = Enum.GetValues<EmployeeAccrualMethod>();
    public IReadOnlyList<DirectDepositAccountType> AccountTypes { get; } = Enum.GetValues<DirectDepositAccountType>();
    public IReadOnlyList<DepositAllocationType> DepositTypes { get; } = Enum.GetValues<DepositAllocationType>();
    public IReadOnlyList<EmployeePerformanceCategory> NoteCategories { get; } = Enum.GetValues<EmployeePerformanceCategory>();

    /// <summary>The company's active workers' comp class codes, for the pay setup's class code picker.</summary>
    public IReadOnlyList<WorkersCompClassCode> WorkersCompClassCodes { get; private set; } = [];

    /// <summary>The employee's class code; the run prices the workers' comp premium by it.</summary>
    public WorkersCompClassCode? SelectedWorkersCompClassCode
    {
        get => WorkersCompClassCodes.FirstOrDefault(x => x.Id == Employee.WorkersCompClassCodeId);
        set
        {
            if (value is null || value.Id == Employee.WorkersCompClassCodeId)
                return;
            Employee.WorkersCompClassCodeId = value.Id;
            OnPropertyChanged();
        }
    }

    public string EmployeeNameDisplay
    {
        get
        {
            var name = string.Join(" ", new[] { Employee.FirstName, Employee.LastName }.Where(x => !string.IsNullOrWhiteSpace(x)));
            if (string.IsNullOrWhiteSpace(name))
                name = Employee.FullName;
            return string.IsNullOrWhiteSpace(name) ? AppResources.EmployeeCard_NewEmployee : name;
        }
    }

    public string EmployeeStatusDisplay => Employee.Status switch
    {
        EmployeeStatus.Inactive => AppResources.EmployeeCard_StatusArchived,
        EmployeeStatus.Terminated => AppResources.EmployeeCard_StatusTerminated,
        EmployeeStatus.OnLeave => AppResources.EmployeeCard_StatusOnLeave,
        _ => AppResources.Common_Active
    };

    /// <summary>The SSN field shows its digits only while the eye toggle is on.</summary>
    public bool IsSsnVisible
    {
        get => _isSsnVisible;
        set
        {
            if (SetProperty(ref _isSsnVisible, value))
            {
                OnPropertyChanged(nameof(IsSsnHidden));
                OnPropertyChanged(nameof(SsnToggleText));
            }
        }
    }

    public bool IsSsnHidden => !IsSsnVisible;

    public string SsnToggleText => IsSsnVisible ? AppResources.EmployeeCard_HideSsn : AppResources.EmployeeCard_ShowSsn;

    // Avatar

    public ImageSource? EmployeeAvatarSource => HasAvatarImage ? ImageSource.FromFile(Employee.AvatarImagePath) : null;

    public bool HasAvatarImage => !string.IsNullOrWhiteSpace(Employee.AvatarImagePath) && File.Exists(Employee.AvatarImagePath);

    public bool ShowAvatarPlaceholder => !HasAvatarImage;

    public string AvatarInitial => EmployeeNameDisplay.Trim() is { Length: > 0 } name && !IsNewEmployee ? name[..1].ToUpperInvariant() : "?";

    // Tax setup

    public IReadOnlyList<string> FilingStatusOptions { get; } = new[]
    {
        AppResources.EmployeeCard_FilingStatusSingle,
        AppResources.EmployeeCard_FilingStatusMarriedJointly,
        AppResources.EmployeeCard_FilingStatusHoh,
        AppResources.EmployeeCard_FilingStatusQualifyingWidowEr
    };

    public int SelectedFilingStatusIndex
    {
        get => Array.FindIndex(FilingStatusValues, v => string.Equals(v, TaxSetup.FilingStatus?.Trim(), StringComparison.OrdinalIgnoreCase));
        set
        {
            if (value < 0 || value >= FilingStatusValues.Length || FilingStatusValues[value] == TaxSetup.FilingStatus)
                return;
            TaxSetup.FilingStatus = FilingStatusValues[value];
            OnPropertyChanged();
            RunReadinessCheck();
        }
    }

    public IReadOnlyList<string> W4VersionOptions { get; } = new[]
    {
        AppResources.EmployeeCard_W4Version2020OrLater,
        AppResources.EmployeeCard_W4Version2019OrEarlier
    };

    public int SelectedW4VersionIndex
    {
        get => IsLegacyW4 ? 1 : 0;
        set
        {
            if (value is < 0 or > 1 || value == SelectedW4VersionIndex)
                return;
            TaxSetup.FederalW4Version = value == 1 ? W4Version2019OrEarlier : W4Version2020OrLater;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsLegacyW4));
            OnPropertyChanged(nameof(IsCurrentW4));
        }
    }

    /// <summary>A 2019-or-earlier W-4: allowances and "withhold as single" instead of steps 2-4.</summary>
    public bool IsLegacyW4 => FederalWithholdingEngine.IsLegacyW4(TaxSetup);

    public bool IsCurrentW4 => !IsLegacyW4;

    public bool W4OnFile
    {
        get => TaxSetup.W4OnFile;
        set
        {
            if (TaxSetup.W4OnFile == value)
                return;
            TaxSetup.W4OnFile = value;
            OnPropertyChanged();
            RunReadinessCheck();
        }
    }

    /// <summary>The state status: a filing status, or Exempt to withhold no state or local tax.</summary>
    public IReadOnlyList<string> StateTaxStatusOptions { get; } = FilingStatusValues.Append("Exempt").ToArray();

    /// <summary>The work state: the employee's address state, else the company's.</summary>
    public string WorkState => WorkStateResolver.ResolveWorkStateCode(Employee, _company) ?? string.Empty;

    public string StateWithholdingAllowancesHint => WorkState switch
    {
        "IL" => AppResources.EmployeeCard_StateWithholdingAllowancesHint_Il,
        "IN" => AppResources.EmployeeCard_StateWithholdingAllowancesHint_In,
        "MD" => AppResources.EmployeeCard_StateWithholdingAllowancesHint_Md,
        "MI" => AppResources.EmployeeCard_StateWithholdingAllowancesHint_Mi,
        "MS" => AppResources.EmployeeCard_StateWithholdingAllowancesHint_Ms,
        "OK" => AppResources.EmployeeCard_StateWithholdingAllowancesHint_Ok,
        "SC" => AppResources.EmployeeCard_StateWithholdingAllowancesHint_Sc,
        _ => AppResources.EmployeeCard_StateWithholdingAllowancesHint
    };

    /// <summary>MD, PA, IN and OH withhold a local wage tax by the jurisdiction code.</summary>
    public bool ShowLocalJurisdiction => StateLocalWithholdingSupport.SupportsLocalWageTax(WorkState);

    public string LocalJurisdictionLabel => WorkState switch
    {
        "PA" => AppResources.EmployeeCard_PaLocalEitJurisdiction,
        "IN" => AppResources.EmployeeCard_InCountyJurisdiction,
        "OH" => AppResources.EmployeeCard_OhLocalJurisdiction,
        _ => AppResources.EmployeeCard_MdLocalJurisdiction
    };

    public string LocalJurisdictionHint => WorkState switch
    {
        "PA" => AppResources.EmployeeCard_PaLocalEitJurisdictionHint,
        "IN" => AppResources.EmployeeCard_InCountyJurisdictionHint,
        "OH" => AppResources.EmployeeCard_OhLocalJurisdictionHint,
        _ => AppResources.EmployeeCard_MdLocalJurisdictionHint
    };

    /// <summary>The address state; the state withholding hints follow it.</summary>
    public string AddressState
    {
        get => Employee.AddressState ?? string.Empty;
        set
        {
            if (Employee.AddressState == value)
                return;
            Employee.AddressState = value;
            OnPropertyChanged();
            NotifyWorkStateChanged();
        }
    }

    // Readiness and year to date

    public ObservableCollection<ReadinessIssue> ReadinessIssues { get; }

    public string ReadinessCompletionText =>
        $"{ReadinessIssues.Count(i => i.State == ReadinessState.Completed)}/{ReadinessIssues.Count}";

    public bool ShowYtdPayrollSummary => !IsNewEmployee;

    public decimal YtdGross { get => _ytdGross; private set => SetProperty(ref _ytdGross, value); }
    public decimal YtdNet { get => _ytdNet; private set => SetProperty(ref _ytdNet, value); }
    public decimal YtdSs { get => _ytdSs; private set => SetProperty(ref _ytdSs, value); }
    public decimal YtdMedicare { get => _ytdMedicare; private set => SetProperty(ref _ytdMedicare, value); }

    // Portal

    public bool ShowEmployeePortalSummary => !IsNewEmployee && !string.IsNullOrWhiteSpace(Employee.PortalUserId);

    public string PortalStatusDisplay => string.Format(AppResources.EmployeeCard_PortalStatusFormat, Employee.PortalInviteStatus);

    // Direct deposit

    public ObservableCollection<DirectDepositAccount> DirectDepositAccounts { get; }

    public DirectDepositAccount? SelectedDirectDepositAccount
    {
        get => _selectedDirectDepositAccount;
        set => SetProperty(ref _selectedDirectDepositAccount, value);
    }

    public string NewBankName { get; set; } = string.Empty;
    public string NewRoutingNumber { get; set; } = string.Empty;
    public string NewAccountNumber { get; set; } = string.Empty;
    public DirectDepositAccountType NewAccountType { get; set; }
    public DepositAllocationType NewDepositType { get; set; } = DepositAllocationType.Remainder;
    public decimal NewDepositValue { get; set; }

    // Contacts, notes, documents, audit

    public ObservableCollection<EmployeeEmergencyContact> EmergencyContacts { get; }

    public EmployeeEmergencyContact? SelectedContact
    {
        get => _selectedContact;
        set => SetProperty(ref _selectedContact, value);
    }

    public string NewContactName { get; set; } = string.Empty;
    public string NewContactPhone { get; set; } = string.Empty;
    public string NewContactRelationship { get; set; } = string.Empty;
    public bool NewContactIsPrimary { get; set; }

    public ObservableCollection<EmployeePerformanceNote> PerformanceNotes { get; }

    public string NewNoteText { get; set; } = string.Empty;
    public EmployeePerformanceCategory NewNoteCategory { get; set; }

    public ObservableCollection<EmployeeDocument> Documents { get; }

    public ObservableCollection<EmployeeAuditLog> AuditLogs { get; }

    // Record lock

    public bool IsReadOnlyLockMode
    {
        get => _isReadOnlyLockMode;
        private set
        {
            if (SetProperty(ref _isReadOnlyLockMode, value))
            {
                OnPropertyChanged(nameof(IsEditEnabled));
                OnPropertyChanged(nameof(LockIndicatorText));
            }
        }
    }

    public bool IsEditEnabled => !IsReadOnlyLockMode;

    public string LockIndicatorText => IsReadOnlyLockMode ? AppResources.EmployeeCard_LockIndicatorLocked : AppResources.EmployeeCard_LockIndicatorFree;

    public string LockBannerMessage
    {
        get => _lockBannerMessage;
        private set => SetProperty(ref _lockBannerMessage, value);
    }

    public ICommand SelectTabCommand { get; }
    public ICommand SaveCommand { get; }
    public ICommand BackCommand { get; }
    public ICommand ToggleSsnCommand { get; }
    public ICommand FixAllIssuesCommand { get; }
    public ICommand ArchiveCommand { get; }
    public ICommand PickEmployeeAvatarCommand { get; }
    public ICommand CaptureEmployeeAvatarCommand { get; }
    public ICommand ClearEmployeeAvatarCommand { get; }
    public ICommand SaveDirectDepositCommand { get; }
    public ICommand MarkPrenoteApprovedCommand { get; }
    public ICommand DeleteDirectDepositCommand { get; }
    public ICommand AddContactCommand { get; }
    public ICommand DeleteContactCommand { get; }
    public ICommand AddPerformanceNoteCommand { get; }
    public ICommand UploadDocumentCommand { get; }
    public ICommand ResetPortalAccessCommand { get; }
    public ICommand DisablePortalAccessCommand { get; }
    public ICommand RequestLockCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            _company = await _companyService.GetByIdAsync(_companyId).ConfigureAwait(true);
            WorkersCompClassCodes = await _workersCompService.GetActiveClassCodesAsync(_companyId).ConfigureAwait(true);
            OnPropertyChanged(nameof(WorkersCompClassCodes));
            if (!IsNewEmployee)
            {
                var employee = await _employeeService.GetByIdAsync(_companyId, Employee.Id).ConfigureAwait(true);
                if (employee is not null)
                    Employee = employee;
                TaxSetup = await _employeeService.GetTaxSetupAsync(_companyId, Employee.Id).ConfigureAwait(true)
                           ?? new EmployeeTaxSetup { EmployeeId = Employee.Id };
                if (string.IsNullOrWhiteSpace(TaxSetup.FederalW4Version))
                    TaxSetup.FederalW4Version = W4Version2020OrLater;
                LeaveBalances = await _employeeService.GetLeaveBalancesAsync(_companyId, Employee.Id).ConfigureAwait(true)
                                ?? new EmployeeLeaveBalances { EmployeeId = Employee.Id };
                await ReloadRecordsAsync().ConfigureAwait(true);
                await RefreshYtdAsync().ConfigureAwait(true);
                await AcquireRecordLockAsync().ConfigureAwait(true);
            }

            _savedPayRate = Employee.PayRate;
            _savedTaxSetupJson = JsonSerializer.Serialize(TaxSetup);
            RefreshEmployeeDisplays();
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.EmployeeCard_StatusLoadFailedFormat, ex.Message);
        }
    }

    private async Task ReloadRecordsAsync()
    {
        Replace(DirectDepositAccounts, await _employeeService.GetDirectDepositAccountsAsync(_companyId, Employee.Id).ConfigureAwait(true));
        Replace(Documents, await _employeeService.GetDocumentsAsync(_companyId, Employee.Id).ConfigureAwait(true));
        Replace(EmergencyContacts, await _employeeService.GetEmergencyContactsAsync(_companyId, Employee.Id).ConfigureAwait(true));
        Replace(PerformanceNotes, await _employeeService.GetPerformanceNotesAsync(_companyId, Employee.Id).ConfigureAwait(true));
        Replace(AuditLogs, await _employeeService.GetAuditLogsAsync(_companyId, Employee.Id).ConfigureAwait(true));
    }

    private static void Replace<T>(ObservableCollection<T> target, IEnumerable<T> items)
    {
        target.Clear();
        foreach (var item in items)
            target.Add(item);
    }

    private async Task RefreshYtdAsync()
    {
        var ytd = await _ytdCalculator.GetYtdAsync(_companyId, Employee.Id, DateTime.Today.Year, DateTime.Today.AddDays(1).AddTicks(-1)).ConfigureAwait(true);
        YtdGross = ytd.Gross;
        YtdNet = ytd.Net;
        YtdSs = ytd.Ss;
        YtdMedicare = ytd.Medicare;
    }

    private void RefreshEmployeeDisplays()
    {
        OnPropertyChanged(nameof(Employee));
        OnPropertyChanged(nameof(TaxSetup));
        OnPropertyChanged(nameof(LeaveBalances));
        OnPropertyChanged(nameof(EmployeeNameDisplay));
        OnPropertyChanged(nameof(EmployeeStatusDisplay));
        OnPropertyChanged(nameof(AddressState));
        OnPropertyChanged(nameof(SelectedFilingStatusIndex));
        OnPropertyChanged(nameof(SelectedW4VersionIndex));
        OnPropertyChanged(nameof(IsLegacyW4));
        OnPropertyChanged(nameof(IsCurrentW4));
        OnPropertyChanged(nameof(W4OnFile));
        OnPropertyChanged(nameof(SelectedWorkersCompClassCode));
        OnPropertyChanged(nameof(ShowEmployeePortalSummary));
        OnPropertyChanged(nameof(PortalStatusDisplay));
        NotifyAvatarChanged();
        NotifyWorkStateChanged();
        RunReadinessCheck();
    }

    private void NotifyWorkStateChanged()
    {
        OnPropertyChanged(nameof(WorkState));
        OnPropertyChanged(nameof(StateWithholdingAllowancesHint));
        OnPropertyChanged(nameof(ShowLocalJurisdiction));
        OnPropertyChanged(nameof(LocalJurisdictionLabel));
        OnPropertyChanged(nameof(LocalJurisdictionHint));
    }

    private void NotifyAvatarChanged()
    {
        OnPropertyChanged(nameof(EmployeeAvatarSource));
        OnPropertyChanged(nameof(HasAvatarImage));
        OnPropertyChanged(nameof(ShowAvatarPlaceholder));
        OnPropertyChanged(nameof(AvatarInitial));
    }

    private void RunReadinessCheck()
    {
        Replace(ReadinessIssues, _readinessService.Evaluate(Employee, TaxSetup));
        OnPropertyChanged(nameof(ReadinessCompletionText));
    }

    private void FixAllIssues()
    {
        _readinessService.FixIssues(Employee);
        RefreshEmployeeDisplays();
        StatusMessage = AppResources.EmployeeCard_StatusPayrollReadinessDefaultsApplied;
    }

    private async Task SaveAsync()
    {
        if (IsReadOnlyLockMode)
        {
            StatusMessage = AppResources.EmployeeCard_StatusRecordLocked;
            return;
        }

        if (string.IsNullOrWhiteSpace(Employee.FirstName) || string.IsNullOrWhiteSpace(Employee.LastName))
        {
            StatusMessage = AppResources.EmployeeCard_StatusFirstLastNameRequired;
            return;
        }

        try
        {
            Employee.FullName = $"{Employee.FirstName.Trim()} {Employee.LastName.Trim()}";
            Employee.IsActive = Employee.Status == EmployeeStatus.Active;
            if (IsNewEmployee)
            {
                Employee.Id = Guid.NewGuid();
                Employee.CompanyId = _companyId;
                await _employeeService.AddAsync(_companyId, Employee).ConfigureAwait(true);
                IsNewEmployee = false;
                await AcquireRecordLockAsync().ConfigureAwait(true);
            }
            else
            {
                await _employeeService.UpdateAsync(_companyId, Employee).ConfigureAwait(true);
                if (Employee.PayRate != _savedPayRate)
                {
                    await AddAuditAsync(AppResources.EmployeeCard_AuditActionPayRateChanged,
                        string.Format(AppResources.EmployeeCard_AuditDetailPayRateChangedFormat, $"{_savedPayRate:C} -> {Employee.PayRate:C}")).ConfigureAwait(true);
                }
            }

            TaxSetup.EmployeeId = Employee.Id;
            await _employeeService.SaveTaxSetupAsync(_companyId, TaxSetup).ConfigureAwait(true);
            var taxSetupJson = JsonSerializer.Serialize(TaxSetup);
            if (taxSetupJson != _savedTaxSetupJson)
            {
                await AddAuditAsync(AppResources.EmployeeCard_AuditActionTaxSetupChanged,
                    string.Format(AppResources.EmployeeCard_AuditDetailTaxSetupChangedFormat,
                        $"{TaxSetup.FilingStatus}, W-4 {TaxSetup.FederalW4Version}, {WorkState} {TaxSetup.StateTaxStatus}")).ConfigureAwait(true);
            }

            LeaveBalances.EmployeeId = Employee.Id;
            await _employeeService.SaveLeaveBalancesAsync(_companyId, LeaveBalances).ConfigureAwait(true);

            _savedPayRate = Employee.PayRate;
            _savedTaxSetupJson = taxSetupJson;
            await ReloadRecordsAsync().ConfigureAwait(true);
            RefreshEmployeeDisplays();
            StatusMessage = _readinessService.HasBlockingIssues(ReadinessIssues)
                ? AppResources.EmployeeCard_StatusSavedNotEligible
                : AppResources.EmployeeCard_StatusSavedEligible;
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.EmployeeCard_StatusSaveFailedFormat, ex.Message);
        }
    }

    /// <summary>Archiving keeps the employee and history but takes them off the active roster and payroll.</summary>
    private async Task ArchiveAsync()
    {
        if (IsNewEmployee || IsReadOnlyLockMode)
            return;

        Employee.Status = EmployeeStatus.Inactive;
        Employee.IsActive = false;
        await _employeeService.UpdateAsync(_companyId, Employee).ConfigureAwait(true);
        await AddAuditAsync(AppResources.EmployeeCard_AuditActionArchived, AppResources.EmployeeCard_AuditDetailArchived).ConfigureAwait(true);
        await ReloadRecordsAsync().ConfigureAwait(true);
        RefreshEmployeeDisplays();
        StatusMessage = AppResources.EmployeeCard_StatusArchived;
    }

    private async Task BackAsync()
    {
        await ReleaseLockAsync().ConfigureAwait(true);
        _shell.ShowEmployeeList();
    }

    /// <summary>
    /// A new account waits for its prenote: it is saved with the prenote pending and is paid only
    /// once the prenote is approved.
    /// </summary>
    private async Task SaveDirectDepositAsync()
    {
        if (IsNewEmployee || IsReadOnlyLockMode
            || string.IsNullOrWhiteSpace(NewRoutingNumber) || string.IsNullOrWhiteSpace(NewAccountNumber))
            return;

        var accountNumber = NewAccountNumber.Trim();
        var account = new DirectDepositAccount
        {
            Id = Guid.NewGuid(),
            EmployeeId = Employee.Id,
            BankName = NewBankName.Trim(),
            RoutingNumberEncrypted = NewRoutingNumber.Trim(),
            AccountNumberEncrypted = accountNumber,
            AccountType = NewAccountType,
            DepositType = NewDepositType,
            DepositValue = NewDepositValue,
            PrenoteStatus = PrenoteStatus.NotSent
        };
        await _employeeService.SaveDirectDepositAccountAsync(_companyId, account).ConfigureAwait(true);
        Employee.DirectDepositEnabled = true;
        await _employeeService.UpdateAsync(_companyId, Employee).ConfigureAwait(true);
        await _prenoteService.MarkPendingAsync(_companyId, Employee.Id, account.Id).ConfigureAwait(true);
        await AddAuditAsync(AppResources.EmployeeCard_AuditActionBankInfoChanged,
            string.Format(AppResources.EmployeeCard_AuditDetailBankInfoChangedFormat,
                $"{account.BankName} ****{accountNumber[^Math.Min(4, accountNumber.Length)..]}")).ConfigureAwait(true);

        NewBankName = NewRoutingNumber = NewAccountNumber = string.Empty;
        NewDepositValue = 0m;
        OnPropertyChanged(nameof(NewBankName));
        OnPropertyChanged(nameof(NewRoutingNumber));
        OnPropertyChanged(nameof(NewAccountNumber));
        OnPropertyChanged(nameof(NewDepositValue));
        await ReloadRecordsAsync().ConfigureAwait(true);
        StatusMessage = AppResources.EmployeeCard_StatusDirectDepositSaved;
    }

    private async Task MarkPrenoteApprovedAsync()
    {
        if (SelectedDirectDepositAccount is not { } account || IsReadOnlyLockMode)
            return;

        await _prenoteService.ApproveAsync(_companyId, Employee.Id, account.Id).ConfigureAwait(true);
        await ReloadRecordsAsync().ConfigureAwait(true);
        StatusMessage = AppResources.EmployeeCard_StatusPrenoteApproved;
    }

    private async Task DeleteDirectDepositAsync()
    {
        if (SelectedDirectDepositAccount is not { } account || IsReadOnlyLockMode)
            return;

        await _employeeService.DeleteDirectDepositAccountAsync(_companyId, account.Id).ConfigureAwait(true);
        await AddAuditAsync(AppResources.EmployeeCard_AuditActionBankInfoChanged,
            string.Format(AppResources.EmployeeCard_AuditDetailBankInfoChangedFormat, $"{account.BankName} {AppResources.Common_Delete}")).ConfigureAwait(true);
        SelectedDirectDepositAccount = null;
        await ReloadRecordsAsync().ConfigureAwait(true);
        Employee.DirectDepositEnabled = DirectDepositAccounts.Count > 0;
        await _employeeService.UpdateAsync(_companyId, Employee).ConfigureAwait(true);
    }

    private async Task AddContactAsync()
    {
        if (IsNewEmployee || IsReadOnlyLockMode || string.IsNullOrWhiteSpace(NewContactName))
            return;

        var contact = new EmployeeEmergencyContact
        {
            Id = Guid.NewGuid(),
            EmployeeId = Employee.Id,
            Name = NewContactName.Trim(),
            Phone = NewContactPhone.Trim(),
            Relationship = NewContactRelationship.Trim(),
            IsPrimary = NewContactIsPrimary
        };
        await _employeeService.SaveEmergencyContactAsync(_companyId, contact).ConfigureAwait(true);
        await AddAuditAsync(AppResources.EmployeeCard_AuditActionEmergencyContactAdded,
            string.Format(AppResources.EmployeeCard_AuditDetailEmergencyContactAddedFormat, contact.Name)).ConfigureAwait(true);

        NewContactName = NewContactPhone = NewContactRelationship = string.Empty;
        NewContactIsPrimary = false;
        OnPropertyChanged(nameof(NewContactName));
        OnPropertyChanged(nameof(NewContactPhone));
        OnPropertyChanged(nameof(NewContactRelationship));
        OnPropertyChanged(nameof(NewContactIsPrimary));
        await ReloadRecordsAsync().ConfigureAwait(true);
    }

    private async Task DeleteContactAsync()
    {
        if (SelectedContact is not { } contact || IsReadOnlyLockMode)
            return;

        await _employeeService.DeleteEmergencyContactAsync(_companyId, contact.Id).ConfigureAwait(true);
        await AddAuditAsync(AppResources.EmployeeCard_AuditActionEmergencyContactDeleted,
            string.Format(AppResources.EmployeeCard_AuditDetailEmergencyContactDeletedFormat, contact.Name)).ConfigureAwait(true);
        SelectedContact = null;
        await ReloadRecordsAsync().ConfigureAwait(true);
    }

    private async Task AddPerformanceNoteAsync()
    {
        if (IsNewEmployee || IsReadOnlyLockMode || string.IsNullOrWhiteSpace(NewNoteText))
            return;

        await _employeeService.AddPerformanceNoteAsync(_companyId, new EmployeePerformanceNote
        {
            NoteId = Guid.NewGuid(),
            EmployeeId = Employee.Id,
            Category = NewNoteCategory,
            Date = DateTime.Now,
            EnteredBy = Environment.UserName,
            NoteText = NewNoteText.Trim()
        }).ConfigureAwait(true);
        await AddAuditAsync(AppResources.EmployeeCard_AuditActionPerformanceNoteAdded, NewNoteCategory.ToString()).ConfigureAwait(true);

        NewNoteText = string.Empty;
        OnPropertyChanged(nameof(NewNoteText));
        await ReloadRecordsAsync().ConfigureAwait(true);
    }

    /// <summary>Copies a picked file into the employee's documents folder and lists it on the card.</summary>
    private async Task UploadDocumentAsync()
    {
        if (IsNewEmployee || IsReadOnlyLockMode)
            return;

        var source = await _filePicker.PickOpenFileAsync(
            AppResources.EmployeeCard_UploadEmployeeDocument,
            new[] { (AppResources.EmployeeCard_UploadEmployeeDocumentFilter, (IReadOnlyList<string>)new[] { "pdf", "png", "jpg", "jpeg", "doc", "docx" }) }).ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(source))
            return;

        var folder = Path.Combine(LocalBackupService.GetCompanyDocumentsFolder(_companyId), "Employees", Employee.Id.ToString("N"));
        Directory.CreateDirectory(folder);
        var fileName = Path.GetFileName(source);
        var target = Path.Combine(folder, $"{Guid.NewGuid():N}_{fileName}");
        File.Copy(source, target);

        await _employeeService.AddDocumentAsync(_companyId, new EmployeeDocument
        {
            Id = Guid.NewGuid(),
            EmployeeId = Employee.Id,
            DocumentType = EmployeeDocumentType.Other,
            FileName = fileName,
            FilePath = target,
            UploadedAt = DateTime.UtcNow,
            UploadedBy = Environment.UserName
        }).ConfigureAwait(true);
        await AddAuditAsync(AppResources.EmployeeCard_AuditActionDocumentUploaded, fileName).ConfigureAwait(true);
        await ReloadRecordsAsync().ConfigureAwait(true);
    }

    /// <summary>A new temporary portal password; the status line shows it to hand to the employee.</summary>
    private async Task ResetPortalAccessAsync()
    {
        if (IsNewEmployee || string.IsNullOrWhiteSpace(Employee.PortalUserId))
            return;

        var tempPassword = await _portalService.ResetPasswordAsync(_companyId, Employee.PortalUserId).ConfigureAwait(true);
        await AddAuditAsync(AppResources.EmployeeCard_AuditActionPortalReset, AppResources.EmployeeCard_AuditDetailPortalReset).ConfigureAwait(true);
        await ReloadPortalStatusAsync().ConfigureAwait(true);
        StatusMessage = string.Format(AppResources.EmployeeCard_StatusPortalPasswordResetFormat, tempPassword);
    }

    private async Task DisablePortalAccessAsync()
    {
        if (IsNewEmployee || string.IsNullOrWhiteSpace(Employee.PortalUserId))
            return;

        await _portalService.DisableAccessAsync(_companyId, Employee.PortalUserId).ConfigureAwait(true);
        await AddAuditAsync(AppResources.EmployeeCard_AuditActionPortalDisabled, AppResources.EmployeeCard_AuditDetailPortalDisabled).ConfigureAwait(true);
        await ReloadPortalStatusAsync().ConfigureAwait(true);
        StatusMessage = AppResources.EmployeeCard_StatusPortalAccessDisabled;
    }

    private async Task ReloadPortalStatusAsync()
    {
        var fresh = await _employeeService.GetByIdAsync(_companyId, Employee.Id).ConfigureAwait(true);
        if (fresh is not null)
        {
            Employee.PortalInviteStatus = fresh.PortalInviteStatus;
            Employee.PortalStatus = fresh.PortalStatus;
            Employee.LastPortalAccess = fresh.LastPortalAccess;
        }

        await ReloadRecordsAsync().ConfigureAwait(true);
        OnPropertyChanged(nameof(PortalStatusDisplay));
        OnPropertyChanged(nameof(ShowEmployeePortalSummary));
    }

    /// <summary>The platform camera: where the device has none, the file picker stands in for it.</summary>
    private static async Task<string?> CapturePhotoAsync()
    {
        try
        {
            return await CameraCaptureService.CapturePhotoToTempFileAsync(CameraCaptureService.ResolveOwnerWindow()).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is NotSupportedException or NotImplementedException or Microsoft.Maui.ApplicationModel.FeatureNotSupportedException)
        {
            return await CameraCaptureService.PickPhotoFromFileAsync().ConfigureAwait(true);
        }
    }

    private async Task SetAvatarFromAsync(Task<string?> pickTask)
    {
        var source = await pickTask.ConfigureAwait(true);
        if (string.IsNullOrWhiteSpace(source) || IsNewEmployee || IsReadOnlyLockMode)
            return;

        var previous = Employee.AvatarImagePath;
        Employee.AvatarImagePath = AvatarImageStorage.CopyIntoEmployeeAvatar(_companyId, Employee.Id, source);
        if (!string.Equals(previous, Employee.AvatarImagePath, StringComparison.OrdinalIgnoreCase))
            AvatarImageStorage.TryDeleteIfUnderAvatarsRoot(previous);
        await _employeeService.UpdateAsync(_companyId, Employee).ConfigureAwait(true);
        NotifyAvatarChanged();
    }

    private async Task ClearAvatarAsync()
    {
        if (IsNewEmployee || IsReadOnlyLockMode || string.IsNullOrWhiteSpace(Employee.AvatarImagePath))
            return;

        AvatarImageStorage.TryDeleteIfUnderAvatarsRoot(Employee.AvatarImagePath);
        Employee.AvatarImagePath = null;
        await _employeeService.UpdateAsync(_companyId, Employee).ConfigureAwait(true);
        NotifyAvatarChanged();
    }

    private Task AddAuditAsync(string action, string details) =>
        _employeeService.AddAuditLogAsync(_companyId, new EmployeeAuditLog
        {
            Id = Guid.NewGuid(),
            EmployeeId = Employee.Id,
            Action = action,
            ChangedBy = Environment.UserName,
            Details = details,
            Timestamp = DateTime.UtcNow
        });

    /// <summary>
    /// Takes the card's edit lock; while another user or device holds it the card is read-only
    /// and the banner names the holder. Without a lock service the card edits in offline safe mode.
    /// </summary>
    private async Task AcquireRecordLockAsync(bool requestOverrideIfExpired = false)
    {
        if (IsNewEmployee)
            return;

        if (App.LockService is null)
        {
            LockBannerMessage = AppResources.EmployeeCard_LockBannerOfflineSafeMode;
            return;
        }

        var result = await App.LockService.AcquireLockAsync(
            _companyId,
            entityName: LockEntityName,
            entityId: Employee.Id.ToString("N"),
            lockType: RecordLockType.Record,
            requestOverrideIfExpired: requestOverrideIfExpired).ConfigureAwait(true);

        _activeLock = result.Lock;
        var heldHere = result.Lock is not null
            && string.Equals(result.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(result.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
        IsReadOnlyLockMode = !result.Granted || !heldHere;
        LockBannerMessage = IsReadOnlyLockMode && result.Lock is not null
            ? string.Format(AppResources.EmployeeCard_LockBannerEditedByFormat, $"{result.Lock.LockedByUserId} ({result.Lock.LockedByDeviceId})")
            : string.Empty;
    }

    private async Task ReleaseLockAsync()
    {
        if (_activeLock is null || App.LockService is null || IsReadOnlyLockMode)
            return;

        await App.LockService.ReleaseLockAsync(_companyId, _activeLock.LockId).ConfigureAwait(true);
        _activeLock = null;
    }
}

/*
 * Backs a screen for managing one company's self-service portal. It loads employees, vendors,
 * portal users and access logs, and exposes commands to invite an employee or vendor, reset a
 * user's password, disable access and open the portal address through the shell. Each command
 * action sets IsBusy, calls the portal service, reloads all four lists through RefreshAsync and
 * reports the outcome or the exception message in StatusMessage. Command availability depends on
 * IsBusy, the selections and the invite emails, so their setters force WPF to re-query CanExecute.
 * The instance subscribes to the localization service's culture event and must be disposed to
 * unsubscribe.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Portal;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Portal;
using zendeDex.Services.Ui;

namespace zendeDex.ViewModels.Portal;

public sealed class PortalManagementViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Every service call is scoped to this company id, which is fixed at construction.
    /// </summary>
    private readonly Guid _companyId;
    private readonly IEmployeeService _employeeService;
    private readonly IVendor1099DataService _vendorService;
    private readonly IPortalManagementService _portalService;
    private readonly ILocalizationService _localizationService;
    private bool _disposed;

    private Employee? _selectedEmployee;
    private Vendor? _selectedVendor;
    private PortalUserSummary? _selectedPortalUser;
    private bool _isBusy;
    private int _portalUserCount;
    private int _accessLogCount;
    private string _employeeInviteEmail = string.Empty;
    private string _vendorInviteEmail = string.Empty;
    private string _statusMessage = string.Empty;

    public PortalManagementViewModel(
        Guid companyId,
        IEmployeeService employeeService,
        IVendor1099DataService vendorService,
        IPortalManagementService portalService,
        ILocalizationService localizationService)
    {
        _companyId = companyId;
        _employeeService = employeeService;
        _vendorService = vendorService;
        _portalService = portalService;
        _localizationService = localizationService;
        // This subscription is removed only in Dispose, so without disposal the localization
        // service keeps this instance reachable.
        _localizationService.UiCultureChanged += OnUiCultureChanged;

        Employees = new ObservableCollection<Employee>();
        Vendors = new ObservableCollection<Vendor>();
        PortalUsers = new ObservableCollection<PortalUserSummary>();
        AccessLogs = new ObservableCollection<PortalAccessLogEntry>();

        // Each CanExecute predicate is re-evaluated only when WPF re-queries, which the property
        // setters below trigger. The invite commands stay disabled until a record is selected and
        // its email field holds non-whitespace text.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync, _ => !IsBusy);
        InviteEmployeeCommand = new AsyncRelayCommand(InviteEmployeeAsync, _ => !IsBusy && SelectedEmployee is not null && !string.IsNullOrWhiteSpace(EmployeeInviteEmail));
        InviteVendorCommand = new AsyncRelayCommand(InviteVendorAsync, _ => !IsBusy && SelectedVendor is not null && !string.IsNullOrWhiteSpace(VendorInviteEmail));
        ResetPasswordCommand = new AsyncRelayCommand(ResetPasswordAsync, _ => !IsBusy && SelectedPortalUser is not null);
        DisableAccessCommand = new AsyncRelayCommand(DisableAccessAsync, _ => !IsBusy && SelectedPortalUser is not null);
        OpenPortalCommand = new RelayCommand(OpenPortal);

        // Starts the first load without awaiting it. RefreshAsync catches its own exceptions, so
        // failures surface in StatusMessage rather than through the discarded task.
        _ = RefreshAsync();
    }

    public ObservableCollection<Employee> Employees { get; }
    public ObservableCollection<Vendor> Vendors { get; }
    public ObservableCollection<PortalUserSummary> PortalUsers { get; }
    public ObservableCollection<PortalAccessLogEntry> AccessLogs { get; }

    public Employee? SelectedEmployee
    {
        get => _selectedEmployee;
        set
        {
            if (SetProperty(ref _selectedEmployee, value))
            {
                // Only a non-blank employee email overwrites the invite field. Selecting someone
                // without an email, or clearing the selection, keeps whatever text was there
                // before.
                if (!string.IsNullOrWhiteSpace(value?.Email))
                {
                    EmployeeInviteEmail = value!.Email;
                }

                // CanExecute for the invite command depends on this selection, so WPF is told to
                // re-evaluate every command.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public Vendor? SelectedVendor
    {
        get => _selectedVendor;
        set
        {
            if (SetProperty(ref _selectedVendor, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public PortalUserSummary? SelectedPortalUser
    {
        get => _selectedPortalUser;
        set
        {
            if (SetProperty(ref _selectedPortalUser, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string EmployeeInviteEmail
    {
        get => _employeeInviteEmail;
        set
        {
            if (SetProperty(ref _employeeInviteEmail, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string VendorInviteEmail
    {
        get => _vendorInviteEmail;
        set
        {
            if (SetProperty(ref _vendorInviteEmail, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        // Set only by this class, to report refresh results, command outcomes and generated
        // passwords.
        private set => SetProperty(ref _statusMessage, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public System.Windows.Input.ICommand RefreshCommand { get; }
    public System.Windows.Input.ICommand InviteEmployeeCommand { get; }
    public System.Windows.Input.ICommand InviteVendorCommand { get; }
    public System.Windows.Input.ICommand ResetPasswordCommand { get; }
    public System.Windows.Input.ICommand DisableAccessCommand { get; }
    public System.Windows.Input.ICommand OpenPortalCommand { get; }

    public int PortalUserCount
    {
        get => _portalUserCount;
        private set
        {
            if (SetProperty(ref _portalUserCount, value))
            {
                // The display string is computed from the count, so its binding is notified too.
                // For example, a count moving from 2 to 3 re-formats the user count text with 3.
                OnPropertyChanged(nameof(PortalUserCountDisplay));
            }
        }
    }

    public int AccessLogCount
    {
        get => _accessLogCount;
        private set
        {
            if (SetProperty(ref _accessLogCount, value))
            {
                OnPropertyChanged(nameof(AccessLogCountDisplay));
            }
        }
    }

    /// <summary>
    /// Formatted on every read from the current resource string, which is why a culture change only
    /// needs to raise change notifications.
    /// </summary>
    public string PortalUserCountDisplay => string.Format(AppResources.PortalManagement_UserCountFormat, PortalUserCount);
    public string AccessLogCountDisplay => string.Format(AppResources.PortalManagement_LogCountFormat, AccessLogCount);

    private async Task RefreshAsync()
    {
        IsBusy = true;
        try
        {
            // The four lists load one after another, and the collections are replaced only after
            // all four calls succeed. A failing call therefore leaves the previous contents on
            // screen.
            var employees = await _employeeService.GetAllAsync(_companyId);
            var vendors = await _vendorService.GetVendorsAsync(_companyId);
            var portalUsers = await _portalService.GetPortalUsersAsync(_companyId);
            var accessLogs = await _portalService.GetAccessLogsAsync(_companyId);

            Replace(Employees, employees);
            Replace(Vendors, vendors);
            Replace(PortalUsers, portalUsers);
            Replace(AccessLogs, accessLogs);

            PortalUserCount = PortalUsers.Count;
            AccessLogCount = AccessLogs.Count;

            // Defaults apply only when nothing is selected. An existing selection is kept as is,
            // even though the lists were just rebuilt.
            if (SelectedEmployee is null && Employees.Count > 0)
            {
                SelectedEmployee = Employees[0];
            }

            if (SelectedVendor is null && Vendors.Count > 0)
            {
                SelectedVendor = Vendors[0];
            }

            if (SelectedPortalUser is null && PortalUsers.Count > 0)
            {
                SelectedPortalUser = PortalUsers[0];
            }

            StatusMessage = string.Format(AppResources.PortalManagement_LoadedStatusFormat, PortalUserCount, AccessLogCount);
        }
        catch (Exception ex)
        {
            // Any exception from the four loads ends here, with its message placed into the
            // localized failure format.
            StatusMessage = string.Format(AppResources.PortalManagement_RefreshFailedFormat, ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task InviteEmployeeAsync()
    {
        if (SelectedEmployee is null)
        {
            return;
        }

        IsBusy = true;
        try
        {
            // The service returns a password, which is shown to the user in the status message.
            var password = await _portalService.InviteEmployeeAsync(_companyId, SelectedEmployee.Id, EmployeeInviteEmail.Trim());
            // Refresh runs before the message is set because it overwrites StatusMessage with its
            // loaded summary; reversing the two would replace the password text.
            await RefreshAsync();
            StatusMessage = string.Format(AppResources.PortalManagement_EmployeeInvitedPasswordFormat, password);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.PortalManagement_InviteFailedFormat, ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task InviteVendorAsync()
    {
        if (SelectedVendor is null)
        {
            return;
        }

        IsBusy = true;
        try
        {
            // Same flow as the employee invite, keyed by the vendor id with the trimmed vendor
            // email.
            var password = await _portalService.InviteVendorAsync(_companyId, SelectedVendor.Id, VendorInviteEmail.Trim());
            await RefreshAsync();
            StatusMessage = string.Format(AppResources.PortalManagement_VendorInvitedPasswordFormat, password);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.PortalManagement_InviteFailedFormat, ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task ResetPasswordAsync()
    {
        if (SelectedPortalUser is null)
        {
            return;
        }

        IsBusy = true;
        try
        {
            // Keyed by the portal user's UserId rather than by an employee or vendor id; the new
            // password returned is shown after the reload.
            var password = await _portalService.ResetPasswordAsync(_companyId, SelectedPortalUser.UserId);
            await RefreshAsync();
            StatusMessage = string.Format(AppResources.PortalManagement_ResetPasswordFormat, password);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.PortalManagement_ResetFailedFormat, ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task DisableAccessAsync()
    {
        if (SelectedPortalUser is null)
        {
            return;
        }

        // Confirmation runs before IsBusy is set, so answering No returns with no service call and
        // no state change.
        var result = MessageBox.Show(
            string.Format(AppResources.PortalManagement_DisableConfirmFormat, SelectedPortalUser.Email),
            AppResources.PortalManagement_DisableConfirmTitle,
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);

        if (result != MessageBoxResult.Yes)
        {
            return;
        }

        IsBusy = true;
        try
        {
            await _portalService.DisableAccessAsync(_companyId, SelectedPortalUser.UserId);
            StatusMessage = AppResources.PortalManagement_AccessDisabled;
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(AppResources.PortalManagement_DisableFailedFormat, ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void OpenPortal()
    {
        try
        {
            // UseShellExecute hands the address to the operating system's default handler; without
            // it, Process.Start would try to run the address as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = _portalService.GetPortalUrl(),
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            // A missing handler or a bad address is reported in the status line instead of
            // propagating out of the command.
            StatusMessage = string.Format(AppResources.PortalManagement_OpenPortalFailedFormat, ex.Message);
        }
    }

    /// <summary>
    /// Refills the existing instance instead of assigning a new collection, so bindings to the
    /// get-only properties stay attached. An empty source leaves the target empty.
    /// </summary>
    private static void Replace<T>(ObservableCollection<T> target, IReadOnlyList<T> source)
    {
        target.Clear();
        foreach (var item in source)
        {
            target.Add(item);
        }
    }

    public void Dispose()
    {
        // After the first call, later calls return at once, so the handler is removed only once.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _localizationService.UiCultureChanged -= OnUiCultureChanged;
    }

    /// <summary>
    /// Resource strings follow the UI culture, so the two count texts are re-raised to pick up the
    /// new format.
    /// </summary>
    private void OnUiCultureChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(PortalUserCountDisplay));
        OnPropertyChanged(nameof(AccessLogCountDisplay));
    }
}

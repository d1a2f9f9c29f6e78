/*
 * Backs a window for editing one company's garnishment orders per employee, with a shared record
 * lock deciding whether edits are allowed. Construction starts LoadAsync, which takes the lock,
 * fills the list of active employees and selects the first one. Selecting an employee reloads that
 * employee's orders and related transactions. Save and delete check the lock mode, call the
 * garnishment service, reload the employee data, then release the lock and request it again.
 * LockChanged events from the app-wide lock service update the read-only mode on the UI
 * dispatcher, and closing releases any held lock before running the close callback.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Sync;
using zendeDex.Models.Garnishments;
using zendeDex.Services;
using zendeDex.Services.Garnishments;
using zendeDex.Services.Ui.Compat;
using zendeDex.Services.Sync;

namespace zendeDex.ViewModels.Garnishments;

public sealed class GarnishmentSetupViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IEmployeeService _employeeService;
    private readonly IGarnishmentCalculationService _service;
    /// <summary>
    /// Called by ReleaseAndCloseAsync once any held lock has been released; the view model closes
    /// nothing itself.
    /// </summary>
    private readonly Action _close;

    private Employee? _selectedEmployee;
    private GarnishmentOrder? _selectedOrder;
    private string _statusMessage = string.Empty;
    /// <summary>
    /// Set only when the lock was granted and names this device and current user; save, delete and
    /// close release it by LockId, and null means there is nothing to release.
    /// </summary>
    private RecordLock? _activeLock;
    private bool _isReadOnlyLockMode;
    private string _lockBannerMessage = string.Empty;

    public GarnishmentSetupViewModel(
        Guid companyId,
        IEmployeeService employeeService,
        IGarnishmentCalculationService service,
        Action close)
    {
        _companyId = companyId;
        _employeeService = employeeService;
        _service = service;
        _close = close;

        Employees = new ObservableCollection<Employee>();
        Orders = new ObservableCollection<GarnishmentOrder>();
        Transactions = new ObservableCollection<GarnishmentTransaction>();
        // Each option list holds every value of its enum, in the order Enum.GetValues returns
        // them.
        TypeOptions = new ObservableCollection<GarnishmentType>(Enum.GetValues<GarnishmentType>());
        AmountTypeOptions = new ObservableCollection<GarnishmentOrderAmountType>(Enum.GetValues<GarnishmentOrderAmountType>());
        FrequencyOptions = new ObservableCollection<GarnishmentFrequency>(Enum.GetValues<GarnishmentFrequency>());

        NewOrderCommand = new RelayCommand(NewOrder);
        // Can-execute checks only the selections; the lock mode is checked inside SaveOrderAsync
        // and DeleteOrderAsync instead.
        SaveOrderCommand = new AsyncRelayCommand(SaveOrderAsync, _ => SelectedEmployee is not null && SelectedOrder is not null);
        DeleteOrderCommand = new AsyncRelayCommand(DeleteOrderAsync, _ => SelectedOrder is not null);
        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        // The returned task is discarded, so the close callback runs only after the lock release
        // awaits finish.
        CloseCommand = new RelayCommand(() => _ = ReleaseAndCloseAsync());
        RequestLockCommand = new AsyncRelayCommand(RequestLockAsync);
        // Without a lock service nothing is subscribed and AcquireRecordLockAsync returns early,
        // so edit mode stays enabled.
        if (App.LockService is not null)
        {
            App.LockService.LockChanged += OnLockChanged;
        }

        // Not awaited, so the lists are empty right after construction and fill in later.
        _ = LoadAsync();
    }

    public ObservableCollection<Employee> Employees { get; }
    public ObservableCollection<GarnishmentOrder> Orders { get; }
    public ObservableCollection<GarnishmentTransaction> Transactions { get; }
    public ObservableCollection<GarnishmentType> TypeOptions { get; }
    public ObservableCollection<GarnishmentOrderAmountType> AmountTypeOptions { get; }
    public ObservableCollection<GarnishmentFrequency> FrequencyOptions { get; }

    public Employee? SelectedEmployee
    {
        get => _selectedEmployee;
        set
        {
            // Reloads only on a real change; assigning the same employee does nothing, which is
            // why LoadAsync tracks that case itself.
            if (SetProperty(ref _selectedEmployee, value))
            {
                _ = LoadEmployeeDataAsync();
            }
        }
    }

    public GarnishmentOrder? SelectedOrder
    {
        get => _selectedOrder;
        set => SetProperty(ref _selectedOrder, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public bool IsReadOnlyLockMode
    {
        get => _isReadOnlyLockMode;
        private set
        {
            // When the mode flips, the derived properties are raised and WPF's CommandManager is
            // asked to re-query CanExecute for bound commands.
            if (SetProperty(ref _isReadOnlyLockMode, value))
            {
                OnPropertyChanged(nameof(IsEditEnabled));
                OnPropertyChanged(nameof(LockIndicatorText));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool IsEditEnabled => !IsReadOnlyLockMode;

    public string LockBannerMessage
    {
        get => _lockBannerMessage;
        private set => SetProperty(ref _lockBannerMessage, value);
    }

    public string LockIndicatorText => IsReadOnlyLockMode ? "LOCKED" : "FREE";

    public ICommand NewOrderCommand { get; }
    public ICommand SaveOrderCommand { get; }
    public ICommand DeleteOrderCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand RequestLockCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            // The lock is requested before employees load, and a failure in either step is
            // reported through StatusMessage.
            await AcquireRecordLockAsync();
            var all = await _employeeService.GetAllAsync(_companyId);
            Employees.Clear();
            foreach (var emp in all.Where(x => x.IsActive))
            {
                Employees.Add(emp);
            }

            var firstEmployee = Employees.FirstOrDefault();
            // Example: if employee A was selected and is still first after a refresh, the setter
            // sees no change and would skip the reload, so the flag triggers it explicitly; an
            // empty list gives null on both sides and the reload just clears the lists.
            var employeeUnchanged = EqualityComparer<Employee?>.Default.Equals(SelectedEmployee, firstEmployee);
            SelectedEmployee = firstEmployee;
            if (employeeUnchanged)
            {
                await LoadEmployeeDataAsync();
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Could not load garnishment setup: {ex.Message}";
        }
    }

    private async Task LoadEmployeeDataAsync()
    {
        try
        {
            // Cleared before the null check, so having no selected employee leaves both lists
            // empty.
            Orders.Clear();
            Transactions.Clear();

            if (SelectedEmployee is null)
            {
                return;
            }

            var orders = await _service.GetOrdersAsync(_companyId, SelectedEmployee.Id);
            foreach (var order in orders)
            {
                Orders.Add(order);
            }

            // All of the company's transactions are fetched, then kept only where they belong to
            // this employee's orders, and capped at 200 in the order the service returns them.
            var txs = await _service.GetTransactionsAsync(_companyId, true);
            var ids = orders.Select(x => x.GarnishmentId).ToHashSet();
            foreach (var tx in txs.Where(x => ids.Contains(x.GarnishmentId)).Take(200))
            {
                Transactions.Add(tx);
            }

            // Null when the employee has no orders, which disables Save and Delete.
            SelectedOrder = Orders.FirstOrDefault();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Could not load garnishment setup: {ex.Message}";
        }
    }

    private void NewOrder()
    {
        if (SelectedEmployee is null)
        {
            return;
        }

        // The new order lives only in SelectedOrder until saved and is not added to Orders; it
        // defaults to a fixed 100 per paycheck, a 50 percent cap, priority 1, starting today.
        SelectedOrder = new GarnishmentOrder
        {
            GarnishmentId = Guid.NewGuid(),
            EmployeeId = SelectedEmployee.Id,
            Type = GarnishmentType.ChildSupport,
            OrderAmountType = GarnishmentOrderAmountType.FixedAmount,
            OrderAmountValue = 100m,
            MaxWithholdingPercent = 50m,
            Priority = 1,
            Frequency = GarnishmentFrequency.PerPaycheck,
            StartDate = DateTime.Today,
            Active = true
        };
    }

    private async Task SaveOrderAsync()
    {
        if (!IsEditEnabled)
        {
            StatusMessage = "Garnishment setup is locked by another user/device.";
            return;
        }

        if (SelectedEmployee is null || SelectedOrder is null)
        {
            return;
        }

        // Reassigned so the order is stored under the employee selected now, even if the selection
        // changed after NewOrder.
        SelectedOrder.EmployeeId = SelectedEmployee.Id;
        await _service.SaveOrderAsync(_companyId, SelectedOrder);
        StatusMessage = "Garnishment order saved.";
        // The reload sets SelectedOrder to the first order of the refreshed list, not necessarily
        // the one just saved.
        await LoadEmployeeDataAsync();
        await ReleaseAndReacquireLockAsync();
    }

    private async Task DeleteOrderAsync()
    {
        if (!IsEditEnabled)
        {
            StatusMessage = "Garnishment setup is locked by another user/device.";
            return;
        }

        if (SelectedOrder is null)
        {
            return;
        }

        await _service.DeleteOrderAsync(_companyId, SelectedOrder.GarnishmentId);
        StatusMessage = "Garnishment order deleted.";
        await LoadEmployeeDataAsync();
        await ReleaseAndReacquireLockAsync();
    }

    private async Task RequestLockAsync()
    {
        // Only this manual request passes requestOverrideIfExpired as true; every other acquire
        // uses the default false.
        await AcquireRecordLockAsync(requestOverrideIfExpired: true);
    }

    private async Task AcquireRecordLockAsync(bool requestOverrideIfExpired = false)
    {
        if (App.LockService is null)
        {
            return;
        }

        // The entity id is the company id in N format (32 hex digits, no hyphens) plus "-orders",
        // so one lock covers all of the company's garnishment orders, not a single employee;
        // OnLockChanged matches the same key.
        var result = await App.LockService.AcquireLockAsync(
            _companyId,
            entityName: "GarnishmentOrder",
            entityId: $"{_companyId:N}-orders",
            lockType: RecordLockType.Record,
            fieldName: null,
            requestOverrideIfExpired: requestOverrideIfExpired);

        // Granted alone is not enough: the returned lock must also name this device and current
        // user, compared case-insensitively.
        var isLockHolder = result.Lock is not null &&
            string.Equals(result.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(result.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
        _activeLock = result.Granted && isLockHolder ? result.Lock : null;

        IsReadOnlyLockMode = !result.Granted || !isLockHolder;
        // The banner appears only when read-only and a lock is known; a denial with no lock object
        // gives read-only mode with an empty banner.
        LockBannerMessage = IsReadOnlyLockMode && result.Lock is not null
            ? $"This record is currently being edited by {result.Lock.LockedByUserId} on {result.Lock.LockedByDeviceId}."
            : string.Empty;
    }

    private async Task ReleaseAndReacquireLockAsync()
    {
        if (_activeLock is null || App.LockService is null)
        {
            return;
        }

        await App.LockService.ReleaseLockAsync(_companyId, _activeLock.LockId);
        _activeLock = null;
        // Requested again without override; if another user takes the lock between release and
        // acquire, this view becomes read-only.
        await AcquireRecordLockAsync();
    }

    private async Task ReleaseAndCloseAsync()
    {
        if (_activeLock is not null && App.LockService is not null)
        {
            await App.LockService.ReleaseLockAsync(_companyId, _activeLock.LockId);
        }

        _close();
    }

    private void OnLockChanged(object? sender, RecordLockChangedEventArgs e)
    {
        // Events for other companies or entities are ignored, using the same entity name and key
        // as AcquireRecordLockAsync.
        if (e.CompanyId != _companyId
            || !string.Equals(e.EntityName, "GarnishmentOrder", StringComparison.OrdinalIgnoreCase)
            || !string.Equals(e.EntityId, $"{_companyId:N}-orders", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Updates are queued on the dispatcher, so bound properties change on the UI thread
        // whichever thread raised the event.
        WpfApplication.Current.Dispatcher.InvokeAsync(() =>
        {
            // An event with no lock is ignored, so the current mode and banner stay as they were.
            if (e.Lock is null || App.LockService is null)
            {
                return;
            }

            var holderIsCurrent = string.Equals(e.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(e.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
            // Unlike AcquireRecordLockAsync, only the holder's identity is checked here, because
            // the event carries no grant result.
            _activeLock = holderIsCurrent ? e.Lock : null;
            IsReadOnlyLockMode = !holderIsCurrent;
            LockBannerMessage = IsReadOnlyLockMode
                ? $"This record is currently being edited by {e.Lock.LockedByUserId} on {e.Lock.LockedByDeviceId}."
                : string.Empty;
        });
    }
}

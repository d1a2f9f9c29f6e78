/*
 * Backs a benefit plan editor for one company: it loads the company's plans through the
 * calculation service, lets the user create, save or delete the selected plan, and guards edits
 * with a record lock held through App.LockService. Construction subscribes to lock-change events
 * and starts an unawaited load, and each load first requests the lock, then refills Plans and
 * selects the first one. The lock outcome drives read-only mode, which blocks save and delete and
 * fills a banner naming the holder. Save and delete reload and then release and reacquire the
 * lock, and close releases the lock before invoking the close callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using zendeDex.Models.Benefits;
using zendeDex.Models.Sync;
using zendeDex.Services.Benefits;
using zendeDex.Services.Ui.Compat;

namespace zendeDex.ViewModels.Benefits;

public sealed class BenefitPlanSetupViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IBenefitCalculationService _service;
    private readonly Action _close;
    private BenefitPlan? _selectedPlan;
    /// <summary>
    /// Set only when the lock is held by this device and user, and null otherwise; a null value
    /// means close and reacquire have nothing to release.
    /// </summary>
    private RecordLock? _activeLock;
    private bool _isReadOnlyLockMode;
    private string _statusMessage = string.Empty;
    private string _lockBannerMessage = string.Empty;

    public BenefitPlanSetupViewModel(Guid companyId, IBenefitCalculationService service, Action close)
    {
        _companyId = companyId;
        _service = service;
        _close = close;

        Plans = new ObservableCollection<BenefitPlan>();
        PlanTypes = new ObservableCollection<BenefitPlanType>(Enum.GetValues<BenefitPlanType>());
        ContributionTypes = new ObservableCollection<BenefitContributionType>(Enum.GetValues<BenefitContributionType>());
        AnnualLimitTypes = new ObservableCollection<AnnualLimitType>(Enum.GetValues<AnnualLimitType>());

        NewPlanCommand = new RelayCommand(NewPlan);
        // Save and delete are offered only when a plan is selected; the lock is checked inside the
        // handlers, and IsReadOnlyLockMode's setter asks WPF to requery these predicates.
        SavePlanCommand = new AsyncRelayCommand(SavePlanAsync, _ => SelectedPlan != null);
        DeletePlanCommand = new AsyncRelayCommand(DeletePlanAsync, _ => SelectedPlan != null);
        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        CloseCommand = new RelayCommand(() =>
        {
            _ = ReleaseAndCloseAsync();
        });
        RequestLockCommand = new AsyncRelayCommand(RequestLockAsync);

        // Without a lock service no lock is ever requested, and the view stays editable because
        // read-only mode starts false.
        if (App.LockService != null)
        {
            App.LockService.LockChanged += OnLockChanged;
        }

        // Not awaited; LoadAsync catches its own exceptions and reports them in StatusMessage.
        _ = LoadAsync();
    }

    public ObservableCollection<BenefitPlan> Plans { get; }
    public ObservableCollection<BenefitPlanType> PlanTypes { get; }
    public ObservableCollection<BenefitContributionType> ContributionTypes { get; }
    public ObservableCollection<AnnualLimitType> AnnualLimitTypes { get; }

    public BenefitPlan? SelectedPlan
    {
        get => _selectedPlan;
        set => SetProperty(ref _selectedPlan, value);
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
            if (SetProperty(ref _isReadOnlyLockMode, value))
            {
                OnPropertyChanged(nameof(IsEditEnabled));
                OnPropertyChanged(nameof(LockIndicatorText));
                // Re-evaluates command CanExecute predicates so the UI reflects the new lock
                // state.
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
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

    public System.Windows.Input.ICommand NewPlanCommand { get; }
    public System.Windows.Input.ICommand SavePlanCommand { get; }
    public System.Windows.Input.ICommand DeletePlanCommand { get; }
    public System.Windows.Input.ICommand RefreshCommand { get; }
    public System.Windows.Input.ICommand CloseCommand { get; }
    public System.Windows.Input.ICommand RequestLockCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            // The lock is requested before every load, including Refresh, so reloading also
            // retries a lock that is held elsewhere.
            await AcquireRecordLockAsync();
            var plans = await _service.GetPlansAsync(_companyId);
            Plans.Clear();
            foreach (var plan in plans)
            {
                Plans.Add(plan);
            }

            // Selects the first plan, or null when the company has none, which disables Save and
            // Delete.
            SelectedPlan = Plans.FirstOrDefault();
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load benefit plans: " + ex.Message;
        }
    }

    private void NewPlan()
    {
        // The new plan only becomes SelectedPlan; it is not added to Plans and is stored only by
        // Save, after which the reload replaces the list. Its defaults are a pre-tax plan with an
        // employee contribution of 3 percent of gross and no employer contribution.
        SelectedPlan = new BenefitPlan
        {
            BenefitPlanId = Guid.NewGuid(),
            CompanyId = _companyId,
            Name = "New Benefit Plan",
            Type = BenefitPlanType.Retirement401k,
            Code = "BEN",
            IsPreTax = true,
            IsPostTax = false,
            EmployeeContributionType = BenefitContributionType.PercentOfGross,
            EmployeeContributionValue = 3m,
            EmployerContributionType = BenefitContributionType.None,
            EmployerContributionValue = 0m,
            AnnualLimitType = AnnualLimitType.Irs,
            Active = true
        };
    }

    private async Task SavePlanAsync()
    {
        if (!IsEditEnabled)
        {
            StatusMessage = "Benefit plans are locked by another user/device.";
            return;
        }

        if (SelectedPlan == null)
        {
            return;
        }

        await _service.SavePlanAsync(_companyId, SelectedPlan);
        StatusMessage = "Benefit plan saved.";
        // The reload requests the lock again, and ReleaseAndReacquireLockAsync then releases the
        // held lock and requests it once more.
        await LoadAsync();
        await ReleaseAndReacquireLockAsync();
    }

    private async Task DeletePlanAsync()
    {
        if (!IsEditEnabled)
        {
            StatusMessage = "Benefit plans are locked by another user/device.";
            return;
        }

        if (SelectedPlan == null)
        {
            return;
        }

        await _service.DeletePlanAsync(_companyId, SelectedPlan.BenefitPlanId);
        StatusMessage = "Benefit plan deleted.";
        await LoadAsync();
        await ReleaseAndReacquireLockAsync();
    }

    private async Task RequestLockAsync()
    {
        // The only path that passes requestOverrideIfExpired; how an expired lock is handled is
        // left to the lock service.
        await AcquireRecordLockAsync(requestOverrideIfExpired: true);
    }

    private async Task AcquireRecordLockAsync(bool requestOverrideIfExpired = false)
    {
        if (App.LockService == null)
        {
            return;
        }

        // The entity id is the company Guid in N format plus "-plans", so one lock covers all of a
        // company's plans; OnLockChanged filters on the same name and id.
        var result = await App.LockService.AcquireLockAsync(
            _companyId,
            "BenefitPlan",
            $"{_companyId:N}-plans",
            RecordLockType.Record,
            requestOverrideIfExpired: requestOverrideIfExpired);

        // Ownership needs both device id and user id to match, ignoring case, so the same user on
        // another device counts as a different owner.
        var isOwner = result.Lock != null &&
                      string.Equals(result.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase) &&
                      string.Equals(result.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
        // Only a lock this device and user hold is kept, so close never releases another owner's.
        _activeLock = result.Granted && isOwner ? result.Lock : null;
        // Read-only whenever the request is refused or the returned lock belongs to someone else,
        // for example granted but owned by another device.
        IsReadOnlyLockMode = !result.Granted || !isOwner;
        // The banner names a holder only when a lock came back; a refusal with no lock gives
        // read-only mode with an empty banner.
        LockBannerMessage = IsReadOnlyLockMode && result.Lock != null
            ? $"This record is currently being edited by {result.Lock.LockedByUserId} on {result.Lock.LockedByDeviceId}."
            : string.Empty;
    }

    private async Task ReleaseAndReacquireLockAsync()
    {
        if (_activeLock == null || App.LockService == null)
        {
            return;
        }

        // Runs only while this view holds a lock; the reference is cleared before the new request
        // sets it again from the result.
        await App.LockService.ReleaseLockAsync(_companyId, _activeLock.LockId);
        _activeLock = null;
        await AcquireRecordLockAsync();
    }

    private async Task ReleaseAndCloseAsync()
    {
        if (_activeLock != null && App.LockService != null)
        {
            await App.LockService.ReleaseLockAsync(_companyId, _activeLock.LockId);
        }

        // Called after the release finishes, or at once when no lock is held; if the release
        // throws, the close callback is not reached.
        _close();
    }

    private void OnLockChanged(object? sender, zendeDex.Services.Sync.RecordLockChangedEventArgs e)
    {
        // Ignores events for other companies and for any other entity name or id.
        if (e.CompanyId != _companyId ||
            !string.Equals(e.EntityName, "BenefitPlan", StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(e.EntityId, $"{_companyId:N}-plans", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // State is changed on the UI dispatcher because these properties are bound to the view.
        WpfApplication.Current.Dispatcher.InvokeAsync(() =>
        {
            // An event carrying no lock leaves the current lock state and banner unchanged.
            if (e.Lock == null)
            {
                return;
            }

            if (App.LockService == null)
            {
                return;
            }

            var isOwner = string.Equals(e.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase) &&
                          string.Equals(e.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
            _activeLock = isOwner ? e.Lock : null;
            IsReadOnlyLockMode = !isOwner;
            LockBannerMessage = IsReadOnlyLockMode
                ? $"This record is currently being edited by {e.Lock.LockedByUserId} on {e.Lock.LockedByDeviceId}."
                : string.Empty;
        });
    }
}

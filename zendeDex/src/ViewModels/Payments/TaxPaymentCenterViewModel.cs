/*
 * Backs a tax payment window for one company. It loads the company and its payment history, sorts
 * the records into four bound lists, and offers commands to refresh, generate a payment schedule,
 * run guided auto-pay, retry one payment, poll one payment's status and save the auto-pay setting.
 * Most operations set IsBusy, which re-queries the commands' can-execute checks so the buttons
 * turn off during the work. The operations that change data finish by calling LoadAsync, which
 * reloads the company and rebuilds the lists. A generic async command class at the end runs an
 * async delegate and refuses to start again while one run is still going.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.StateTax;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.Payments;
using zendeDex.Services.Ui;
using zendeDex.Views.Payments;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.ViewModels.Payments;

public sealed class TaxPaymentCenterViewModel : ViewModelBase
{
    /// <summary>
    /// Identifies the company for loading, scheduling and payment calls, and is fixed for the life
    /// of the view model.
    /// </summary>
    private readonly Guid _companyId;
    private readonly ICompanyService _companyService;
    private readonly ITaxPaymentService _taxPaymentService;
    private readonly IPaymentSchedulerService _paymentSchedulerService;
    private readonly IEftpsPaymentService _eftpsPaymentService;
    private readonly INcDorPaymentService _ncDorPaymentService;
    private readonly IReportService _reportService;
    /// <summary>
    /// Stays null until LoadAsync finds the company, so scheduling, saving and auto-pay do nothing
    /// before then.
    /// </summary>
    private Company? _company;
    private bool _isBusy;
    private bool _isAutoPayEnabled;
    private string _statusMessage = string.Empty;

    public TaxPaymentCenterViewModel(
        Guid companyId,
        ICompanyService companyService,
        ITaxPaymentService taxPaymentService,
        IPaymentSchedulerService paymentSchedulerService,
        IEftpsPaymentService eftpsPaymentService,
        INcDorPaymentService ncDorPaymentService,
        IReportService reportService,
        Action? close = null)
    {
        _companyId = companyId;
        _companyService = companyService;
        _taxPaymentService = taxPaymentService;
        _paymentSchedulerService = paymentSchedulerService;
        _eftpsPaymentService = eftpsPaymentService;
        _ncDorPaymentService = ncDorPaymentService;
        _reportService = reportService;

        UpcomingPayments = new ObservableCollection<PaymentHistory>();
        ScheduledPayments = new ObservableCollection<PaymentHistory>();
        CompletedPayments = new ObservableCollection<PaymentHistory>();
        FailedPayments = new ObservableCollection<PaymentHistory>();

        // Each predicate ignores its parameter and checks only IsBusy; the IsBusy setter forces
        // WPF to evaluate these checks again.
        RefreshCommand = new AsyncRelayCommand(LoadAsync, _ => !IsBusy);
        GenerateScheduleCommand = new AsyncRelayCommand(GenerateScheduleAsync, _ => !IsBusy);
        RunAutoPayCommand = new AsyncRelayCommand(RunAutoPayAsync, _ => !IsBusy);
        RetryPaymentCommand = new AsyncRelayCommand<object>(RetryPaymentAsync, _ => !IsBusy);
        PollStatusCommand = new AsyncRelayCommand<object>(PollStatusAsync, _ => !IsBusy);
        SaveAutoPayCommand = new AsyncRelayCommand(SaveAutoPayAsync, _ => !IsBusy);
        if (close is not null)
        {
            CloseCommand = new RelayCommand(close);
        }

        // The load is started without awaiting it. LoadAsync catches its own exceptions and
        // reports them in StatusMessage, so failures appear in the window instead of escaping.
        _ = LoadAsync();
    }

    public ObservableCollection<PaymentHistory> UpcomingPayments { get; }
    public ObservableCollection<PaymentHistory> ScheduledPayments { get; }
    public ObservableCollection<PaymentHistory> CompletedPayments { get; }
    public ObservableCollection<PaymentHistory> FailedPayments { get; }

    public string CompanyName => _company?.Name ?? string.Empty;

    public bool IsAutoPayEnabled
    {
        get => _isAutoPayEnabled;
        set => SetProperty(ref _isAutoPayEnabled, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // Requery runs only when SetProperty reports a change, so setting the same value twice
            // does not re-query the commands.
            if (SetProperty(ref _isBusy, value))
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public ICommand RefreshCommand { get; }
    public ICommand GenerateScheduleCommand { get; }
    public ICommand RunAutoPayCommand { get; }
    public ICommand RetryPaymentCommand { get; }
    public ICommand PollStatusCommand { get; }
    public ICommand SaveAutoPayCommand { get; }
    public ICommand? CloseCommand { get; }
    public bool ShowCloseButton => CloseCommand is not null;

    /// <summary>
    /// When another command calls this method, its finally clears IsBusy before the caller's own
    /// finally runs.
    /// </summary>
    private async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            _company = await _companyService.GetByIdAsync(_companyId);
            if (_company is not null)
            {
                // Each reload replaces the toggle with the stored value, which discards any change
                // the user has not saved.
                IsAutoPayEnabled = _company.AutoPayEnabled;
                OnPropertyChanged(nameof(CompanyName));
            }

            var all = await _taxPaymentService.GetPaymentHistoryAsync(_companyId);
            ApplyBuckets(all);
            StatusMessage = $"Loaded {all.Count} payment record(s).";
        }
        catch (Exception ex)
        {
            StatusMessage = "Unable to load payments: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Copies the toggle onto the cached company and saves it. This method does not set IsBusy, and
    /// it returns silently if the company has not loaded.
    /// </summary>
    private async Task SaveAutoPayAsync()
    {
        if (_company is null)
        {
            return;
        }

        _company.AutoPayEnabled = IsAutoPayEnabled;
        await _companyService.UpdateAsync(_company);
        StatusMessage = $"Auto-pay {(IsAutoPayEnabled ? "enabled" : "disabled")} for {CompanyName}.";
    }

    private async Task GenerateScheduleAsync()
    {
        IsBusy = true;
        try
        {
            if (_company is null)
            {
                // Returning here still runs the finally, so IsBusy is cleared.
                return;
            }

            // The pending toggle is saved before scheduling, because the LoadAsync call below
            // would otherwise reset IsAutoPayEnabled to the old stored value.
            if (_company.AutoPayEnabled != IsAutoPayEnabled)
            {
                _company.AutoPayEnabled = IsAutoPayEnabled;
                await _companyService.UpdateAsync(_company);
            }

            var created = await _paymentSchedulerService.GeneratePaymentTasksAsync(_companyId);
            await LoadAsync();
            // This is set after LoadAsync because LoadAsync overwrites StatusMessage with its own
            // record count.
            StatusMessage = created.Count == 0
                ? "No new payment tasks were generated (duplicates or no due liabilities)."
                : $"Generated {created.Count} payment task(s).";
        }
        catch (Exception ex)
        {
            StatusMessage = "Schedule generation failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task RunAutoPayAsync()
    {
        // This return happens before IsBusy is set, so the busy state is never raised for a
        // missing company.
        if (_company is null)
        {
            return;
        }

        IsBusy = true;
        StatusMessage = "Preparing auto-pay…";
        try
        {
            // ConfigureAwait(true) keeps each continuation on the UI thread, which the dialogs and
            // the bound collection updates in LoadAsync need.
            var cred = await _eftpsPaymentService.ValidateCredentialsAsync(_companyId).ConfigureAwait(true);
            if (!cred.IsValid)
            {
                await UiDialogHelper.ShowInfoAsync(
                        AppResources.TaxPaymentCenter_RunAutoPayNow,
                        AppResources.TaxAutoPay_MissingEftpsCredentials + "\n\n" + cred.Message)
                    .ConfigureAwait(true);
                return;
            }

            // Builds a new SQLite-backed context factory on each run and passes it only to the
            // guided service created below.
            var options = new DbContextOptionsBuilder<AppDbContext>()
                .UseSqlite(DatabasePathHelper.GetSqliteConnectionString())
                .Options;
            var dbFactory = new AppDbContextFactory(options);
            var guided = new TaxAutoPayGuidedService(dbFactory, _paymentSchedulerService, _eftpsPaymentService);

            // The return value is a count of newly created tasks; it is compared with zero below
            // to choose the empty-result message.
            var created = await guided.EnsureScheduleGeneratedAsync(_companyId).ConfigureAwait(true);
            var due = await guided.GetDueAutoPayItemsAsync(_companyId).ConfigureAwait(true);

            if (due.Count == 0)
            {
                StatusMessage = created > 0
                    ? AppResources.TaxAutoPay_NoDueAfterSchedule
                    : AppResources.TaxAutoPay_NoDueItems;
                // Reloads the lists because the schedule step may have added records even when
                // nothing is due.
                await LoadAsync().ConfigureAwait(true);
                return;
            }

            // State credentials are checked for every due state before the confirmation dialog, so
            // a missing login ends the run before any payment starts.
            var needsState = due.Any(x => x.JurisdictionType == PaymentJurisdictionType.State);
            if (needsState)
            {
                // Codes are trimmed, upper-cased and de-duplicated, so due items marked "nc " and
                // "NC" lead to one lookup for "NC". State items with a blank code are skipped
                // here.
                var stateCodes = due
                    .Where(x => x.JurisdictionType == PaymentJurisdictionType.State
                                && !string.IsNullOrWhiteSpace(x.StateCode))
                    .Select(x => x.StateCode!.Trim().ToUpperInvariant())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                foreach (var stateCode in stateCodes)
                {
                    var stateCreds = await _taxPaymentService
                        .LoadStateCredentialsAsync(_companyId, stateCode)
                        .ConfigureAwait(true);
                    if (stateCreds is null
                        || string.IsNullOrWhiteSpace(stateCreds.Username)
                        || string.IsNullOrWhiteSpace(stateCreds.Password))
                    {
                        await UiDialogHelper.ShowInfoAsync(
                                AppResources.TaxPaymentCenter_RunAutoPayNow,
                                string.Format(AppResources.TaxAutoPay_MissingStateCredentials, stateCode))
                            .ConfigureAwait(true);
                        // The first state without a username or password ends the whole run.
                        return;
                    }
                }
            }

            // Gives control back to the dispatcher once before the confirmation dialog opens.
            await Task.Yield();
            var confirmed = await UiDialogHelper.ShowYesNoAsync(
                    AppResources.TaxPaymentCenter_RunAutoPayNow,
                    AppResources.TaxAutoPay_ConfirmRun,
                    "Yes",
                    "No")
                .ConfigureAwait(true);
            if (!confirmed)
            {
                return;
            }

            StatusMessage = "Running guided auto-pay…";
            var completedFederal = 0;
            var completedState = 0;

            // Items are paid one at a time in the order returned. The first one that is not
            // completed stops the loop. For example, if there are three due items and the second
            // returns false, the summary reports one of three.
            foreach (var item in due)
            {
                bool ok;
                // Any jurisdiction other than Federal goes through the state guided flow.
                if (item.JurisdictionType == PaymentJurisdictionType.Federal)
                {
                    ok = await PayTaxGuidedLauncher.ShowFederalGuidedPaymentAsync(
                            _companyId,
                            _company,
                            _reportService,
                            _taxPaymentService,
                            item,
                            AppResources.TaxAutoPay_GuidedStepPrefix)
                        .ConfigureAwait(true);
                    if (ok)
                    {
                        completedFederal++;
                    }
                }
                else
                {
                    ok = await PayTaxGuidedLauncher.ShowStateGuidedPaymentAsync(
                            _companyId,
                            _company,
                            _reportService,
                            _taxPaymentService,
                            item,
                            AppResources.TaxAutoPay_GuidedStepPrefix)
                        .ConfigureAwait(true);
                    if (ok)
                    {
                        completedState++;
                    }
                }

                if (!ok)
                {
                    break;
                }
            }

            await LoadAsync().ConfigureAwait(true);
            // The format arguments are the total completed, the number due, the federal count and
            // the state count, in that order.
            StatusMessage = string.Format(
                AppResources.TaxAutoPay_RunSummary,
                completedFederal + completedState,
                due.Count,
                completedFederal,
                completedState);
        }
        catch (Exception ex)
        {
            StatusMessage = "Auto-pay failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The confirmation dialog opens before IsBusy is set. A parameter that is not a PaymentHistory
    /// is ignored.
    /// </summary>
    private async Task RetryPaymentAsync(object? parameter)
    {
        if (parameter is not PaymentHistory history)
        {
            return;
        }

        var confirmed = await UiDialogHelper.ShowYesNoAsync(
            "Confirm Retry",
            $"Retry payment for {history.EmployerName} - {history.PaymentType} ({history.Amount:N2})?",
            "Yes",
            "No").ConfigureAwait(true);
        if (!confirmed)
        {
            return;
        }

        IsBusy = true;
        try
        {
            if (history.JurisdictionType == PaymentJurisdictionType.Federal)
            {
                // Loads the company here if the constructor's load has not set it yet.
                _company ??= await _companyService.GetByIdAsync(_companyId);
                // Credentials are validated for the record's CompanyId, while the guided payment
                // is given this view model's _companyId.
                var eftpsCredentials = await _eftpsPaymentService.ValidateCredentialsAsync(history.CompanyId);
                if (!eftpsCredentials.IsValid)
                {
                    StatusMessage = "Credential validation failed: " + eftpsCredentials.Message;
                    // Returning here skips the reload; the finally still clears IsBusy.
                    return;
                }

                var ok = await PayTaxGuidedLauncher.ShowFederalGuidedPaymentAsync(
                        _companyId,
                        _company,
                        _reportService,
                        _taxPaymentService,
                        history,
                        AppResources.TaxAutoPay_GuidedStepPrefix)
                    .ConfigureAwait(true);
                // StatusMessage is set after the reload so that LoadAsync's record-count message
                // does not replace the retry result.
                await LoadAsync();
                StatusMessage = ok
                    ? "Payment recorded from EFTPS."
                    : "Payment retry cancelled or not completed.";
            }
            else
            {
                _company ??= await _companyService.GetByIdAsync(_companyId);
                // The state code falls back from the record's code to the company's state and then
                // to "NC". For example, a null StateCode with company state " sc " gives "SC". A
                // blank but non-null StateCode becomes an empty string instead of falling back.
                var stateCode = history.StateCode?.Trim().ToUpperInvariant()
                                ?? _company?.State?.Trim().ToUpperInvariant()
                                ?? "NC";
                var credentials = await _taxPaymentService.LoadStateCredentialsAsync(history.CompanyId, stateCode);
                if (credentials is null || string.IsNullOrWhiteSpace(credentials.Username) ||
                    string.IsNullOrWhiteSpace(credentials.Password))
                {
                    StatusMessage = "State portal credentials missing for " + stateCode + ".";
                    return;
                }

                var ok = await PayTaxGuidedLauncher.ShowStateGuidedPaymentAsync(
                        _companyId,
                        _company,
                        _reportService,
                        _taxPaymentService,
                        history,
                        AppResources.TaxAutoPay_GuidedStepPrefix)
                    .ConfigureAwait(true);
                await LoadAsync();
                StatusMessage = ok
                    ? "Payment recorded from state portal."
                    : "Payment retry cancelled or not completed.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Retry failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Polling sends Federal records to the EFTPS service and every other record to the NC DOR
    /// service, whatever its state code. The lists are then reloaded.
    /// </summary>
    private async Task PollStatusAsync(object? parameter)
    {
        if (parameter is not PaymentHistory history)
        {
            return;
        }

        IsBusy = true;
        try
        {
            if (history.JurisdictionType == PaymentJurisdictionType.Federal)
            {
                await _eftpsPaymentService.PollPaymentStatusAsync(history.Id);
            }
            else
            {
                await _ncDorPaymentService.PollPaymentStatusAsync(history.Id);
            }

            await LoadAsync();
            StatusMessage = "Payment status refreshed.";
        }
        catch (Exception ex)
        {
            StatusMessage = "Status polling failed: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Clears and refills all four lists. Records are sorted by effective date, which is DueDate,
    /// or PaymentDate when DueDate is unset.
    /// </summary>
    private void ApplyBuckets(System.Collections.Generic.IReadOnlyList<PaymentHistory> all)
    {
        UpcomingPayments.Clear();
        ScheduledPayments.Clear();
        CompletedPayments.Clear();
        FailedPayments.Clear();

        foreach (var item in all.OrderBy(x => x.DueDate == default ? x.PaymentDate : x.DueDate))
        {
            // Writes the company name onto the record object itself when its employer name is
            // blank.
            if (string.IsNullOrWhiteSpace(item.EmployerName) && _company is not null)
            {
                item.EmployerName = _company.Name;
            }

            var due = item.DueDate == default ? item.PaymentDate : item.DueDate;
            // Only the date part is compared with today. An item due today therefore counts as not
            // in the future.
            var isFuture = due.Date > DateTime.Today;

            // Status is checked before date. Accepted or Completed goes to completed, Rejected or
            // Failed goes to failed, and anything else goes to upcoming if its date is after
            // today, otherwise to scheduled. For example, a pending item due tomorrow is upcoming,
            // and one due today is scheduled.
            if (item.Status is PaymentScheduleStatus.Accepted or PaymentScheduleStatus.Completed)
            {
                CompletedPayments.Add(item);
            }
            else if (item.Status is PaymentScheduleStatus.Rejected or PaymentScheduleStatus.Failed)
            {
                FailedPayments.Add(item);
            }
            else if (isFuture)
            {
                UpcomingPayments.Add(item);
            }
            else
            {
                ScheduledPayments.Add(item);
            }
        }
    }
}

/// <summary>
/// Wraps an async delegate with a typed parameter as a WPF command, and reports itself unavailable
/// while a run is in progress.
/// </summary>
internal sealed class AsyncRelayCommand<T> : ICommand
{
    private readonly Func<T?, Task> _execute;
    private readonly Predicate<object?>? _canExecute;
    /// <summary>
    /// True only while the delegate is running. Combined with the requery calls, this stops a
    /// second click from starting another run.
    /// </summary>
    private bool _isExecuting;

    public AsyncRelayCommand(Func<T?, Task> execute, Predicate<object?>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged
    {
        // Change notification is handed to WPF's CommandManager, so CanExecute is re-checked
        // whenever WPF re-queries commands.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object? parameter)
    {
        if (_isExecuting)
        {
            return false;
        }

        return _canExecute?.Invoke(parameter) ?? true;
    }

    /// <summary>
    /// This is async void because ICommand.Execute returns void. The returned task is awaited here
    /// and not handed to the caller.
    /// </summary>
    public async void Execute(object? parameter)
    {
        // CanExecute is checked again because Execute can be called directly without it.
        if (!CanExecute(parameter))
        {
            return;
        }

        _isExecuting = true;
        CommandManager.InvalidateRequerySuggested();
        try
        {
            // The parameter is cast to T, so a parameter of another type throws before the
            // delegate runs.
            await _execute((T?)parameter).ConfigureAwait(true);
        }
        finally
        {
            // Runs even when the delegate throws, so the command is never left permanently
            // disabled.
            _isExecuting = false;
            CommandManager.InvalidateRequerySuggested();
        }
    }
}

/*
 * Runs the Simple-mode payroll wizard: which employees are included, the Period, Review, Pay and
 * Taxes steps, and the Simple/Advanced switch saved in settings. Step changes go through the
 * SimpleWizardStep setter, which raises notifications for every derived step property and
 * re-queries commands. Next evaluates preflight, and from Review it also recalculates and then
 * reviews and approves the batch through the batch service before moving to Pay. In this code,
 * Taxes is reached through AdvanceSimpleWizardAfterFinalize. Preflight refreshes are debounced
 * through one shared CancellationTokenSource, and clearing hidden fields turns off per-row
 * auto-recalc with a flag that a finally block restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Ui.Compat;

namespace zendeDex.ViewModels.Payroll;

public sealed partial class RunPayrollViewModel : ViewModelBase
{
    /// <summary>
    /// The format receives the included count as its first argument and the total row count as its
    /// second, for example 3 and 5. HandleEmployeeInclusionChanged raises this property's change
    /// notification.
    /// </summary>
    public string IncludedEmployeesSummary =>
        string.Format(AppResources.RunPayroll_IncludedSummaryFormat, IncludedEmployeeCount, Employees.Count);

    /// <summary>
    /// Assigned in InitializeInclusionCommands, so that method has to run before bindings read
    /// these properties.
    /// </summary>
    public ICommand SelectAllEmployeesForRunCommand { get; private set; } = null!;
    public ICommand ClearAllEmployeesForRunCommand { get; private set; } = null!;

    /// <summary>Wires sync relay commands for all/none include checkboxes.</summary>
    private void InitializeInclusionCommands()
    {
        // Both commands are disabled while the employee list is empty.
        SelectAllEmployeesForRunCommand = new RelayCommand(SelectAllEmployeesForRun, () => Employees.Count > 0);
        ClearAllEmployeesForRunCommand = new RelayCommand(ClearAllEmployeesForRun, () => Employees.Count > 0);
    }

    /// <summary>Employees included in this run (matches hub checkbox selection).</summary>
    private IEnumerable<PayrollRunEmployeeRow> IncludedEmployees =>
        Employees.Where(x => x.IsIncludedInRun);

    /// <summary>
    /// Sets the flag on every row, including rows that are already included; this method does not
    /// update totals or raise notifications itself.
    /// </summary>
    private void SelectAllEmployeesForRun()
    {
        foreach (PayrollRunEmployeeRow row in Employees)
            row.IsIncludedInRun = true;
    }

    private void ClearAllEmployeesForRun()
    {
        foreach (PayrollRunEmployeeRow row in Employees)
            row.IsIncludedInRun = false;
    }

    /// <summary>
    /// Totals are updated first so the count, summary and advance flag that are notified next read
    /// fresh values. The requery lets the Next command re-run CanSimpleWizardAdvance, and the draft
    /// autosave is scheduled last.
    /// </summary>
    private void HandleEmployeeInclusionChanged()
    {
        UpdateBatchTotalsFromRows();
        OnPropertyChanged(nameof(IncludedEmployeeCount));
        OnPropertyChanged(nameof(IncludedEmployeesSummary));
        OnPropertyChanged(nameof(CanSimpleWizardAdvanceForBinding));
        CommandManager.InvalidateRequerySuggested();
        ScheduleDraftAutoSave();
    }

    /// <summary>
    /// Recomputes preflight advisories for Simple Period/Review rails. Bursty edits (include toggles, hours, deductions)
    /// debounce so readiness stays live without blocking the UI thread on every keystroke.
    /// </summary>
    private void ScheduleSimplePreflightRefresh()
    {
        // Runs only in Simple mode on the Period or Review step. Outside those cases the method
        // returns without cancelling a refresh that is already pending.
        if (!IsSimpleMode || (!IsSimplePeriodStep && !IsSimpleReviewStep))
            return;

        // The previous source is cancelled and disposed so only the newest delay survives. For
        // example, three edits 100 ms apart lead to a single evaluation 350 ms after the last
        // edit.
        _simplePreflightRefreshDebounce?.Cancel();
        _simplePreflightRefreshDebounce?.Dispose();
        _simplePreflightRefreshDebounce = new CancellationTokenSource();
        CancellationToken token = _simplePreflightRefreshDebounce.Token;
        _ = RefreshSimplePreflightDebouncedAsync(token);
    }

    private async Task RefreshSimplePreflightDebouncedAsync(CancellationToken cancellationToken)
    {
        // Cancelling during Task.Delay throws OperationCanceledException, which is the normal
        // outcome of a superseded refresh and is swallowed here.
        try
        {
            // The continuation may resume on a pool thread because of ConfigureAwait(false), so
            // the evaluation is sent back to the UI thread through the dispatcher.
            await Task.Delay(350, cancellationToken).ConfigureAwait(false);
            await WpfApplication.Current.Dispatcher.InvokeAsync(async () =>
            {
                // Checked again because a newer edit can cancel the token after the delay ends but
                // before the dispatcher runs this lambda.
                if (cancellationToken.IsCancellationRequested)
                    return;
                await EvaluatePreflightAsync().ConfigureAwait(true);
            });
        }
        catch (OperationCanceledException)
        {
        }
    }

    public bool IsSimpleMode
    {
        get => _isSimpleMode;
        private set
        {
            // SetProperty returns true only when the value actually changes, so the dependent
            // notifications and NotifyAdvancedLayoutChanged run only on a real switch.
            if (SetProperty(ref _isSimpleMode, value))
            {
                OnPropertyChanged(nameof(IsAdvancedMode));
                OnPropertyChanged(nameof(ShowSimpleFooterWarnings));
                OnPropertyChanged(nameof(ShowAdvancedPeriodWarnings));
                NotifyAdvancedLayoutChanged();
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool IsAdvancedMode => !IsSimpleMode;

    public RunPayrollSimpleWizardStep SimpleWizardStep
    {
        get => _simpleWizardStep;
        private set
        {
            // An unchanged step returns early, so no notifications and no command requery happen.
            if (!SetProperty(ref _simpleWizardStep, value))
                return;

            OnPropertyChanged(nameof(SimpleWizardStepNumber));
            OnPropertyChanged(nameof(SimpleWizardStepTitle));
            OnPropertyChanged(nameof(SimpleWizardStepHint));
            OnPropertyChanged(nameof(IsSimplePeriodStep));
            OnPropertyChanged(nameof(IsSimpleReviewStep));
            OnPropertyChanged(nameof(IsSimplePayStep));
            OnPropertyChanged(nameof(IsSimpleTaxesStep));
            OnPropertyChanged(nameof(ShowSimpleWizardNextButton));
            OnPropertyChanged(nameof(CanSimpleWizardGoBack));
            OnPropertyChanged(nameof(ShowSimpleFooterWarnings));
            OnPropertyChanged(nameof(ShowAdvancedPeriodWarnings));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Adds one to the enum's underlying value, so a step whose value is 0 shows as step 1.
    /// </summary>
    public int SimpleWizardStepNumber => (int)SimpleWizardStep + 1;

    public bool IsSimplePeriodStep => SimpleWizardStep == RunPayrollSimpleWizardStep.Period;

    public bool IsSimpleReviewStep => SimpleWizardStep == RunPayrollSimpleWizardStep.Review;

    public bool IsSimplePayStep => SimpleWizardStep == RunPayrollSimpleWizardStep.Pay;

    public bool IsSimpleTaxesStep => SimpleWizardStep == RunPayrollSimpleWizardStep.Taxes;

    /// <summary>
    /// Raises no notification of its own.
    /// </summary>
    public bool IsSimplePayrollGridReadOnly => !IsPayrollDraftEditable;

    /// <summary>
    /// Next is shown only on Period and Review. Pay has no Next button, and in this code Taxes is
    /// reached through AdvanceSimpleWizardAfterFinalize.
    /// </summary>
    public bool ShowSimpleWizardNextButton => SimpleWizardStep is RunPayrollSimpleWizardStep.Period or RunPayrollSimpleWizardStep.Review;

    /// <summary>
    /// Any undefined enum value falls back to an empty title, and the hint below does the same.
    /// </summary>
    public string SimpleWizardStepTitle => SimpleWizardStep switch
    {
        RunPayrollSimpleWizardStep.Period => AppResources.RunPayrollSimple_StepPeriodTitle,
        RunPayrollSimpleWizardStep.Review => AppResources.RunPayrollSimple_StepReviewTitle,
        RunPayrollSimpleWizardStep.Pay => AppResources.RunPayrollSimple_StepPayTitle,
        RunPayrollSimpleWizardStep.Taxes => AppResources.RunPayrollSimple_StepTaxesTitle,
        _ => string.Empty
    };

    public string SimpleWizardStepHint => SimpleWizardStep switch
    {
        RunPayrollSimpleWizardStep.Period => AppResources.RunPayrollSimple_StepPeriodHint,
        RunPayrollSimpleWizardStep.Review => AppResources.RunPayrollSimple_StepReviewHint,
        RunPayrollSimpleWizardStep.Pay => AppResources.RunPayrollSimple_StepPayHint,
        RunPayrollSimpleWizardStep.Taxes => AppResources.RunPayrollSimple_StepTaxesHint,
        _ => string.Empty
    };

    /// <summary>
    /// Format arguments in order: included count, batch gross, batch net, batch taxes.
    /// </summary>
    public string SimplePayrollSummaryLine =>
        string.Format(
            AppResources.RunPayrollSimple_SummaryFormat,
            IncludedEmployeeCount,
            BatchGross,
            BatchNet,
            BatchTaxes);

    public string SimplePeriodSummaryLine =>
        string.Format(AppResources.RunPayrollSimple_PeriodSummaryFormat, PayPeriodStart, PayPeriodEnd, PayDate);

    /// <summary>
    /// Depends on the enum order. Any step above Period except Taxes can go back, so once the
    /// wizard moves to Taxes after finalize it cannot step back.
    /// </summary>
    public bool CanSimpleWizardGoBack => SimpleWizardStep > RunPayrollSimpleWizardStep.Period
        && SimpleWizardStep != RunPayrollSimpleWizardStep.Taxes;

    /// <summary>
    /// A null CurrentBatch does not match the pattern, so the result is false.
    /// </summary>
    public bool IsSimplePayrollFinalized => CurrentBatch?.Status is
        PayrollBatchStatus.Finalized or PayrollBatchStatus.RetroTriggered;

    public ICommand ShowSimpleModeCommand { get; private set; } = null!;
    public ICommand ShowAdvancedModeCommand { get; private set; } = null!;
    public ICommand SimpleWizardNextCommand { get; private set; } = null!;
    public ICommand SimpleWizardBackCommand { get; private set; } = null!;
    public ICommand SimpleOpenAdvancedEditCommand { get; private set; } = null!;
    public ICommand SimpleOpenLiabilitiesCommand { get; private set; } = null!;

    private void InitializeSimpleWizardCommands()
    {
        // The Simple and Advanced commands both change the mode and persist it through
        // SetPayrollUiMode.
        ShowSimpleModeCommand = new RelayCommand(() => SetPayrollUiMode(simple: true));
        ShowAdvancedModeCommand = new RelayCommand(() => SetPayrollUiMode(simple: false));
        // The command parameter is ignored; CanExecute depends only on the view model's state.
        SimpleWizardNextCommand = new AsyncRelayCommand(SimpleWizardNextAsync, _ => CanSimpleWizardAdvance());
        SimpleWizardBackCommand = new RelayCommand(SimpleWizardBack);
        // Does the same thing as ShowAdvancedModeCommand: it leaves the wizard for the advanced
        // editor.
        SimpleOpenAdvancedEditCommand = new RelayCommand(() => SetPayrollUiMode(simple: false));
        SimpleOpenLiabilitiesCommand = new RelayCommand(_shell.ShowPayrollLiabilities);
    }

    private async Task InitializePayrollRunAsync()
    {
        // Yield makes the rest of the method run later, so the caller gets control back before
        // settings are read. The mode preference loads before employees so the layout mode is
        // known first.
        await Task.Yield();
        await LoadSimpleWizardUiModePreferenceAsync().ConfigureAwait(false);
        await LoadEmployeesAsync(forceReload: false).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns without change when no settings service exists; on a load failure it keeps the
    /// current default mode.
    /// </summary>
    private async Task LoadSimpleWizardUiModePreferenceAsync()
    {
        if (_settingsService is null)
            return;

        try
        {
            AppSettings settings = await _settingsService.LoadAsync().ConfigureAwait(false);
            // Any stored value other than "Advanced", compared ignoring case, selects Simple; a
            // null or empty value does too.
            bool simple = !string.Equals(settings.RunPayrollUiMode, "Advanced", StringComparison.OrdinalIgnoreCase);
            await InvokePayrollUiAsync(() =>
            {
                // Writes the backing field directly, so only these two notifications are raised
                // and the setter's extra notifications, layout update and requery are skipped.
                _isSimpleMode = simple;
                OnPropertyChanged(nameof(IsSimpleMode));
                OnPropertyChanged(nameof(IsAdvancedMode));
            }).ConfigureAwait(false);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Errors from loading or saving are swallowed, so a failed save leaves the mode changed for
    /// this session only.
    /// </summary>
    private async Task PersistSimpleWizardUiModePreferenceAsync()
    {
        if (_settingsService is null)
            return;

        try
        {
            // Settings are reloaded before saving so every other setting is kept and only
            // RunPayrollUiMode changes.
            AppSettings settings = await _settingsService.LoadAsync();
            settings.RunPayrollUiMode = IsSimpleMode ? "Simple" : "Advanced";
            await _settingsService.SaveAsync(settings);
        }
        catch
        {
        }
    }

    private void SetPayrollUiMode(bool simple)
    {
        IsSimpleMode = simple;
        // Fire-and-forget: the mode switch does not wait for the save.
        _ = PersistSimpleWizardUiModePreferenceAsync();
    }

    private bool CanSimpleWizardAdvance()
    {
        // Next is disabled while employees are loading or after the load failed.
        if (IsLoadingEmployees || HasEmployeesLoadFailed)
            return false;
        // When editing is disabled, every step except Taxes stops here and Taxes returns false in
        // the switch, so Next is never enabled in that case.
        if (!IsEditEnabled && SimpleWizardStep != RunPayrollSimpleWizardStep.Taxes)
            return false;

        // Period needs at least one included employee and no hard blockers, and Review needs no
        // review blockers. Pay and Taxes never advance through Next.
        return SimpleWizardStep switch
        {
            RunPayrollSimpleWizardStep.Period => IncludedEmployeeCount > 0 && !HasHardSimplePeriodStepBlockers,
            RunPayrollSimpleWizardStep.Review => !HasSimpleReviewStepBlockers,
            RunPayrollSimpleWizardStep.Pay => false,
            RunPayrollSimpleWizardStep.Taxes => false,
            _ => false
        };
    }

    private async Task SimpleWizardNextAsync()
    {
        // If a load is still running, this waits for a non-forced load before checking for
        // failure.
        if (IsLoadingEmployees)
            await LoadEmployeesAsync(forceReload: false).ConfigureAwait(true);
        if (HasEmployeesLoadFailed)
        {
            StatusMessage = AppResources.RunPayroll_EmployeesLoadFailed;
            return;
        }

        // Pay and Taxes have no case, so Next does nothing on those steps.
        switch (SimpleWizardStep)
        {
            case RunPayrollSimpleWizardStep.Period:
                // Checks the overall payroll employee count, not the included count that
                // CanSimpleWizardAdvance uses.
                if (PayrollEmployeeCount == 0)
                {
                    StatusMessage = AppResources.RunPayroll_NoActiveEmployees;
                    return;
                }

                // Preflight runs right away, not debounced, so the blockers checked next reflect
                // the current data; only the first blocker's message is shown.
                await EvaluatePreflightAsync().ConfigureAwait(true);
                if (HasHardSimplePeriodStepBlockers)
                {
                    StatusMessage = SimplePeriodStepBlockers[0].Message;
                    return;
                }

                SimpleWizardStep = RunPayrollSimpleWizardStep.Review;
                break;

            case RunPayrollSimpleWizardStep.Review:
                // The batch is recalculated before preflight so the review blockers are judged on
                // fresh totals.
                await RecalculateBatchAsync().ConfigureAwait(true);
                await EvaluatePreflightAsync().ConfigureAwait(true);
                if (HasSimpleReviewStepBlockers)
                {
                    StatusMessage = SimpleReviewStepBlockers[0].Message;
                    return;
                }

                // On failure the helper has already set a status message, and the wizard stays on
                // Review.
                if (!await EnsureSimpleModeApprovalReadyAsync().ConfigureAwait(true))
                    return;

                SimpleWizardStep = RunPayrollSimpleWizardStep.Pay;
                break;
        }
    }

    private void SimpleWizardBack()
    {
        if (!CanSimpleWizardGoBack)
            return;

        // The guard above leaves only Review and Pay; the default arm maps anything else to
        // Period.
        SimpleWizardStep = SimpleWizardStep switch
        {
            RunPayrollSimpleWizardStep.Review => RunPayrollSimpleWizardStep.Period,
            RunPayrollSimpleWizardStep.Pay => RunPayrollSimpleWizardStep.Review,
            _ => RunPayrollSimpleWizardStep.Period
        };
    }

    private async Task<bool> EnsureApprovalReadyBeforeFinalizeAsync()
    {
        // When approval is not required, it returns true without touching the batch.
        if (!_requirePayrollApprovalBeforeFinalize)
            return true;

        PayrollBatch batch = await EnsureDraftBatchAsync().ConfigureAwait(false);
        // Approval has two stages: a Draft batch is first marked reviewed and then approved. A
        // batch that is already past Draft skips the first call, and a null service result ends
        // the method with false and a failure message.
        if (batch.ApprovalStatus == PayrollBatchApprovalStatus.Draft)
        {
            PayrollBatch? reviewedBatch = await _payrollBatchService.MarkReviewedAsync(
                    _companyId,
                    batch.BatchId,
                    Environment.UserName)
                .ConfigureAwait(false);

            if (reviewedBatch is null)
            {
                await InvokePayrollUiAsync(() => StatusMessage = AppResources.RunPayrollSimple_ReviewFailed)
                    .ConfigureAwait(false);
                return false;
            }

            await InvokePayrollUiAsync(() => CurrentBatch = reviewedBatch).ConfigureAwait(false);
        }

        // CurrentBatch is read through the UI helper because, after ConfigureAwait(false), this
        // code may be on a pool thread. It can differ from the batch returned by
        // EnsureDraftBatchAsync.
        PayrollBatch? currentBatch = null;
        await InvokePayrollUiAsync(() => currentBatch = CurrentBatch).ConfigureAwait(false);
        // A batch that is already Approved is left as it is.
        if (currentBatch?.ApprovalStatus != PayrollBatchApprovalStatus.Approved)
        {
            PayrollBatch? approvedBatch = await _payrollBatchService.ApproveBatchAsync(
                    _companyId,
                    currentBatch!.BatchId,
                    Environment.UserName)
                .ConfigureAwait(false);

            if (approvedBatch is null)
            {
                await InvokePayrollUiAsync(() => StatusMessage = AppResources.RunPayrollSimple_ApproveFailed)
                    .ConfigureAwait(false);
                return false;
            }

            await InvokePayrollUiAsync(() => CurrentBatch = approvedBatch).ConfigureAwait(false);
        }

        // Refreshes the approval bindings and command states once approval is done, whether or not
        // any service call was made.
        await InvokePayrollUiAsync(() =>
        {
            OnPropertyChanged(nameof(IsBatchApproved));
            OnPropertyChanged(nameof(IsBatchReviewed));
            OnPropertyChanged(nameof(ApprovalStatusSummary));
            OnPropertyChanged(nameof(CanSimpleWizardAdvanceForBinding));
            NotifyAdvancedLayoutChanged();
            CommandManager.InvalidateRequerySuggested();
        }).ConfigureAwait(false);

        return true;
    }

    private async Task<bool> EnsureSimpleModeApprovalReadyAsync()
    {
        // ConfigureAwait(true) brings SimpleWizardNextAsync back onto the UI context so it can set
        // SimpleWizardStep afterward.
        return await EnsureApprovalReadyBeforeFinalizeAsync().ConfigureAwait(true);
    }

    private void AdvanceSimpleWizardAfterFinalize()
    {
        // In Advanced mode, finalizing leaves the wizard step and status unchanged.
        if (!IsSimpleMode)
            return;

        SimpleWizardStep = RunPayrollSimpleWizardStep.Taxes;
        StatusMessage = AppResources.RunPayrollSimple_PayCompleteHint;
    }

    /// <summary>Clears hours and pay lines that are hidden by the Simple field profile so numbers match visible columns.</summary>
    private void ClearDisabledPayrollFieldsForSimpleMode()
    {
        // Does nothing in Advanced mode or when there are no rows.
        if (!IsSimpleMode || Employees.Count == 0)
            return;

        // Per-row auto-recalc is turned off while fields are zeroed, and the finally block
        // restores it even if an assignment throws.
        _suppressRowAutoRecalc = true;
        try
        {
            foreach (PayrollRunEmployeeRow row in Employees)
            {
                // The field check runs for each row and each key. A field is set to zero only when
                // its key is disabled, so values in enabled fields stay as they are.
                if (!IsPayrollFieldEnabled("overtime"))
                    row.OvertimeHours = 0m;
                if (!IsPayrollFieldEnabled("pto"))
                    row.PtoHours = 0m;
                if (!IsPayrollFieldEnabled("sick"))
                    row.SickHours = 0m;
                if (!IsPayrollFieldEnabled("holiday"))
                    row.HolidayHours = 0m;
                if (!IsPayrollFieldEnabled("piece_work"))
                    row.PieceWork = 0m;
                if (!IsPayrollFieldEnabled("bonus"))
                    row.Bonus = 0m;
                if (!IsPayrollFieldEnabled("commission"))
                    row.Commission = 0m;
                if (!IsPayrollFieldEnabled("tip_cash"))
                    row.TipCash = 0m;
                if (!IsPayrollFieldEnabled("tip_check"))
                    row.TipCheck = 0m;
            }
        }
        finally
        {
            _suppressRowAutoRecalc = false;
        }
    }

    /// <summary>
    /// Dispose only sets the owner's _suppressDraftAutoSave back to false; setting it to true is up
    /// to the code that creates the scope.
    /// </summary>
    private sealed class DraftAutoSaveSuppressScope(RunPayrollViewModel owner) : IDisposable
    {
        public void Dispose() => owner._suppressDraftAutoSave = false;
    }
}

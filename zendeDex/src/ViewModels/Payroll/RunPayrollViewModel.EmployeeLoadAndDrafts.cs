/*
 * Loads the employees eligible for a payroll run into Employees and then restores or discards a
 * saved draft batch for the current pay period. LoadEmployeesAsync serializes loads behind a
 * semaphore and delegates to LoadEmployeesCoreAsync. That method reads settings and company data
 * and gathers per-employee deferrals, carryforwards and tax setups. It then builds and hooks the
 * rows through InvokePayrollUiAsync before running the draft prompt, preview and pre-flight
 * checks. Drafts are keyed on the (start, end, pay date) triple: PromptForSavedDraftIfAnyAsync
 * either hands the newest matching draft to ApplySavedDraftAsync or calls StartOverPayrollAsync.
 * Suppression flags are set around bulk updates and cleared in finally blocks so that row and date
 * handlers stay quiet while those updates run.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Compliance;
using zendeDex.Services.Copilot;
using zendeDex.Services.Payroll;
using zendeDex.Services.Reports;
using zendeDex.Services.Ui;
using zendeDex.Resources.Strings;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace zendeDex.ViewModels.Payroll;

public sealed partial class RunPayrollViewModel : ViewModelBase
{
    /// <summary>
    /// Rebinds <see cref="Employees"/> with the same rows and guarantees a valid
    /// <see cref="SelectedRow"/> whenever at least one row exists.
    /// </summary>
    private void RefreshEmployeesGridBindings()
    {
        // With no rows there is nothing to rebind and no selection to repair, so only the summary
        // notification is raised.
        if (Employees.Count == 0)
        {
            NotifyPayrollEmployeeSummaryChanged();
            return;
        }

        // Detach listeners first so clearing and re-adding the rows does not feed the row handlers.
        var snapshot = Employees.ToArray();
        foreach (var row in snapshot)
            UnhookRow(row);

        Employees.Clear();
        foreach (var row in snapshot)
        {
            // Every row was unhooked above, so hooking it here leaves exactly one attachment per
            // row.
            HookRow(row);
            Employees.Add(row);
        }

        // The same instances are re-added, so a previously selected row still passes the Contains
        // check in EnsurePayrollSelectionCoherent and keeps its selection.
        EnsurePayrollSelectionCoherent();
        NotifyPayrollEmployeeSummaryChanged();
    }

    /// <summary>
    /// Selection priority is: keep the current row if it is still listed, else the seeded
    /// employee's row, else the first row whose id is in the included set, else the first row. For
    /// example, a seeded id missing from the rows falls back to Employees[0]. An empty list clears
    /// the selection, assigning only when it is not already null.
    /// </summary>
    private void EnsurePayrollSelectionCoherent()
    {
        if (Employees.Count == 0)
        {
            if (SelectedRow != null)
                SelectedRow = null;
            return;
        }

        if (SelectedRow != null && Employees.Contains(SelectedRow))
            return;

        if (_seedEmployee != null)
        {
            SelectedRow = Employees.FirstOrDefault(x => x.Employee.Id == _seedEmployee.Id) ?? Employees[0];
            return;
        }

        if (_includedEmployeeIds is { Count: > 0 })
        {
            SelectedRow = Employees.FirstOrDefault(x => _includedEmployeeIds.Contains(x.Employee.Id)) ?? Employees[0];
            return;
        }

        SelectedRow = Employees[0];
    }

    private async Task ReloadEmployeesAsync()
    {
        // forceReload bypasses the short-circuit that skips a load once an initial load has
        // completed.
        await LoadEmployeesAsync(forceReload: true);
    }

    private async Task LoadEmployeesAsync(bool forceReload = false)
    {
        // The lock makes concurrent callers wait. A non-forced caller that waited returns
        // immediately if the earlier load succeeded. After ConfigureAwait(false), UI-bound
        // properties are set through InvokePayrollUiAsync.
        await _employeesLoadLock.WaitAsync().ConfigureAwait(false);
        try
        {
            if (!forceReload && _employeesInitialLoadComplete)
                return;

            await InvokePayrollUiAsync(() => IsLoadingEmployees = true).ConfigureAwait(false);
            await InvokePayrollUiAsync(() => HasEmployeesLoadFailed = false).ConfigureAwait(false);
            await LoadEmployeesCoreAsync().ConfigureAwait(false);
            // Setup-check exceptions are caught inside the core load, so this flag is set even
            // when only those checks failed.
            _employeesInitialLoadComplete = true;
        }
        catch (Exception ex)
        {
            // Clearing the flag lets the next non-forced call retry the load.
            _employeesInitialLoadComplete = false;
            await InvokePayrollUiAsync(() =>
            {
                HasEmployeesLoadFailed = true;
                StatusMessage = $"Could not load payroll employees: {ex.Message}";
                // Handlers are detached before the rows are dropped so that none stay attached to
                // discarded rows.
                foreach (var row in Employees)
                    UnhookRow(row);
                Employees.Clear();
                SelectedRow = null;
                NotifyPayrollEmployeeSummaryChanged();
            }).ConfigureAwait(false);
        }
        finally
        {
            // The loading indicator is reset on success and failure alike, and the lock is
            // released only afterwards.
            await InvokePayrollUiAsync(() => IsLoadingEmployees = false).ConfigureAwait(false);
            _employeesLoadLock.Release();
        }
    }

    /// <summary>
    /// Runs the heavy service + bind phases for <see cref="LoadEmployeesAsync"/>.
    /// </summary>
    private async Task LoadEmployeesCoreAsync()
    {
        // Let the awaiting caller's continuation run first.
        await Task.Yield();

        // This is reset so that a draft restored by an earlier load does not stop the initial
        // preview below, which runs only while this flag stays false.
        _payrollDraftRestored = false;
        if (_settingsService != null)
        {
            var s = await _settingsService.LoadAsync().ConfigureAwait(false);
            // A non-positive setting becomes 20, and the result is clamped to 1–200. For example,
            // 0 gives 20, 350 gives 200 and 0.5 gives 1.
            _payrollDeltaAnomalyThresholdPercent =
                Math.Clamp(
                    s.PayrollDeltaAnomalyThresholdPercent <= 0m ? 20m : s.PayrollDeltaAnomalyThresholdPercent,
                    1m,
                    200m);
            // A value that does not name a QuarterlyChangeMetric member, ignoring case, leaves the
            // previous metric in place.
            if (Enum.TryParse<QuarterlyChangeMetric>(
                    s.PayrollChangeChartPreferredMetric,
                    ignoreCase: true,
                    out var pm))
                _selectedQuarterlyChangeMetric = pm;
            // The fields above are written directly, so the properties derived from them are
            // announced here on the main thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                OnPropertyChanged(nameof(PayrollDeltaAnomalyLegend));
                OnPropertyChanged(nameof(SelectedQuarterlyChangeMetricOption));
            }).ConfigureAwait(false);
        }

        var employees = await _employeeService.GetAllAsync(_companyId).ConfigureAwait(false);
        var company = await _companyService.GetByIdAsync(_companyId).ConfigureAwait(false);
        // The default is set before the company check so that a missing company still leaves a
        // usable spread.
        _federalCarryforwardSpreadPays = 4;
        if (company != null)
        {
            _companyPaySchedule = company.PaySchedule;
            _isPayrollScheduled = company.AutoCreateDraftOnRunDate;
            _firstPayrollDate = (company.FirstPayrollDate ?? DateTime.Today).Date;
            _companySutaRateNormalized = NormalizeRate(company.SUTARate);
            // A non-positive company value becomes 4, and the result is clamped to 1–52; for
            // example, 60 becomes 52.
            _federalCarryforwardSpreadPays =
                Math.Clamp(company.FederalIncomeTaxCarryforwardSpreadPays <= 0 ? 4 : company.FederalIncomeTaxCarryforwardSpreadPays, 1, 52);
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                OnPropertyChanged(nameof(PayrollDateAutoFillHint));
                OnPropertyChanged(nameof(PayrollScheduleBadgeText));
                OnPropertyChanged(nameof(IsPayrollScheduled));
                OnPropertyChanged(nameof(NextScheduledRunDisplay));
            }).ConfigureAwait(false);
        }

        await RefreshLastPayrollRunDateAsync().ConfigureAwait(false);

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            ApplyEnabledTaxFieldConfig(company);
            ApplyEnabledPayrollFieldConfig(company);
            // Preferred dates are used only when all three are present; otherwise the dates are
            // derived from the start through auto-fill.
            if (_preferredPayPeriodStart.HasValue &&
                _preferredPayPeriodEnd.HasValue &&
                _preferredPayDate.HasValue)
            {
                ApplyPayPeriodDates(
                    _preferredPayPeriodStart.Value,
                    _preferredPayPeriodEnd.Value,
                    _preferredPayDate.Value);
            }
            else
            {
                AutoFillPayrollDatesFromStart();
            }
        }).ConfigureAwait(false);

        IEnumerable<Employee> filtered;
        // A seeded employee is matched by id alone and skips the payroll-eligibility test. A
        // non-null but empty included set yields no rows.
        if (_seedEmployee != null)
        {
            filtered = employees.Where(x => x.Id == _seedEmployee.Id);
        }
        else if (_includedEmployeeIds != null)
        {
            filtered = employees.Where(x => _includedEmployeeIds.Contains(x.Id) && IncludesEmployeeOnCompanyPayroll(x));
        }
        else
        {
            filtered = employees.Where(IncludesEmployeeOnCompanyPayroll);
        }

        // The list is materialized once so that both bulk lookups and the loop work from the same
        // employees.
        var payrollEmployeeList = filtered.ToList();
        // Both lookups are keyed by employee id, and an employee with no entry ends up with zero
        // amounts on its row.
        var deferralsByEmployee = await _paycheckService.GetOutstandingTaxDeferralsByEmployeesAsync(
            _companyId,
            payrollEmployeeList.Select(x => x.Id).ToList()).ConfigureAwait(false);
        var carryforwardByEmployee = await _paycheckService.GetFederalIncomeTaxCarryforwardByEmployeesAsync(
            _companyId,
            payrollEmployeeList.Select(x => x.Id).ToList()).ConfigureAwait(false);
        var threshold = _payrollDeltaAnomalyThresholdPercent;
        var builtRows = new List<(
            Employee Employee,
            EmployeeTaxSetup? Setup,
            decimal Deferred,
            decimal DeferredState,
            decimal DeferredSs,
            decimal DeferredMed,
            decimal Carryforward)>();
        foreach (var emp in payrollEmployeeList)
        {
            // Tax setups are fetched one employee at a time with sequential awaits.
            var setup = await _employeeService.GetTaxSetupAsync(_companyId, emp.Id).ConfigureAwait(false);
            decimal deferred = 0m;
            decimal deferredState = 0m;
            decimal deferredSs = 0m;
            decimal deferredMed = 0m;
            if (deferralsByEmployee.TryGetValue(emp.Id, out var defBucket))
            {
                deferred = defBucket.Federal;
                deferredState = defBucket.State;
                deferredSs = defBucket.SocialSecurity;
                deferredMed = defBucket.Medicare;
            }

            // The tuple element is a decimal, so an employee without a carryforward entry gets 0.
            var carry = carryforwardByEmployee.GetValueOrDefault(emp.Id);
            builtRows.Add((emp, setup, deferred, deferredState, deferredSs, deferredMed, carry));
        }

        await InvokePayrollUiAsync(() =>
        {
            // The clear and all the adds happen in one UI callback, so the grid never shows a mix
            // of old and new rows.
            foreach (var old in Employees)
                UnhookRow(old);
            Employees.Clear();
            foreach (var t in builtRows)
            {
                var row = new PayrollRunEmployeeRow(t.Employee);
                // threshold is the local captured before the loop, so every row gets the value
                // read during this load.
                row.DeltaAnomalyThresholdPercent = threshold;
                var fedW4 = t.Setup?.FederalW4Version;
                // A missing or blank federal W-4 version defaults to "2020OrLater".
                row.FederalW4Version = string.IsNullOrWhiteSpace(fedW4) ? "2020OrLater" : fedW4;
                row.OutstandingDeferredFederal = t.Deferred;
                row.OutstandingDeferredState = t.DeferredState;
                row.OutstandingDeferredSocialSecurity = t.DeferredSs;
                row.OutstandingDeferredMedicare = t.DeferredMed;
                row.OutstandingFederalCarryforward = t.Carryforward;
                HookRow(row);
                Employees.Add(row);
            }

            EnsurePayrollSelectionCoherent();
            OnPropertyChanged(nameof(HasSelectedRow));
        }).ConfigureAwait(false);

        // Previous-run restore, draft prompt, preview and pre-flight; a failure here still leaves the rows loaded.
        try
        {
            // The draft prompt comes after the snapshots and can apply a draft, which sets
            // _payrollDraftRestored. That is why the preview is started only afterwards, and only
            // when no draft was restored.
            await RefreshPreviousPayrollSnapshotsAsync().ConfigureAwait(false);
            await Task.Yield();
            await PromptForSavedDraftIfAnyAsync().ConfigureAwait(false);

            if (Employees.Count > 0 && !_payrollDraftRestored)
                _ = ComputeInitialPayrollPreviewInBackgroundAsync();
            await RefreshDeferredTaxWidgetsAsync().ConfigureAwait(false);
            await AcquireRecordLockAsync(false).ConfigureAwait(false);
            await EvaluatePreflightAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            await InvokePayrollUiAsync(() =>
            {
                // When no rows exist, the existing message is kept instead of reporting a setup
                // failure.
                StatusMessage = Employees.Count > 0
                    ? $"Employees loaded, but payroll setup checks failed: {ex.Message}"
                    : StatusMessage;
            }).ConfigureAwait(false);
        }

        // Rebind the grid so rows appear even if the setup checks above failed.
        await InvokePayrollUiAsync(() =>
        {
            // RefreshEmployeesGridBindings returns early on an empty list without touching the
            // selection, so the second selection pass is what clears a stale selection in that
            // case.
            RefreshEmployeesGridBindings();
            EnsurePayrollSelectionCoherent();
            OnPropertyChanged(nameof(HasSelectedRow));
        }).ConfigureAwait(false);

        // These messages are written after the setup checks, so they replace any setup-failure
        // message.
        if (Employees.Count == 0)
        {
            await InvokePayrollUiAsync(() =>
            {
                StatusMessage = _seedEmployee != null
                    ? "That employee is not available for payroll (missing, terminated, or filtered out)."
                    : "No employees available for payroll.";
            }).ConfigureAwait(false);
        }
        else if (_seedEmployee != null)
        {
            var setup = await _employeeService.GetTaxSetupAsync(_companyId, _seedEmployee.Id).ConfigureAwait(false);
            var seedIssues = _payrollReadinessService.Validate(_seedEmployee, setup);
            await InvokePayrollUiAsync(() =>
            {
                // Blocking readiness issues for the seeded employee only change the wording of the
                // status message; the rows stay loaded and processing remains available.
                if (_payrollReadinessService.HasBlockingIssues(seedIssues))
                {
                    StatusMessage = "Selected employee has readiness warnings, but payroll processing is still available.";
                }
                else
                {
                    StatusMessage = $"Individual payroll mode for {_seedEmployee.FullName}.";
                }
            }).ConfigureAwait(false);
        }

        await InvokePayrollUiAsync(() =>
        {
            CopilotSummary = "Ready. Optionally import timesheets or run Copilot autofill.";
        }).ConfigureAwait(false);
        // The playbook recommendation is fire-and-forget, so load completion does not wait for it.
        _ = RecommendCopilotPlaybookAsync();
    }

    /// <summary>
    /// Yields in small UI chunks so the first row/grid frames can paint before per-row service work (fire-and-forget).
    /// </summary>
    private async Task ComputeInitialPayrollPreviewInBackgroundAsync()
    {
        await Task.Yield();
        // While each row is recalculated explicitly, this flag keeps row change handlers from
        // starting their own recalculations. The finally block clears it even if a row throws.
        _suppressRowAutoRecalc = true;
        try
        {
            // The loop iterates a snapshot, so a reload that replaces Employees mid-loop does not
            // break the enumeration.
            foreach (var row in Employees.ToList())
            {
                await RecalculateRowAsync(row, logOverride: false).ConfigureAwait(false);
                await Task.Yield();
            }
        }
        finally
        {
            _suppressRowAutoRecalc = false;
        }

        // Batch totals and the deferred projection are refreshed once after all rows, not once per
        // row.
        await InvokePayrollUiAsync(() =>
        {
            UpdateBatchTotalsFromRows();
            RaiseDeferredProjectionChanged();
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// The draft paths await this wrapper so that reset rows are recomputed before they continue.
    /// </summary>
    private async Task ComputeInitialPayrollPreviewAsync() => await ComputeInitialPayrollPreviewInBackgroundAsync().ConfigureAwait(false);

    private void UpdateBatchTotalsFromRows()
    {
        // Totals come from IncludedEmployees. For example, two included rows with gross pay of
        // 1200 and 800 give a BatchGross of 2000.
        BatchGross = IncludedEmployees.Sum(x => x.GrossPay);
        BatchNet = IncludedEmployees.Sum(x => x.NetPay);
        BatchTaxes = IncludedEmployees.Sum(x => x.TotalTaxes);
        OnPropertyChanged(nameof(IncludedEmployeeCount));
        OnPropertyChanged(nameof(IncludedEmployeesSummary));
    }

    private async Task HandlePayPeriodChangedAsync()
    {
        // Programmatic date changes and an empty grid skip the draft prompt but still refresh the
        // snapshots and pre-flight. ConfigureAwait(true) keeps the continuations on the captured
        // context because they touch bound properties.
        if (_isApplyingPayPeriodDates || _isAutoFillingPayrollDates || Employees.Count == 0)
        {
            await RefreshPreviousPayrollSnapshotsAsync().ConfigureAwait(true);
            await EvaluatePreflightAsync().ConfigureAwait(true);
            return;
        }

        // Manual pay-date edits re-arm the prompt because the user has just told us something
        // about which draft they want; clearing the answered marker lets us re-evaluate and
        // adopt a draft at the new dates if there is one.
        _draftPromptAnsweredForPeriod = null;
        await PromptForSavedDraftIfAnyAsync().ConfigureAwait(true);
        await RefreshPreviousPayrollSnapshotsAsync().ConfigureAwait(true);
        await EvaluatePreflightAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Sets all three pay-period fields together while suppressing per-property auto-fill and
    /// the pay-period-changed handler, so the caller can fire one downstream pass with all
    /// three values consistent (avoids the “start moved, end is stale” intermediate state).
    /// </summary>
    private void ApplyPayPeriodDates(DateTime start, DateTime end, DateTime payDate)
    {
        // Both flags are set so that the pay-period-changed handler and the draft prompt treat
        // these assignments as programmatic.
        _isApplyingPayPeriodDates = true;
        _isAutoFillingPayrollDates = true;
        try
        {
            // Raise the public property names explicitly.
            SetProperty(ref _payPeriodStart, start.Date, nameof(PayPeriodStart));
            SetProperty(ref _payPeriodEnd, end.Date, nameof(PayPeriodEnd));
            SetProperty(ref _payDate, payDate.Date, nameof(PayDate));
            // The summary depends on all three dates, so it is raised once after they are all set.
            OnPropertyChanged(nameof(SimplePeriodSummaryLine));
        }
        finally
        {
            _isApplyingPayPeriodDates = false;
            _isAutoFillingPayrollDates = false;
        }
    }

    /// <summary>
    /// Only drafts whose three dates all match by calendar day qualify. Among several matching
    /// drafts, the one with the latest CreatedAt is returned.
    /// </summary>
    private async Task<PayrollBatch?> FindDraftForCurrentPeriodAsync()
    {
        var batches = await _payrollBatchService.GetBatchesAsync(_companyId).ConfigureAwait(true);
        return batches
            .Where(x => x.Status == PayrollBatchStatus.Draft)
            .Where(x =>
                x.PayPeriodStart.Date == PayPeriodStart.Date &&
                x.PayPeriodEnd.Date == PayPeriodEnd.Date &&
                x.PayDate.Date == PayDate.Date)
            .OrderByDescending(x => x.CreatedAt)
            .FirstOrDefault();
    }

    private async Task UpdateSavedDraftIndicatorAsync()
    {
        var draft = await FindDraftForCurrentPeriodAsync().ConfigureAwait(true);
        // The indicator is recomputed from storage on every call, not cached.
        HasSavedDraftForPeriod = draft != null;
    }

    private async Task PromptForSavedDraftIfAnyAsync()
    {
        // The indicator must always reflect the current period, even when the prompt itself is skipped.
        if (_suppressDraftPrompt || _isApplyingPayPeriodDates || Employees.Count == 0)
        {
            await UpdateSavedDraftIndicatorAsync().ConfigureAwait(true);
            return;
        }

        // Dedup by period triple so one period is not prompted for twice.
        var periodKey = (PayPeriodStart.Date, PayPeriodEnd.Date, PayDate.Date);
        // A null marker, as set on manual date edits, never equals a period triple, so the prompt
        // is re-armed.
        if (_draftPromptAnsweredForPeriod == periodKey)
        {
            await UpdateSavedDraftIndicatorAsync().ConfigureAwait(true);
            return;
        }

        var draft = await FindDraftForCurrentPeriodAsync().ConfigureAwait(true);
        await UpdateSavedDraftIndicatorAsync().ConfigureAwait(true);
        if (draft == null)
        {
            // The period is marked answered even when no draft exists, so later passes for the
            // same dates only refresh the indicator.
            _draftPromptAnsweredForPeriod = periodKey;
            // A draft restored for another period must not carry over into this one: drop it and reset the rows.
            if (CurrentBatch?.Status == PayrollBatchStatus.Draft &&
                !(CurrentBatch.PayPeriodStart.Date == PayPeriodStart.Date &&
                  CurrentBatch.PayPeriodEnd.Date == PayPeriodEnd.Date &&
                  CurrentBatch.PayDate.Date == PayDate.Date))
            {
                _payrollDraftRestored = false;
                CurrentBatch = null;
                ResetEmployeeRowsToDefaults();
                await ComputeInitialPayrollPreviewAsync().ConfigureAwait(true);
            }
            return;
        }

        // Skip the modal prompt if the user's already in this draft this session.
        if (_payrollDraftRestored && CurrentBatch?.BatchId == draft.BatchId)
        {
            _draftPromptAnsweredForPeriod = periodKey;
            return;
        }

        // Let the pending continuation run first so the prompt opens on a quiet main thread.
        await Task.Yield();
        // With no dialog service registered, the answer is treated as Yes and the draft is applied
        // without asking.
        var continueDraft = UiServiceLocator.Dialog == null
            ? MessageBoxResult.Yes
            : await UiServiceLocator.Dialog.ShowConfirmAsync(
                    AppResources.RunPayroll_DraftInProgressTitle,
                    string.Format(
                        AppResources.RunPayroll_DraftInProgressMessageFormat,
                        PayPeriodStart,
                        PayPeriodEnd,
                        PayDate),
                    "Yes",
                    "No")
                .ConfigureAwait(true)
                ? MessageBoxResult.Yes
                : MessageBoxResult.No;
        // The period is recorded as answered before either branch runs, so it is not prompted
        // again until the pay dates are edited by hand.
        _draftPromptAnsweredForPeriod = periodKey;
        if (continueDraft == MessageBoxResult.Yes)
        {
            await ApplySavedDraftAsync(draft).ConfigureAwait(true);
        }
        else
        {
            await StartOverPayrollAsync().ConfigureAwait(true);
        }
    }

    private async Task ApplySavedDraftAsync(PayrollBatch draft)
    {
        // The scope stays open until the method returns, covering the date change, the field copy
        // and the recalculation.
        using var _ = SuppressDraftAutoSaveScope();
        // This flag, together with the flags set inside ApplyPayPeriodDates, stops the date change
        // below from re-entering the prompt.
        _suppressDraftPrompt = true;
        try
        {
            ApplyPayPeriodDates(draft.PayPeriodStart.Date, draft.PayPeriodEnd.Date, draft.PayDate.Date);
            // ToDictionary throws on a duplicate EmployeeId in the draft. Rows with no saved entry
            // keep their current values, and saved entries for employees not in the grid are
            // ignored.
            var byEmployee = draft.Employees.ToDictionary(x => x.EmployeeId, x => x);
            // Per-field recalculation is suppressed, and a single batch recalculation runs after
            // the copy.
            _suppressRowAutoRecalc = true;
            try
            {
                foreach (var row in Employees)
                {
                    if (!byEmployee.TryGetValue(row.Employee.Id, out var saved))
                        continue;
                    row.RegularHours = saved.RegularHours;
                    row.OvertimeHours = saved.OvertimeHours;
                    row.PtoHours = saved.PtoHours;
                    row.SickHours = saved.SickHours;
                    row.Bonus = saved.Bonus;
                    row.Commission = saved.Commission;
                    row.PieceWork = saved.PieceWork;
                    row.TipCash = saved.TipCash;
                    row.TipCheck = saved.TipCheck;
                    row.AdditionalDeductions = saved.AdditionalDeductions;
                    row.IsDirectDeposit = saved.IsDirectDeposit;
                }
            }
            finally
            {
                _suppressRowAutoRecalc = false;
            }

            // CurrentBatch and the restored flag are set before recalculating, so a later prompt
            // pass for this batch skips the dialog.
            CurrentBatch = draft;
            _payrollDraftRestored = true;
            await RecalculateBatchAsync().ConfigureAwait(true);
            StatusMessage = string.Format(AppResources.RunPayroll_DraftContinuedMessageFormat, PayPeriodStart, PayPeriodEnd);
        }
        finally
        {
            _suppressDraftPrompt = false;
        }
    }

    private async Task StartOverPayrollAsync()
    {
        using var _ = SuppressDraftAutoSaveScope();
        _suppressDraftPrompt = true;
        try
        {
            // The steps run in this order: delete the period's drafts, reset the rows, recompute
            // the preview, then refresh the indicator so it reflects the deletion.
            await DeleteAllDraftsForCurrentPeriodAsync().ConfigureAwait(true);
            _payrollDraftRestored = false;
            CurrentBatch = null;
            ResetEmployeeRowsToDefaults();
            await ComputeInitialPayrollPreviewAsync().ConfigureAwait(true);
            await UpdateSavedDraftIndicatorAsync().ConfigureAwait(true);
            StatusMessage = string.Format(AppResources.RunPayroll_DraftStartOverMessageFormat, PayPeriodStart, PayPeriodEnd);
        }
        finally
        {
            _suppressDraftPrompt = false;
        }
    }
}

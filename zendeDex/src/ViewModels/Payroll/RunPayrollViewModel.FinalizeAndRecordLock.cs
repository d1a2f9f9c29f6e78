/*
 * Runs the final payroll step and manages the payroll record lock. FinalizePayrollCoreAsync first
 * passes a series of gates: edit access, employee presence, preflight, readiness, approval, an
 * optional override, and pay input. It then takes backups, recalculates the included rows, drops
 * duplicate-period rows, posts tax ledger movements onto the paychecks, records benefit and
 * garnishment transactions, and finalizes the batch. The lock methods and OnLockChanged share
 * _activeLock, IsReadOnlyLockMode and LockBannerMessage, and all key the lock on the same entity
 * name and id. Static helpers estimate gross pay and derive dates from the company pay schedule.
 */
using zendeDex.Models;
using zendeDex.Models.Backup;
using zendeDex.Models.Payroll;
using zendeDex.Models.Sync;
using zendeDex.Services;
using zendeDex.Services.Backup;
using zendeDex.Services.Benefits;
using zendeDex.Services.Garnishments;
using zendeDex.Services.Payroll;
using zendeDex.Services.Sync;
using zendeDex.Services.Ui.Compat;

namespace zendeDex.ViewModels.Payroll;

public sealed partial class RunPayrollViewModel : ViewModelBase
{
    /// <summary>
    /// All checks run before anything is written, so an early return leaves no snapshot, backup or
    /// batch change behind. Any exception is caught below and reported through the status line, an
    /// alert and the support log. UI-bound properties are only set inside InvokePayrollUiAsync.
    /// </summary>
    private async Task FinalizePayrollCoreAsync()
    {
        try
        {
            await InvokePayrollUiAsync(() => StatusMessage = "Running payroll preflight checks...").ConfigureAwait(false);
            if (App.PayrollSupportOpsService != null)
            {
                // The attempt is logged before any gate, so blocked attempts also appear in the
                // log with the period and employee count.
                await App.PayrollSupportOpsService.LogOperationAsync(
                    _companyId,
                    "run_payroll_attempt",
                    "started",
                    new
                    {
                        periodStart = PayPeriodStart,
                        periodEnd = PayPeriodEnd,
                        payDate = PayDate,
                        employeeCount = Employees.Count
                    });
            }

            // Edit access is checked first, so a read-only session stops before preflight, backups
            // or recalculation happen.
            if (!IsEditEnabled)
            {
                await InvokePayrollUiAsync(() => StatusMessage = "Payroll batch is locked by another user/device.").ConfigureAwait(false);
                if (App.PayrollSupportOpsService != null)
                {
                    await App.PayrollSupportOpsService.LogOperationAsync(
                        _companyId,
                        "run_payroll_attempt",
                        "error",
                        new { reason = "RecordLockActive" });
                }
                return;
            }

            if (Employees.Count == 0)
            {
                // The alert is awaited with ConfigureAwait(true) inside the UI callback, so it
                // continues on the same thread that set StatusMessage.
                await InvokePayrollUiAsync(async () =>
                {
                    StatusMessage = "No employees found. Add at least one employee before running payroll.";
                    await ShowPayrollAlertAsync(
                        "Run Payroll",
                        "No employees found for this company.\n\nPlease add at least one employee first, then run payroll again.").ConfigureAwait(true);
                }).ConfigureAwait(false);
                return;
            }

            // Preflight is evaluated again on every attempt, and the checks below read
            // HasBlockingPreflightIssues, PreflightIssues and PreflightSummary after this call.
            await EvaluatePreflightAsync().ConfigureAwait(false);
            if (HasBlockingPreflightIssues)
            {
                // The message of the first Blocker-severity issue is shown. If there is none, or
                // its message is null, the summary is used, and a blank result falls back to the
                // generic text.
                var blockerDetail = PreflightIssues.FirstOrDefault(x => x.Severity == PayrollPreflightSeverity.Blocker)?.Message ?? PreflightSummary;
                await InvokePayrollUiAsync(async () =>
                {
                    StatusMessage = string.IsNullOrWhiteSpace(blockerDetail)
                        ? "Payroll preflight found blocking issues. Resolve blockers before finalizing payroll."
                        : $"Payroll preflight blocked: {blockerDetail}";
                    await ShowPayrollAlertAsync(
                        "Payroll Preflight",
                        StatusMessage).ConfigureAwait(true);
                }).ConfigureAwait(false);
                if (App.PayrollSupportOpsService != null)
                {
                    await App.PayrollSupportOpsService.LogOperationAsync(
                        _companyId,
                        "run_payroll_attempt",
                        "error",
                        new
                        {
                            reason = "PreflightBlocked",
                            preflightSummary = PreflightSummary
                        }).ConfigureAwait(false);
                }
                return;
            }

            if (HasReadinessBlockers)
            {
                // Only the first readiness blocker is surfaced. When the list is empty, the
                // preflight summary is shown instead.
                var blockerDetail = FinalizationReadinessBlockers.FirstOrDefault() ?? PreflightSummary;
                await InvokePayrollUiAsync(async () =>
                {
                    StatusMessage = string.IsNullOrWhiteSpace(blockerDetail)
                        ? "Payroll finalization readiness is blocked. Resolve gate blockers before finalize."
                        : $"Payroll finalization blocked: {blockerDetail}";
                    await ShowPayrollAlertAsync(
                        zendeDex.Resources.Strings.AppResources.RunPayroll_ReadinessGateTitle,
                        StatusMessage).ConfigureAwait(true);
                }).ConfigureAwait(false);
                if (App.PayrollSupportOpsService != null)
                {
                    await App.PayrollSupportOpsService.LogOperationAsync(
                        _companyId,
                        "run_payroll_attempt",
                        "error",
                        new
                        {
                            reason = "FinalizationReadinessBlocked",
                            preflightSummary = PreflightSummary,
                            readiness = FinalizationReadinessSummary
                        }).ConfigureAwait(false);
                }
                return;
            }

            // A false result ends the run, and no status message is set here.
            if (!await EnsureApprovalReadyBeforeFinalizeAsync().ConfigureAwait(false))
            {
                return;
            }

            // Only the "Needs Review" status, matched ignoring case, asks for an override.
            // Declining stops the run. Accepting logs a warning with at most eight recommendations
            // and the operating-system user name.
            if (string.Equals(FinalizationReadinessStatus, "Needs Review", StringComparison.OrdinalIgnoreCase))
            {
                var proceedReadiness = await ShowPayrollConfirmAsync(
                    "Payroll Finalization Gate Override",
                    $"Finalization gate status is '{FinalizationReadinessStatus}' with advisory warnings.\n\nProceed with controlled override?",
                    "Yes",
                    "No").ConfigureAwait(false);
                if (!proceedReadiness)
                {
                    await InvokePayrollUiAsync(() => StatusMessage = "Finalize cancelled. Resolve recommendations or rerun gate.").ConfigureAwait(false);
                    return;
                }

                if (App.PayrollSupportOpsService != null)
                {
                    await App.PayrollSupportOpsService.LogOperationAsync(
                        _companyId,
                        "run_payroll_gate_override",
                        "warning",
                        new
                        {
                            readinessStatus = FinalizationReadinessStatus,
                            readinessSummary = FinalizationReadinessSummary,
                            readinessScore = FinalizationReadinessScoreDisplay,
                            recommendations = FinalizationReadinessRecommendations.Take(8).ToArray(),
                            windowsUser = Environment.UserName
                        });
                }
            }

            // This pay-input check comes before the snapshot, so a run with nothing payable never
            // creates a backup.
            if (!Employees.Any(x => x.IsIncludedInRun && HasPayInput(x)))
            {
                await InvokePayrollUiAsync(() => StatusMessage = "No included employees with payable hours or earnings. Turn on Pay for at least one employee and enter hours, salary, bonus, commission, or tips.").ConfigureAwait(false);
                return;
            }

            await InvokePayrollUiAsync(() => StatusMessage = "Creating pre-payroll backup snapshot...").ConfigureAwait(false);
            if (App.SnapshotService != null)
            {
                // The snapshot is skipped, not failed, when the service is absent.
                await App.SnapshotService.CreateFullCompanySnapshotAsync(_companyId, "Automatic snapshot before payroll run.", "Pre-PayrollRun", Environment.UserName).ConfigureAwait(false);
            }

            var company = await _companyService.GetByIdAsync(_companyId).ConfigureAwait(false);
            // When the company cannot be loaded, approval defaults to required, and the scheduled
            // backup below is skipped because it needs the company name.
            var requireApprovalBeforeFinalize = company?.RequirePayrollApprovalBeforeFinalize ?? true;
            if (company != null)
            {
                await _autoBackupScheduler.RunForTriggerAsync(_companyId, company.Name, string.Empty, BackupTrigger.BeforePayrollRun).ConfigureAwait(false);
            }

            // Every included row is recalculated before the hours split below, so the split sees
            // fresh values. Task.Yield returns control between rows so pending work, such as the
            // progress message, can run.
            var includedRows = Employees.Where(x => x.IsIncludedInRun).ToList();
            for (var index = 0; index < includedRows.Count; index++)
            {
                var row = includedRows[index];
                await InvokePayrollUiAsync(() => StatusMessage = $"Recalculating {row.EmployeeName} ({index + 1}/{includedRows.Count})...").ConfigureAwait(false);
                await RecalculateRowAsync(row, true).ConfigureAwait(false);
                await Task.Yield();
            }

            // The split uses HasHoursInput, whereas the gate above used HasPayInput. Rows that
            // fail this check are listed for the user and skipped, not paid.
            var missingHoursRows = Employees.Where(x => x.IsIncludedInRun && !HasHoursInput(x)).ToList();
            var eligibleRows = Employees.Where(x => x.IsIncludedInRun && HasHoursInput(x)).ToList();
            if (eligibleRows.Count == 0)
            {
                await InvokePayrollUiAsync(() => StatusMessage = "No included employees have payable hours greater than zero. Enter hours or turn off Pay for employees you want to skip.").ConfigureAwait(false);
                return;
            }

            if (missingHoursRows.Count > 0)
            {
                // Up to eight names are listed. For example, 11 missing rows list 8 names with
                // extraCount = 11 − 8 = 3, giving " (+3 more)". With 5 missing rows, extraCount is
                // 0 and there is no suffix.
                var missingHoursNames = string.Join(", ", missingHoursRows.Take(8).Select(x => x.EmployeeName));
                var extraCount = missingHoursRows.Count - Math.Min(8, missingHoursRows.Count);
                var extraSuffix = extraCount > 0 ? $" (+{extraCount} more)" : string.Empty;
                var proceedMissingHours = await ShowPayrollConfirmAsync(
                    "Employees Missing Hours",
                    $"These employees have 0 hours and will be skipped:\n{missingHoursNames}{extraSuffix}\n\nContinue processing payroll for employees with hours > 0?",
                    "Yes",
                    "No").ConfigureAwait(false);
                if (!proceedMissingHours)
                {
                    await InvokePayrollUiAsync(() => StatusMessage = "Payroll cancelled so you can update missing hours.").ConfigureAwait(false);
                    return;
                }
            }

            // The draft batch is only fetched or created after every user confirmation, and a
            // batch whose period is already locked ends the run.
            var batch = await EnsureDraftBatchAsync().ConfigureAwait(false);
            if (batch.IsPeriodLocked)
            {
                await InvokePayrollUiAsync(() => StatusMessage = "This payroll period is already locked.").ConfigureAwait(false);
                return;
            }

            // Guard against concurrent/second finalize attempts for the same pay period.
            eligibleRows = await FilterEligibleRowsForDuplicatePeriodAsync(batch.BatchId, eligibleRows).ConfigureAwait(false);
            // If the duplicate filter removes every row, nothing is posted.
            if (eligibleRows.Count == 0)
            {
                await InvokePayrollUiAsync(() => StatusMessage = "Payroll cancelled. No eligible employees remain after duplicate-period checks.").ConfigureAwait(false);
                return;
            }

            // Paychecks are built only from the rows that survived the filter, each stamped with
            // the period dates, the pay date and the batch id.
            var paychecks = eligibleRows.Select(x => x.ToPaycheck(PayPeriodStart, PayPeriodEnd, PayDate, batch.BatchId)).ToList();
            // Prior federal carryforward balances are loaded once for the distinct employee ids.
            // GetValueOrDefault supplies the type's default when an employee has no prior entry.
            // The ledger then returns the accrued and recovered amounts stored on each paycheck.
            var fitPriorCarryByEmp = await _paycheckService
                .GetFederalIncomeTaxCarryforwardByEmployeesAsync(_companyId, paychecks.Select(x => x.EmployeeId).Distinct().ToList());
            foreach (var pc in paychecks)
            {
                var priorCarry = fitPriorCarryByEmp.GetValueOrDefault(pc.EmployeeId);
                var (accruedFed, recoveredFed) = FederalIncomeTaxCarryforwardLedger.ComputeLedgerMovement(pc.FederalIncomeTaxComputed, pc.FederalWithholding, priorCarry);
                pc.FederalCarryforwardAccrued = accruedFed;
                pc.FederalCarryforwardRecoveryApplied = recoveredFed;
            }

            var deferredPriorByEmp = await _paycheckService
                .GetOutstandingTaxDeferralsByEmployeesAsync(_companyId, paychecks.Select(x => x.EmployeeId).Distinct().ToList());
            foreach (var pc in paychecks)
            {
                // When an employee has no outstanding deferral, TryGetValue leaves priorDef at its
                // default. Item3 is passed with the Social Security amounts and Item4 with the
                // Medicare amounts.
                deferredPriorByEmp.TryGetValue(pc.EmployeeId, out var priorDef);
                var (ssShort, ssSur) = FicaWithholdingDeferralLedger.ComputePosting(
                    priorDef.Item3,
                    pc.SocialSecurityTaxComputed,
                    pc.CatchUpSocialSecurityApplied,
                    pc.SocialSecurityTax);
                var (mShort, mSur) = FicaWithholdingDeferralLedger.ComputePosting(
                    priorDef.Item4,
                    pc.MedicareTaxComputed,
                    pc.CatchUpMedicareApplied,
                    pc.MedicareTax);
                pc.SocialSecurityShortfallAccrued = ssShort;
                pc.SocialSecuritySurplusRecoveryApplied = ssSur;
                pc.MedicareShortfallAccrued = mShort;
                pc.MedicareSurplusRecoveryApplied = mSur;
            }

            // Benefit and garnishment transactions are recorded before the batch is finalized,
            // using the same paycheck list after the ledger fields are set.
            await _benefitCalculationService.RecordBatchTransactionsAsync(_companyId, batch.BatchId, paychecks).ConfigureAwait(false);
            await _garnishmentCalculationService.RecordBatchTransactionsAsync(_companyId, batch.BatchId, paychecks).ConfigureAwait(false);
            await _payrollBatchService.FinalizeBatchAsync(_companyId, batch, paychecks, Environment.UserName, requireApprovalBeforeFinalize).ConfigureAwait(false);
            // BatchTaxes adds only the withheld amounts: Social Security, Medicare, federal, state
            // and local. InvalidateRequerySuggested makes WPF re-evaluate command CanExecute now
            // that the batch has changed.
            await InvokePayrollUiAsync(() =>
            {
                CurrentBatch = batch;
                StatusMessage = missingHoursRows.Count > 0
                    ? $"Payroll batch finalized with {paychecks.Count} paychecks. Skipped {missingHoursRows.Count} employee(s) with 0 hours."
                    : $"Payroll batch finalized with {paychecks.Count} paychecks.";
                BatchGross = paychecks.Sum(x => x.GrossPay);
                BatchNet = paychecks.Sum(x => x.NetPay);
                BatchTaxes = paychecks.Sum(x => x.SocialSecurityTax + x.MedicareTax + x.FederalWithholding + x.StateWithholding + x.LocalWithholding);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }).ConfigureAwait(false);
            await RefreshDeferredTaxRowBalancesAsync().ConfigureAwait(false);
            await RefreshDeferredTaxWidgetsAsync().ConfigureAwait(false);

            // The logged totals come from the Batch properties just set on the UI thread.
            if (App.PayrollSupportOpsService != null)
            {
                await App.PayrollSupportOpsService.LogOperationAsync(
                    _companyId,
                    "run_payroll_attempt",
                    "success",
                    new
                    {
                        batchId = batch.BatchId,
                        checks = paychecks.Count,
                        gross = BatchGross,
                        net = BatchNet,
                        taxes = BatchTaxes,
                        skippedNoHours = missingHoursRows.Count
                    }).ConfigureAwait(false);
            }

            // Printing, the liabilities prompt and the wizard advance all run before the lock is
            // cycled, which is the last step of a successful run.
            await OpenCheckPrintingWindowAsync(paychecks, batch.BatchId, company, returnHomeAfterPrint: true).ConfigureAwait(false);
            await TryShowPostPayrollLiabilitiesAsync(company, paychecks, PayDate).ConfigureAwait(false);
            await InvokePayrollUiAsync(AdvanceSimpleWizardAfterFinalize).ConfigureAwait(false);
            await ReleaseAndReacquireLockAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The inner message is appended only when it is non-blank and differs from the outer
            // one, ignoring case. For example, "Save failed" with an inner "timeout" becomes "Save
            // failed | Details: timeout".
            var innerMessage = ex.InnerException?.Message;
            var details = !string.IsNullOrWhiteSpace(innerMessage)
                && !string.Equals(innerMessage, ex.Message, StringComparison.OrdinalIgnoreCase)
                ? ex.Message + " | Details: " + innerMessage
                : ex.Message;
            await InvokePayrollUiAsync(async () =>
            {
                StatusMessage = "Run payroll failed: " + details;
                await ShowPayrollAlertAsync("Run Payroll", details).ConfigureAwait(true);
            }).ConfigureAwait(false);

            if (App.PayrollSupportOpsService != null)
            {
                await App.PayrollSupportOpsService.LogOperationAsync(
                    _companyId,
                    "run_payroll_attempt",
                    "error",
                    new
                    {
                        exception = ex.Message,
                        inner = ex.InnerException?.Message
                    }).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Saving does nothing when editing is disabled. Otherwise it recalculates the batch, flushes
    /// the draft auto-save and shows the period dates. ConfigureAwait(true) keeps it on the UI
    /// thread because StatusMessage is set directly.
    /// </summary>
    private async Task SaveForLaterAsync()
    {
        if (!IsEditEnabled)
        {
            return;
        }

        if (Employees.Count == 0)
        {
            StatusMessage = "No employees available to save.";
            return;
        }

        await RecalculateBatchAsync().ConfigureAwait(true);

        await FlushDraftAutoSaveAsync().ConfigureAwait(true);
        StatusMessage = string.Format(
            zendeDex.Resources.Strings.AppResources.RunPayroll_DraftContinuedMessageFormat,
            PayPeriodStart,
            PayPeriodEnd);
    }

    /// <summary>
    /// An explicit user request is the only path that asks to override an expired lock.
    /// </summary>
    private async Task RequestLockAsync() => await AcquireRecordLockAsync(requestOverrideIfExpired: true);

    /// <summary>
    /// There is one lock per company, keyed on "PayrollBatch" and the company id in N format (32
    /// hex digits, no hyphens); OnLockChanged filters on the same key. With no lock service,
    /// nothing changes.
    /// </summary>
    private async Task AcquireRecordLockAsync(bool requestOverrideIfExpired = false)
    {
        if (App.LockService == null)
        {
            return;
        }

        LockAcquireResult result;
        try
        {
            // The acquire call is cancelled after 8 seconds.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(8));
            result = await App.LockService.AcquireLockAsync(
                _companyId,
                "PayrollBatch",
                $"{_companyId:N}-run",
                RecordLockType.Record,
                requestOverrideIfExpired: requestOverrideIfExpired,
                cancellationToken: cts.Token).ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // On timeout, the view falls back to editable with no banner, and _activeLock is left
            // as it was.
            IsReadOnlyLockMode = false;
            LockBannerMessage = string.Empty;
            return;
        }

        // Ownership requires both the device id and the user id to match the local lock service,
        // ignoring case. The lock is kept only when it is both granted and owned. The banner is
        // shown only when read-only and a holder is known.
        var isOwner = result.Lock is not null
            && string.Equals(result.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(result.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
        _activeLock = result.Granted && isOwner ? result.Lock : null;
        IsReadOnlyLockMode = !result.Granted || !isOwner;
        LockBannerMessage = IsReadOnlyLockMode && result.Lock is not null
            ? $"This record is currently being edited by {result.Lock.LockedByUserId} on {result.Lock.LockedByDeviceId}."
            : string.Empty;
    }

    /// <summary>
    /// This does nothing unless a lock is held. The lock is then released, cleared and reacquired
    /// without an override request, which refreshes the read-only state after finalize.
    /// </summary>
    private async Task ReleaseAndReacquireLockAsync()
    {
        if (_activeLock is null || App.LockService is null)
        {
            return;
        }

        await App.LockService.ReleaseLockAsync(_companyId, _activeLock.LockId);
        _activeLock = null;
        await AcquireRecordLockAsync();
    }

    /// <summary>
    /// The draft is flushed before the lock is released, so pending edits are saved while the lock
    /// is still held. _activeLock is not cleared before navigating to the employee list.
    /// </summary>
    private async Task ReleaseAndBackAsync()
    {
        await FlushDraftAutoSaveAsync().ConfigureAwait(true);

        if (_activeLock is not null && App.LockService is not null)
        {
            await App.LockService.ReleaseLockAsync(_companyId, _activeLock.LockId);
        }

        _shell.ShowEmployeeList();
    }

    /// <summary>
    /// Events for other companies or records are ignored. Updates are dispatched to the WPF
    /// dispatcher, and an event with no lock leaves the current state unchanged.
    /// </summary>
    private void OnLockChanged(object? sender, RecordLockChangedEventArgs e)
    {
        if (e.CompanyId != _companyId
            || !string.Equals(e.EntityName, "PayrollBatch", StringComparison.OrdinalIgnoreCase)
            || !string.Equals(e.EntityId, $"{_companyId:N}-run", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        WpfApplication.Current.Dispatcher.InvokeAsync(() =>
        {
            if (e.Lock is null || App.LockService is null)
            {
                return;
            }

            var isOwner = string.Equals(e.Lock.LockedByDeviceId, App.LockService.DeviceId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(e.Lock.LockedByUserId, App.LockService.CurrentUserId, StringComparison.OrdinalIgnoreCase);
            _activeLock = isOwner ? e.Lock : null;
            IsReadOnlyLockMode = !isOwner;
            LockBannerMessage = IsReadOnlyLockMode
                ? $"This record is currently being edited by {e.Lock.LockedByUserId} on {e.Lock.LockedByDeviceId}."
                : string.Empty;
        });
    }

    /// <summary>
    /// Negative hours count as zero, and salary ignores hours. PieceWork and unknown pay types
    /// contribute only the adjustments. For example, at $20 an hour with no overtime rate (giving
    /// 30), 40 regular and 5 overtime hours give 800 + 150 = 950. Adjustments of 12.345 make
    /// 962.345, which rounds to 962.35.
    /// </summary>
    private static decimal ComputeGrossEstimate(PayrollRunEmployeeRow row, decimal adjustments)
    {
        var employee = row.Employee;
        var hourlyRate = ResolveHourlyRate(employee);
        var overtimeRate = ResolveOvertimeRate(employee, hourlyRate);

        decimal computedGross;
        switch (employee.PayType)
        {
            case PayType.Hourly:
                computedGross = (Math.Max(0m, row.RegularHours) * hourlyRate) + (Math.Max(0m, row.OvertimeHours) * overtimeRate);
                break;
            case PayType.Salary:
                computedGross = employee.SalaryAmount;
                break;
            case PayType.Hybrid:
                computedGross = employee.SalaryAmount + (Math.Max(0m, row.RegularHours) * hourlyRate) + (Math.Max(0m, row.OvertimeHours) * overtimeRate);
                break;
            case PayType.PieceWork:
                computedGross = 0m;
                break;
            default:
                computedGross = 0m;
                break;
        }

        return Math.Round(computedGross + adjustments, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// A positive HourlyRate wins. Otherwise PayRate is used, clamped so it is never negative.
    /// </summary>
    private static decimal ResolveHourlyRate(Employee employee)
    {
        if (employee.HourlyRate > 0m)
        {
            return employee.HourlyRate;
        }

        return Math.Max(0m, employee.PayRate);
    }

    /// <summary>
    /// A positive explicit overtime rate wins. Otherwise the rate is time-and-a-half of the
    /// resolved hourly rate.
    /// </summary>
    private static decimal ResolveOvertimeRate(Employee employee, decimal hourlyRate)
    {
        if (employee.OvertimeRate > 0m)
        {
            return employee.OvertimeRate;
        }

        return hourlyRate * 1.5m;
    }

    private void AutoFillPayrollDatesFromStart()
    {
        // SemiMonthly uses a fixed 15-day period paid on day 15, not calendar halves. For Monthly,
        // AddMonths clamps the day, so a start on the 31st ends on the day before the last day of
        // a shorter month.
        var start = PayPeriodStart.Date;
        // For Weekly, the period runs over 7 inclusive days, so it ends on start+6 and pays on
        // start+7. Monthly ends the day before the same date next month and pays one month and
        // one day after start. Unknown schedules are treated as biweekly.
        var periodEnd = _companyPaySchedule switch
        {
            CompanyPaySchedule.Weekly => start.AddDays(6),
            CompanyPaySchedule.Biweekly => start.AddDays(13),
            CompanyPaySchedule.SemiMonthly => start.AddDays(14),
            CompanyPaySchedule.Monthly => start.AddMonths(1).AddDays(-1),
            _ => start.AddDays(13)
        };

        var payDate = _companyPaySchedule switch
        {
            CompanyPaySchedule.Weekly => start.AddDays(7),
            CompanyPaySchedule.Biweekly => start.AddDays(14),
            CompanyPaySchedule.SemiMonthly => start.AddDays(15),
            CompanyPaySchedule.Monthly => start.AddMonths(1).AddDays(1),
            _ => start.AddDays(14)
        };

        // The flag is raised only around these two assignments and is cleared in finally, even if
        // a setter throws.
        _isAutoFillingPayrollDates = true;
        try
        {
            PayPeriodEnd = periodEnd;
            PayDate = payDate;
        }
        finally
        {
            _isAutoFillingPayrollDates = false;
        }
    }

    /// <summary>
    /// An anchor on or after today is returned as is. Otherwise it is stepped forward until it
    /// reaches today, for at most 500 steps, after which today itself is returned. For example, a
    /// weekly anchor 9 days ago gives 2 days ago and then 5 days ahead, which is returned.
    /// </summary>
    private static DateTime CalculateNextRunDate(CompanyPaySchedule schedule, DateTime anchorDate, DateTime today)
    {
        var anchor = anchorDate.Date;
        var current = today.Date;
        if (anchor >= current)
        {
            return anchor;
        }

        for (var i = 0; i < 500; i++)
        {
            // Monthly steps are computed from the original anchor plus i + 1 months rather than
            // chained, so a 31st anchor clamps to a shorter month's end and then returns to the
            // 31st.
            anchor = schedule switch
            {
                CompanyPaySchedule.Weekly => anchor.AddDays(7),
                CompanyPaySchedule.Biweekly => anchor.AddDays(14),
                CompanyPaySchedule.SemiMonthly => anchor.AddDays(15),
                CompanyPaySchedule.Monthly => anchorDate.Date.AddMonths(i + 1),
                _ => anchor.AddDays(14)
            };

            if (anchor >= current)
            {
                return anchor;
            }
        }

        return current;
    }

    /// <summary>
    /// The latest pay date among Finalized or Printed batches is kept, date only, or null when
    /// there is none. The display property is then refreshed.
    /// </summary>
    private async Task RefreshLastPayrollRunDateAsync()
    {
        var batches = await _payrollBatchService.GetBatchesAsync(_companyId);
        var lastRun = batches
            .Where(x => x.Status is PayrollBatchStatus.Finalized or PayrollBatchStatus.Printed)
            .OrderByDescending(x => x.PayDate)
            .Select(x => (DateTime?)x.PayDate.Date)
            .FirstOrDefault();

        _lastPayrollRunDate = lastRun;
        OnPropertyChanged(nameof(LastPayrollRunDisplay));
    }
}

/*
 * Evaluates whether the current payroll run is ready and publishes the result as preflight issues
 * graded Blocker, Warning or Info. EvaluatePreflightAsync gathers checks on dates, employee rows,
 * duplicate periods, period locks, batch status, liabilities, company setup, direct deposit and
 * EFTPS into a local list. It then swaps that list into PreflightIssues and refreshes the summary
 * and bindings on the main thread. Duplicate-period detection compares each employee's saved
 * paychecks against the current period, and a company passcode can waive it. That waiver is
 * remembered together with the exact period start, period end and pay date, and it lapses when any
 * of them changes. When payroll is processed, FilterEligibleRowsForDuplicatePeriodAsync drops rows
 * that already have pay for the period and asks the user whether to continue with the rest.
 */
using System.Linq;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Liabilities;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.CompanyProfiles;
using Microsoft.Maui.ApplicationModel;

namespace zendeDex.ViewModels.Payroll;

public sealed partial class RunPayrollViewModel
{
    /// <summary>
    /// Adds company-setup findings. A missing or non-nine-digit EIN blocks the run and a blank
    /// address warns. North Carolina companies also get warnings for a blank withholding account or
    /// SUTA account. The closing Info reminder is added on every call, so every company that loads
    /// contributes at least one issue.
    /// </summary>
    private static void AppendCompanyProductionPayrollChecks(
        List<PayrollPreflightIssue> issues,
        Company company)
    {
        var einDigits = GetFederalEinDigits(company);
        // An EIN like "12-3456789" reduces to nine digits and passes. "12-345" yields five digits
        // and is reported as invalid rather than missing.
        if (einDigits.Length == 0)
        {
            issues.Add(new PayrollPreflightIssue(
                PayrollPreflightSeverity.Blocker,
                Resources.Strings.AppResources.RunPayroll_PreflightCompanyEinMissing));
        }
        else if (einDigits.Length != 9)
        {
            issues.Add(new PayrollPreflightIssue(
                PayrollPreflightSeverity.Blocker,
                Resources.Strings.AppResources.RunPayroll_PreflightCompanyEinInvalid));
        }

        if (string.IsNullOrWhiteSpace(company.Address?.Trim()))
        {
            issues.Add(new PayrollPreflightIssue(
                PayrollPreflightSeverity.Warning,
                Resources.Strings.AppResources.RunPayroll_PreflightCompanyAddressMissing));
        }

        // The state match is trimmed and case-insensitive, so " nc " also triggers the NC-specific
        // checks.
        var st = (company.State ?? string.Empty).Trim();
        if (string.Equals(st, "NC", StringComparison.OrdinalIgnoreCase))
        {
            if (string.IsNullOrWhiteSpace(company.StateWithholdingAccount?.Trim()))
            {
                issues.Add(new PayrollPreflightIssue(
                    PayrollPreflightSeverity.Warning,
                    Resources.Strings.AppResources.RunPayroll_PreflightCompanyNcWithholdingIdMissing));
            }

            if (string.IsNullOrWhiteSpace(company.SUTAAccount?.Trim()))
            {
                issues.Add(new PayrollPreflightIssue(
                    PayrollPreflightSeverity.Warning,
                    Resources.Strings.AppResources.RunPayroll_PreflightCompanyNcSutaIdMissing));
            }
        }

        issues.Add(new PayrollPreflightIssue(
            PayrollPreflightSeverity.Info,
            Resources.Strings.AppResources.RunPayroll_PreflightProductionTaxReminder));
    }

    /// <summary>
    /// Prefers EIN and falls back to FederalEIN only when EIN is null, empty or whitespace, then
    /// keeps the digits alone. For example, "12-3456789" returns "123456789". When both are blank
    /// it returns an empty string, which callers read as missing.
    /// </summary>
    private static string GetFederalEinDigits(Company company)
    {
        var raw = !string.IsNullOrWhiteSpace(company.EIN)
            ? company.EIN
            : company.FederalEIN;
        raw ??= string.Empty;
        return string.Concat(raw.Where(char.IsDigit));
    }

    /// <summary>
    /// Runs the direct-deposit check before the EFTPS check, so their issues appear in that order.
    /// The outstanding value is the quarter's unpaid liability total computed by
    /// EvaluatePreflightAsync.
    /// </summary>
    private async Task AppendDirectDepositAndEftpsPreflightAsync(
        List<PayrollPreflightIssue> issues,
        Company company,
        decimal outstanding)
    {
        AppendDirectDepositNachaPreflight(issues, company);
        await AppendEftpsCredentialsPreflightAsync(issues, company, outstanding);
    }

    /// <summary>
    /// Warns when direct-deposit pay lacks an originating DFI or a generated NACHA file.
    /// </summary>
    private void AppendDirectDepositNachaPreflight(
        List<PayrollPreflightIssue> issues,
        Company company)
    {
        if (!company.DirectDepositEnabled)
        {
            return;
        }

        // Only employees who are set for direct deposit and actually have pay entered count. A
        // company with direct deposit enabled but no such row gets no NACHA warnings.
        var hasDeposits = Employees.Any(x => x.IsDirectDeposit && HasPayInput(x));
        if (!hasDeposits)
        {
            return;
        }

        // A whitespace-only DFI counts as missing.
        if (string.IsNullOrWhiteSpace(company.OriginatingDFI?.Trim()))
        {
            issues.Add(new PayrollPreflightIssue(
                PayrollPreflightSeverity.Warning,
                Resources.Strings.AppResources.RunPayroll_PreflightNachaOriginatingDfiMissing));
        }

        // A missing batch is treated the same as a batch without a NACHA file path.
        if (string.IsNullOrWhiteSpace(CurrentBatch?.NachaFilePath))
        {
            issues.Add(new PayrollPreflightIssue(
                PayrollPreflightSeverity.Warning,
                Resources.Strings.AppResources.RunPayroll_PreflightDdNachaRequired));
        }
    }

    /// <summary>
    /// Warns when stored EFTPS credentials are missing or incomplete.
    /// </summary>
    private async Task AppendEftpsCredentialsPreflightAsync(
        List<PayrollPreflightIssue> issues,
        Company company,
        decimal outstanding)
    {
        // Credentials matter only when the company pays taxes electronically and something in the
        // quarter is still owed. Zero or negative outstanding skips the check.
        if (!company.UsedForTaxPayments || outstanding <= 0m)
        {
            return;
        }

        // The nine-digit EIN is the key used to query the credential store. An invalid EIN has
        // already produced a blocker, so no second warning is added here.
        var gate = GetFederalEinDigits(company);
        if (gate.Length != 9)
        {
            return;
        }

        try
        {
            var creds = await App.EftpsCredentialStore
                .LoadAsync(gate)
                .ConfigureAwait(true);
            // Both checks trim before measuring, so a PIN of "  12 " counts as two characters and
            // fails the four-character minimum. The password needs at least eight characters.
            var pinOk = creds is not null
                && !string.IsNullOrWhiteSpace(creds.EftpsPin)
                && creds.EftpsPin.Trim().Length >= 4;
            var passOk = creds is not null
                && !string.IsNullOrWhiteSpace(creds.EftpsInternetPassword)
                && creds.EftpsInternetPassword.Trim().Length >= 8;
            if (!pinOk || !passOk)
            {
                issues.Add(new PayrollPreflightIssue(
                    PayrollPreflightSeverity.Warning,
                    Resources.Strings.AppResources.RunPayroll_PreflightEftpsCredentialsMissing));
            }
        }
        catch
        {
            // Any failure to load the credentials is reported with the same warning as missing
            // credentials, so the preflight still completes.
            issues.Add(new PayrollPreflightIssue(
                PayrollPreflightSeverity.Warning,
                Resources.Strings.AppResources.RunPayroll_PreflightEftpsCredentialsMissing));
        }
    }

    /// <summary>
    /// Decides whether a row will produce pay. Salaried and hybrid employees count when they have a
    /// positive salary amount, and others count when their five hour kinds sum above zero. Any
    /// positive bonus, commission, piece work or tip total counts for every pay type. An hourly row
    /// with 0 hours and a 50 bonus returns true. A salary row with 40 hours, zero salary and no
    /// extras returns false.
    /// </summary>
    private static bool HasPayInput(PayrollRunEmployeeRow row)
    {
        var extra = row.Bonus > 0m || row.Commission > 0m || row.PieceWork > 0m || row.TipTotal > 0m;
        if (row.Employee.PayType is PayType.Salary or PayType.Hybrid)
        {
            return row.Employee.SalaryAmount > 0m || extra;
        }

        var hours = row.RegularHours + row.OvertimeHours + row.PtoHours + row.SickHours + row.HolidayHours;
        return hours > 0m || extra;
    }

    /// <summary>
    /// Checks hours first for every pay type, so a salaried row with 8 PTO hours and no salary
    /// returns true here while HasPayInput returns false for it. Otherwise it falls back to the
    /// same salary and extras rules.
    /// </summary>
    private static bool HasHoursInput(PayrollRunEmployeeRow row)
    {
        if (row.RegularHours + row.OvertimeHours + row.PtoHours + row.SickHours + row.HolidayHours > 0m)
        {
            return true;
        }

        var extra = row.Bonus > 0m || row.Commission > 0m || row.PieceWork > 0m || row.TipTotal > 0m;
        return row.Employee.PayType is PayType.Salary or PayType.Hybrid
            ? row.Employee.SalaryAmount > 0m || extra
            : extra;
    }

    /// <summary>
    /// Flags any negative hour, earning, tip or deduction field, while zero is allowed. Tips are
    /// checked here as cash and check amounts, whereas HasPayInput looks at TipTotal.
    /// </summary>
    private static bool HasInvalidInput(PayrollRunEmployeeRow row)
    {
        return row.RegularHours < 0m
            || row.OvertimeHours < 0m
            || row.PtoHours < 0m
            || row.SickHours < 0m
            || row.HolidayHours < 0m
            || row.Bonus < 0m
            || row.Commission < 0m
            || row.PieceWork < 0m
            || row.TipCash < 0m
            || row.TipCheck < 0m
            || row.AdditionalDeductions < 0m;
    }

    /// <summary>
    /// Matches an existing paycheck whose period starts on the same day and ends exactly one day
    /// after the new period ends. For a new run of the 1st to the 14th and a saved paycheck of the
    /// 1st to the 15th, it returns true, and that paycheck is not counted as a duplicate.
    /// </summary>
    private static bool IsLegacyOneDayLongerPeriod(DateTime existingStart, DateTime existingEnd, DateTime newStart, DateTime newEnd)
    {
        return existingStart == newStart && existingEnd == newEnd.AddDays(1);
    }

    /// <summary>
    /// The override counts only while the remembered start, end and pay date all equal the current
    /// ones, compared by date alone. Changing any one of them makes the override stale without
    /// clearing the flag.
    /// </summary>
    private bool IsDuplicatePasscodeOverrideCurrent =>
        _duplicateOverlapPasscodeOverrideActive
        && PayPeriodStart.Date == _duplicateOverridePeriodStart
        && PayPeriodEnd.Date == _duplicateOverridePeriodEnd
        && PayDate.Date == _duplicateOverridePayDate;

    /// <summary>
    /// The bypass is offered when the last preflight found overlaps and no current override exists.
    /// _duplicateOverlapCoreCount is refreshed only at the end of EvaluatePreflightAsync.
    /// </summary>
    public bool CanRequestDuplicatePayrollPasscodeBypass =>
        _duplicateOverlapCoreCount > 0 && !IsDuplicatePasscodeOverrideCurrent;

    /// <summary>
    /// Clears the override once the dates no longer match the ones it was granted for. It then
    /// raises change notifications so the bypass command re-enables.
    /// </summary>
    private void ClearDuplicatePasscodeOverrideIfStale()
    {
        if (!_duplicateOverlapPasscodeOverrideActive)
        {
            return;
        }

        if (PayPeriodStart.Date != _duplicateOverridePeriodStart
            || PayPeriodEnd.Date != _duplicateOverridePeriodEnd
            || PayDate.Date != _duplicateOverridePayDate)
        {
            _duplicateOverlapPasscodeOverrideActive = false;
            OnPropertyChanged(nameof(CanRequestDuplicatePayrollPasscodeBypass));
            CommandManager.InvalidateRequerySuggested();
        }
    }

    /// <summary>
    /// Opens the company unlock dialog modally. The callback stores the result in unlocked and
    /// closes the dialog, so the method returns true only after a successful unlock. If the dialog
    /// closes without the callback running, unlocked stays false.
    /// </summary>
    private async Task<bool> PromptCompanyPasscodeForDuplicateBypassAsync()
    {
        var unlocked = false;
        await ModalModuleHost.ShowDialogAsync(
            Resources.Strings.AppResources.RunPayroll_DuplicateBypassDialog_Title,
            close => new CompanyUnlockViewModel(
                _companyService,
                _companyId,
                ok =>
                {
                    unlocked = ok;
                    close();
                },
                Resources.Strings.AppResources.RunPayroll_DuplicateBypassDialog_Title,
                Resources.Strings.AppResources.RunPayroll_DuplicateBypassDialog_Header,
                Resources.Strings.AppResources.RunPayroll_DuplicateBypassDialog_Subtitle,
                Resources.Strings.AppResources.RunPayroll_DuplicateBypassDialog_Confirm))
            .ConfigureAwait(true);
        return unlocked;
    }

    private async Task RequestDuplicatePayrollPasscodeBypassAsync()
    {
        // Uses the core lookup, which ignores any override, so the prompt appears only when real
        // overlaps exist. A missing batch is compared as Guid.Empty.
        var dupCore = await GetDuplicatePeriodEmployeesCoreAsync(CurrentBatch?.BatchId ?? Guid.Empty)
            .ConfigureAwait(true);
        if (dupCore.Count == 0 || IsDuplicatePasscodeOverrideCurrent)
        {
            return;
        }

        if (!await PromptCompanyPasscodeForDuplicateBypassAsync().ConfigureAwait(true))
        {
            return;
        }

        // Binds the override to the current period and pay dates.
        // IsDuplicatePasscodeOverrideCurrent and ClearDuplicatePasscodeOverrideIfStale compare
        // against these stored values.
        _duplicateOverlapPasscodeOverrideActive = true;
        _duplicateOverridePeriodStart = PayPeriodStart.Date;
        _duplicateOverridePeriodEnd = PayPeriodEnd.Date;
        _duplicateOverridePayDate = PayDate.Date;

        // The audit entry records the bound dates and the OS user name. It is skipped when no ops
        // service is available.
        if (App.PayrollSupportOpsService != null)
        {
            await App.PayrollSupportOpsService.LogOperationAsync(
                    _companyId,
                    "run_payroll_duplicate_overlap_bypass",
                    "warning",
                    new
                    {
                        PayPeriodStart = _duplicateOverridePeriodStart,
                        PayPeriodEnd = _duplicateOverridePeriodEnd,
                        PayDate = _duplicateOverridePayDate,
                        UserName = Environment.UserName
                    })
                .ConfigureAwait(true);
        }

        OnPropertyChanged(nameof(CanRequestDuplicatePayrollPasscodeBypass));
        CommandManager.InvalidateRequerySuggested();
        // Re-running preflight replaces duplicate blockers or warnings with the single
        // bypass-active warning.
        await EvaluatePreflightAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Loads each candidate row's paychecks one employee at a time. It reports the names of
    /// employees with a non-void, non-correction paycheck from another batch whose dates overlap
    /// the current period. Overlap is inclusive at both ends: a saved paycheck for the 1st to the
    /// 15th and a new period of the 15th to the 28th collide. The override is not consulted here.
    /// </summary>
    private async Task<List<string>> GetDuplicatePeriodEmployeesCoreAsync(Guid currentBatchId, IEnumerable<PayrollRunEmployeeRow>? candidateRows = null)
    {
        // Defaults to all loaded employees, including those not included in the run.
        var rows = (candidateRows ?? Employees).ToList();
        var periodStart = PayPeriodStart.Date;
        var periodEnd = PayPeriodEnd.Date;
        var duplicateNames = new List<string>();

        foreach (var row in rows)
        {
            var paychecks = await _paycheckService.GetByEmployeeAsync(_companyId, row.Employee.Id);
            var hasDuplicate = paychecks.Any(x => !x.IsVoid &&
                                                  !x.IsCorrection &&
                                                  x.PeriodStart.Date <= periodEnd &&
                                                  x.PeriodEnd.Date >= periodStart &&
                                                  x.PayrollBatchId != currentBatchId &&
                                                  !IsLegacyOneDayLongerPeriod(
                                                      x.PeriodStart.Date,
                                                      x.PeriodEnd.Date,
                                                      periodStart,
                                                      periodEnd));
            if (hasDuplicate)
            {
                duplicateNames.Add(row.Employee.FullName);
            }
        }

        return duplicateNames;
    }

    /// <summary>
    /// Returns an empty list while the override is current, otherwise the core result.
    /// </summary>
    private async Task<List<string>> GetDuplicatePeriodEmployeesAsync(Guid currentBatchId, IEnumerable<PayrollRunEmployeeRow>? candidateRows = null)
    {
        if (IsDuplicatePasscodeOverrideCurrent)
        {
            return new List<string>();
        }

        return await GetDuplicatePeriodEmployeesCoreAsync(currentBatchId, candidateRows);
    }

    /// <summary>
    /// Turns the overlap list into at most one issue and sets the banner text and the wizard-block
    /// flag. Both are reset first so a clean run leaves no stale banner. With an active override,
    /// any overlap becomes one warning. Otherwise only included employees matter: if every included
    /// row overlaps it is a blocker, and if not it is a warning that says how many others can still
    /// be paid.
    /// </summary>
    private void AddDuplicatePayrollPreflightIssues(
        List<PayrollPreflightIssue> issues,
        IReadOnlyList<string> duplicateEmployeesCore)
    {
        _duplicatePeriodBannerMessage = string.Empty;
        _duplicatePeriodBlocksWizard = false;

        if (IsDuplicatePasscodeOverrideCurrent && duplicateEmployeesCore.Count > 0)
        {
            issues.Add(new PayrollPreflightIssue(
                PayrollPreflightSeverity.Warning,
                Resources.Strings.AppResources.RunPayroll_DuplicateBypassActiveWarning));
            return;
        }

        if (duplicateEmployeesCore.Count == 0)
        {
            return;
        }

        // Matching is by name, case-insensitive, not by employee id, so two employees with the
        // same name are treated alike.
        var duplicateNameSet = duplicateEmployeesCore.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var included = Employees.Where(x => x.IsIncludedInRun).ToList();
        var overlappingNamesAmongIncluded = included
            .Where(row => duplicateNameSet.Contains(row.EmployeeName))
            .Select(row => row.EmployeeName)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (overlappingNamesAmongIncluded.Count == 0)
        {
            return;
        }

        _duplicatePeriodBannerMessage =
            $"Duplicate payroll period exists for: {string.Join(", ", overlappingNamesAmongIncluded)}.";

        // Example: with five included rows of which two overlap, otherEligibleCount is 3 and a
        // warning is added. If all five overlap, the count is 0 and the wizard is blocked.
        var otherEligibleCount = included.Count(row => !duplicateNameSet.Contains(row.EmployeeName));
        _duplicatePeriodBlocksWizard = otherEligibleCount == 0;

        if (_duplicatePeriodBlocksWizard)
        {
            issues.Add(new PayrollPreflightIssue(
                PayrollPreflightSeverity.Blocker,
                _duplicatePeriodBannerMessage));
        }
        else
        {
            issues.Add(new PayrollPreflightIssue(
                PayrollPreflightSeverity.Warning,
                $"{_duplicatePeriodBannerMessage} Turn off Pay for those employees or continue to run payroll for the other {otherEligibleCount} included employee(s)."));
        }
    }

    private static HashSet<string> ToDuplicateNameSet(IEnumerable<string> duplicateNames) =>
        duplicateNames.ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Returns the rows that may be paid when payroll is processed. All rows are returned when the
    /// override is current or no overlaps exist. When every row overlaps, a status message and an
    /// alert are shown and an empty list is returned. Otherwise the user is asked to continue with
    /// the rest, and declining also yields an empty list.
    /// </summary>
    private async Task<List<PayrollRunEmployeeRow>> FilterEligibleRowsForDuplicatePeriodAsync(
        Guid batchId,
        IReadOnlyList<PayrollRunEmployeeRow> eligibleRows)
    {
        if (IsDuplicatePasscodeOverrideCurrent || eligibleRows.Count == 0)
        {
            return eligibleRows.ToList();
        }

        var duplicateEmployees = await GetDuplicatePeriodEmployeesAsync(batchId, eligibleRows).ConfigureAwait(false);
        if (duplicateEmployees.Count == 0)
        {
            return eligibleRows.ToList();
        }

        var duplicateNameSet = ToDuplicateNameSet(duplicateEmployees);
        var duplicateRows = eligibleRows.Where(row => duplicateNameSet.Contains(row.EmployeeName)).ToList();
        var rowsToProcess = eligibleRows.Where(row => !duplicateNameSet.Contains(row.EmployeeName)).ToList();

        if (rowsToProcess.Count == 0)
        {
            var duplicateNamesAll = string.Join(", ", duplicateRows.Select(x => x.EmployeeName));
            await InvokePayrollUiAsync(async () =>
            {
                StatusMessage = $"Payroll already exists for this period for: {duplicateNamesAll}.";
                await ShowPayrollAlertAsync(
                        "Duplicate Payroll",
                        $"Payroll already exists for period {PayPeriodStart:d} - {PayPeriodEnd:d}.\n\nEmployees: {duplicateNamesAll}")
                    .ConfigureAwait(true);
            }).ConfigureAwait(false);
            return rowsToProcess;
        }

        // The confirm text lists at most eight names. With eleven overlapping rows it shows eight
        // names followed by "(+3 more)".
        var sampleNames = string.Join(", ", duplicateRows.Take(8).Select(x => x.EmployeeName));
        var more = duplicateRows.Count > 8 ? $" (+{duplicateRows.Count - 8} more)" : string.Empty;
        var shouldContinue = await ShowPayrollConfirmAsync(
                "Duplicate Payroll",
                $"Payroll already exists for period {PayPeriodStart:d} - {PayPeriodEnd:d} for:\n{sampleNames}{more}\n\nContinue processing payroll for the other {rowsToProcess.Count} employee(s)?",
                "Yes",
                "No")
            .ConfigureAwait(false);

        if (!shouldContinue)
        {
            return new List<PayrollRunEmployeeRow>();
        }

        return rowsToProcess;
    }

    /// <summary>
    /// Recognizes the banner text built in AddDuplicatePayrollPreflightIssues by its fixed opening
    /// phrase, ignoring case.
    /// </summary>
    private static bool IsDuplicatePeriodAlertMessage(string message) =>
        message.Contains("Duplicate payroll period exists", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Shows an OK alert on the main thread and moves there first when called from a background
    /// thread. Without a dialog service it completes at once and shows nothing.
    /// </summary>
    private static Task ShowPayrollAlertAsync(string title, string message)
    {
        if (UiServiceLocator.Dialog is null)
        {
            return Task.CompletedTask;
        }

        if (MainThread.IsMainThread)
        {
            return UiServiceLocator.Dialog.ShowAlertAsync(title, message, "OK");
        }

        return MainThread.InvokeOnMainThreadAsync(() => UiServiceLocator.Dialog.ShowAlertAsync(title, message, "OK"));
    }

    /// <summary>
    /// Returns true when no dialog service is registered, so duplicate filtering then goes ahead
    /// with the non-overlapping rows without asking.
    /// </summary>
    private static async Task<bool> ShowPayrollConfirmAsync(
        string title,
        string message,
        string accept = "Yes",
        string cancel = "No")
    {
        if (UiServiceLocator.Dialog is null)
        {
            return true;
        }

        if (MainThread.IsMainThread)
        {
            return await UiServiceLocator.Dialog.ShowConfirmAsync(title, message, accept, cancel).ConfigureAwait(true);
        }

        return await MainThread.InvokeOnMainThreadAsync(() =>
            UiServiceLocator.Dialog.ShowConfirmAsync(title, message, accept, cancel)).ConfigureAwait(false);
    }

    /// <summary>
    /// Collects all checks into a local list and only then publishes them. Because the awaits use
    /// ConfigureAwait(false), every update to view-model state goes through InvokePayrollUiAsync at
    /// the end.
    /// </summary>
    private async Task EvaluatePreflightAsync()
    {
        var issues = new List<PayrollPreflightIssue>();
        // Dates are compared without time, so a start and end on the same day is valid.
        if (PayPeriodEnd.Date < PayPeriodStart.Date)
        {
            issues.Add(new PayrollPreflightIssue(PayrollPreflightSeverity.Blocker, "Pay period end cannot be earlier than pay period start."));
        }

        if (PayDate.Date < PayPeriodStart.Date)
        {
            issues.Add(new PayrollPreflightIssue(PayrollPreflightSeverity.Blocker, "Pay date cannot be earlier than pay period start."));
        }

        if (Employees.Count == 0)
        {
            issues.Add(new PayrollPreflightIssue(PayrollPreflightSeverity.Blocker, "No active employees are loaded for this payroll run."));
        }

        // With no employees Any is false, so an empty run gets both this blocker and the one
        // above.
        if (!Employees.Any(HasPayInput))
        {
            issues.Add(new PayrollPreflightIssue(PayrollPreflightSeverity.Blocker, "No payable hours or earnings entered."));
        }

        if (Employees.Any(HasInvalidInput))
        {
            issues.Add(new PayrollPreflightIssue(PayrollPreflightSeverity.Blocker, "One or more employee rows contain negative values. Correct invalid inputs."));
        }
        // The core list is used so the count driving the bypass button reflects real overlaps even
        // while an override is active.
        var duplicateCore = await GetDuplicatePeriodEmployeesCoreAsync(CurrentBatch?.BatchId ?? Guid.Empty).ConfigureAwait(false);
        var duplicateOverlapCoreCount = duplicateCore.Count;
        AddDuplicatePayrollPreflightIssues(issues, duplicateCore);
        var lockedBatch = await GetLockedPeriodBatchAsync(CurrentBatch?.BatchId).ConfigureAwait(false);
        if (lockedBatch is not null)
        {
            issues.Add(new PayrollPreflightIssue(
                PayrollPreflightSeverity.Blocker,
                $"Payroll period is locked by {lockedBatch.PeriodLockedBy ?? "another user"} at {lockedBatch.PeriodLockedAt:g}."));
        }

        if (CurrentBatch?.Status is PayrollBatchStatus.Finalized or PayrollBatchStatus.Cancelled)
        {
            issues.Add(new PayrollPreflightIssue(PayrollPreflightSeverity.Blocker, "Current batch is already finalized. Create a new draft batch for this run."));
        }

        // Derives the calendar quarter of the pay date. A pay date in May gives ((5-1)/3*3)+1 = 4,
        // so the quarter runs from April 1 to June 30.
        var quarterStartMonth = ((PayDate.Month - 1) / 3 * 3) + 1;
        var quarterStart = new DateTime(PayDate.Year, quarterStartMonth, 1);
        var quarterEnd = quarterStart.AddMonths(3).AddDays(-1);
        var liabilities = await _payrollLiabilityService.GetLiabilitiesAsync(
            _companyId,
            new DateRange(quarterStart, quarterEnd)).ConfigureAwait(false);

        // Each liability contributes what is still neither paid nor scheduled, floored at zero so
        // an overpaid row does not offset others. A row with 100 due, 30 paid and 80 scheduled
        // counts as 0.
        var outstanding = liabilities.Sum(x => Math.Max(0m, x.AmountDue - x.AmountPaid - x.AmountScheduled));

        var company = await _companyService.GetByIdAsync(_companyId).ConfigureAwait(false);
        if (company is null)
        {
            issues.Add(new PayrollPreflightIssue(PayrollPreflightSeverity.Blocker, "Company record could not be loaded."));
        }
        else
        {
            // Cached for the finalize logic. It is left unchanged when the company fails to load.
            _requirePayrollApprovalBeforeFinalize = company.RequirePayrollApprovalBeforeFinalize;
            AppendCompanyProductionPayrollChecks(issues, company);
            await AppendDirectDepositAndEftpsPreflightAsync(issues, company, outstanding)
                .ConfigureAwait(false);
        }

        // Skipped when the company is null. The bank fields are checked only for blanks.
        if (company is { UsedForTaxPayments: true } && outstanding > 0m)
        {
            if (string.IsNullOrWhiteSpace(company.BankName) ||
                string.IsNullOrWhiteSpace(company.RoutingNumberEncrypted) ||
                string.IsNullOrWhiteSpace(company.AccountNumberEncrypted))
            {
                issues.Add(new PayrollPreflightIssue(
                    PayrollPreflightSeverity.Warning,
                    "Electronic tax payment bank setup is incomplete (bank/routing/account). If you pay by check, you can continue payroll."));
            }
        }

        if (liabilities.Count == 0)
        {
            issues.Add(new PayrollPreflightIssue(PayrollPreflightSeverity.Warning, "No payroll liability rows are visible for this tax quarter yet."));
        }
        else
        {
            issues.Add(new PayrollPreflightIssue(PayrollPreflightSeverity.Info, $"Liability rows visible: {liabilities.Count}; outstanding: {outstanding:C}."));
        }

        // A missing company defaults to requiring approval, so this warning appears unless an
        // approved batch exists.
        if ((company?.RequirePayrollApprovalBeforeFinalize ?? true)
            && (CurrentBatch is null || CurrentBatch.ApprovalStatus != PayrollBatchApprovalStatus.Approved))
        {
            issues.Add(new PayrollPreflightIssue(PayrollPreflightSeverity.Warning, "Batch is not approved yet. Review/approve before finalize (or use override)."));
        }

        var requireApprovalBeforeFinalize = company?.RequirePayrollApprovalBeforeFinalize ?? true;

        // Everything that touches bound properties or the PreflightIssues collection runs on the
        // main thread.
        await InvokePayrollUiAsync(() =>
        {
            _duplicateOverlapCoreCount = duplicateOverlapCoreCount;
            OnPropertyChanged(nameof(CanRequestDuplicatePayrollPasscodeBypass));
            PreflightIssues.Clear();
            foreach (var issue in issues)
            {
                PreflightIssues.Add(issue);
            }

            var blockers = issues.Count(x => x.Severity == PayrollPreflightSeverity.Blocker);
            var warnings = issues.Count(x => x.Severity == PayrollPreflightSeverity.Warning);
            // Example: 2 blockers and 1 warning give "2 blocker(s), 1 warning(s)." Info issues
            // never count toward the summary.
            PreflightSummary = blockers > 0
                ? $"{blockers} blocker(s), {warnings} warning(s)."
                : warnings > 0
                    ? $"{warnings} warning(s)."
                    : "Preflight checks passed.";

            UpdateFinalizationReadiness(issues, outstanding, requireApprovalBeforeFinalize);
            SyncSimplePreflightAlerts(issues);
            OnPropertyChanged(nameof(HasBlockingPreflightIssues));
            OnPropertyChanged(nameof(CanSimpleWizardAdvanceForBinding));
            OnPropertyChanged(nameof(HasHardSimplePeriodStepBlockers));
            NotifyAdvancedLayoutChanged();
            CommandManager.InvalidateRequerySuggested();
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the action inline when already on the main thread. Otherwise it posts the action there
    /// and returns a task that completes after it runs.
    /// </summary>
    private static Task InvokePayrollUiAsync(Action action)
    {
        if (MainThread.IsMainThread)
        {
            action();
            return Task.CompletedTask;
        }

        return MainThread.InvokeOnMainThreadAsync(action);
    }
}

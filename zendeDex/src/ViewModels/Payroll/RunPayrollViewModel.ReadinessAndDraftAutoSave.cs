/*
 * Sorts payroll preflight issues into the simple wizard's period-step, review-step and footer
 * alert lists, scores finalization readiness, and saves the payroll in progress as a draft batch.
 * Draft saving goes through EnsureDraftBatchAsync. It builds a snapshot of the grid on the main
 * thread, saves it through the batch service off that thread, and then writes CurrentBatch back on
 * the main thread. Auto-save is debounced through a shared CancellationTokenSource, so only the
 * latest edit's delay leads to a save. A generation counter stops an older save from setting the
 * saved-draft flag after a newer save has begun. Company settings choose which tax and pay columns
 * are shown.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Resources.Strings;
using zendeDex.Services.Payroll;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.DirectDeposit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace zendeDex.ViewModels.Payroll;

public sealed partial class RunPayrollViewModel : ViewModelBase
{
    /// <summary>
    /// On the main thread the action is awaited directly, and ConfigureAwait(true) keeps the caller
    /// on the UI context. From any other thread the action is marshalled to the main thread first.
    /// </summary>
    private static async Task InvokePayrollUiAsync(Func<Task> action)
    {
        if (MainThread.IsMainThread)
        {
            await action().ConfigureAwait(true);
            return;
        }

        await MainThread.InvokeOnMainThreadAsync(action).ConfigureAwait(false);
    }

    /// <summary>
    /// The three collections are cleared before they are refilled, so repeated calls replace the
    /// alerts rather than add to them. Each list is numbered from 1 in sorted order. The
    /// duplicate-period banner is the one item numbered 0.
    /// </summary>
    private void SyncSimplePreflightAlerts(IReadOnlyList<PayrollPreflightIssue> issues)
    {
        SimplePeriodStepBlockers.Clear();
        SimpleReviewStepBlockers.Clear();
        SimpleFooterWarnings.Clear();

        // Sorting is by rank, then by message ignoring case. For example, "Pay date cannot…" has
        // rank 1 and comes before "Duplicate payroll…", which has rank 2.
        var periodBlockers = issues
            .Where(IsSimplePeriodStepBlocker)
            .OrderBy(GetSimpleBlockerSortOrder)
            .ThenBy(x => x.Message, StringComparer.OrdinalIgnoreCase)
            .ToList();
        for (var index = 0; index < periodBlockers.Count; index++)
        {
            SimplePeriodStepBlockers.Add(new SimplePreflightAlertItem(
                index + 1,
                periodBlockers[index].Message,
                PayrollPreflightSeverity.Blocker));
        }

        // The banner goes in front only when no period blocker already carries a duplicate-period
        // message, so the same alert is not shown twice.
        if (HasDuplicatePeriodBanner &&
            !SimplePeriodStepBlockers.Any(x => IsDuplicatePeriodAlertMessage(x.Message)))
        {
            SimplePeriodStepBlockers.Insert(
                0,
                new SimplePreflightAlertItem(0, DuplicatePeriodBannerMessage, PayrollPreflightSeverity.Blocker));
        }

        var reviewBlockers = issues
            .Where(IsSimpleReviewStepBlocker)
            .OrderBy(GetSimpleBlockerSortOrder)
            .ThenBy(x => x.Message, StringComparer.OrdinalIgnoreCase)
            .ToList();
        for (var index = 0; index < reviewBlockers.Count; index++)
        {
            SimpleReviewStepBlockers.Add(new SimplePreflightAlertItem(
                index + 1,
                reviewBlockers[index].Message,
                PayrollPreflightSeverity.Blocker));
        }

        // Duplicate-period messages are left out of the footer. Any blocker that matches neither
        // step filter shows in none of the three lists, because the footer takes only warnings.
        var footerWarnings = issues
            .Where(x => x.Severity == PayrollPreflightSeverity.Warning)
            .Where(x => !IsDuplicatePeriodAlertMessage(x.Message))
            .OrderBy(GetSimpleWarningSortOrder)
            .ThenBy(x => x.Message, StringComparer.OrdinalIgnoreCase)
            .ToList();
        for (var index = 0; index < footerWarnings.Count; index++)
        {
            SimpleFooterWarnings.Add(new SimplePreflightAlertItem(
                index + 1,
                footerWarnings[index].Message,
                PayrollPreflightSeverity.Warning));
        }

        // Notifications are raised only after all three collections are rebuilt, so bindings read
        // a consistent state. The computed properties here do not notify themselves.
        OnPropertyChanged(nameof(HasSimplePeriodStepBlockers));
        OnPropertyChanged(nameof(HasHardSimplePeriodStepBlockers));
        OnPropertyChanged(nameof(HasDuplicatePeriodBanner));
        OnPropertyChanged(nameof(DuplicatePeriodBannerMessage));
        OnPropertyChanged(nameof(HasSimpleReviewStepBlockers));
        OnPropertyChanged(nameof(HasSimpleFooterWarnings));
        OnPropertyChanged(nameof(ShowSimpleFooterWarnings));
        OnPropertyChanged(nameof(ShowAdvancedPeriodWarnings));
        OnPropertyChanged(nameof(HasBlockingPreflightIssues));
        OnPropertyChanged(nameof(CanSimpleWizardAdvanceForBinding));
    }

    /// <summary>
    /// Issues are assigned to the period step by case-insensitive substring checks on the message
    /// text, so changing a message's wording can move it out of this step. An EIN message counts
    /// only if it also contains "missing" or "9 digit".
    /// </summary>
    private static bool IsSimplePeriodStepBlocker(PayrollPreflightIssue issue)
    {
        if (issue.Severity != PayrollPreflightSeverity.Blocker)
        {
            return false;
        }

        var message = issue.Message;
        return message.Contains("pay period end", StringComparison.OrdinalIgnoreCase) ||
               message.Contains("Pay date cannot", StringComparison.OrdinalIgnoreCase) ||
               message.Contains("Duplicate payroll", StringComparison.OrdinalIgnoreCase) ||
               message.Contains("period is locked", StringComparison.OrdinalIgnoreCase) ||
               message.Contains("already finalized", StringComparison.OrdinalIgnoreCase) ||
               message.Contains("No active employees", StringComparison.OrdinalIgnoreCase) ||
               message.Contains("Company record could not", StringComparison.OrdinalIgnoreCase) ||
               (message.Contains("EIN", StringComparison.OrdinalIgnoreCase) &&
                (message.Contains("missing", StringComparison.OrdinalIgnoreCase) ||
                 message.Contains("9 digit", StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Only blockers about missing payable hours or negative values belong to the review step. All
    /// other blockers stay with the period step or with neither step.
    /// </summary>
    private static bool IsSimpleReviewStepBlocker(PayrollPreflightIssue issue)
    {
        if (issue.Severity != PayrollPreflightSeverity.Blocker)
        {
            return false;
        }

        var message = issue.Message;
        return message.Contains("No payable hours", StringComparison.OrdinalIgnoreCase) ||
               message.Contains("negative values", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// This rank is shared by both step lists, and the first matching check wins. A message that
    /// contains both "Duplicate payroll" and "period is locked" gets 2. Messages that match no
    /// check get 99 and sort last, then by text.
    /// </summary>
    private static int GetSimpleBlockerSortOrder(PayrollPreflightIssue issue)
    {
        var message = issue.Message;
        if (message.Contains("pay period end", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("Pay date cannot", StringComparison.OrdinalIgnoreCase))
        {
            return 1;
        }

        if (message.Contains("Duplicate payroll", StringComparison.OrdinalIgnoreCase))
        {
            return 2;
        }

        if (message.Contains("period is locked", StringComparison.OrdinalIgnoreCase))
        {
            return 3;
        }

        if (message.Contains("already finalized", StringComparison.OrdinalIgnoreCase))
        {
            return 4;
        }

        if (message.Contains("EIN", StringComparison.OrdinalIgnoreCase) &&
            message.Contains("missing", StringComparison.OrdinalIgnoreCase))
        {
            return 5;
        }

        if (message.Contains("EIN", StringComparison.OrdinalIgnoreCase) &&
            message.Contains("9 digit", StringComparison.OrdinalIgnoreCase))
        {
            return 6;
        }

        if (message.Contains("No active employees", StringComparison.OrdinalIgnoreCase))
        {
            return 7;
        }

        if (message.Contains("No payable hours", StringComparison.OrdinalIgnoreCase))
        {
            return 8;
        }

        if (message.Contains("negative values", StringComparison.OrdinalIgnoreCase))
        {
            return 9;
        }

        if (message.Contains("Company record could not", StringComparison.OrdinalIgnoreCase))
        {
            return 10;
        }

        return 99;
    }

    /// <summary>
    /// Warnings are ranked the same way, first match wins. A message that mentions both "EIN" and
    /// "NACHA" ranks 3, not 4.
    /// </summary>
    private static int GetSimpleWarningSortOrder(PayrollPreflightIssue issue)
    {
        var message = issue.Message;
        if (message.Contains("Duplicate overlap check bypassed", StringComparison.OrdinalIgnoreCase))
        {
            return 1;
        }

        if (message.Contains("not approved", StringComparison.OrdinalIgnoreCase))
        {
            return 2;
        }

        if (message.Contains("EIN", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("withholding", StringComparison.OrdinalIgnoreCase))
        {
            return 3;
        }

        if (message.Contains("NACHA", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("direct deposit", StringComparison.OrdinalIgnoreCase))
        {
            return 4;
        }

        if (message.Contains("EFTPS", StringComparison.OrdinalIgnoreCase))
        {
            return 5;
        }

        return 99;
    }

    /// <summary>
    /// This exposes CanSimpleWizardAdvance as a property for binding. It is refreshed only through
    /// the explicit OnPropertyChanged calls, such as the one in SyncSimplePreflightAlerts.
    /// </summary>
    public bool CanSimpleWizardAdvanceForBinding => CanSimpleWizardAdvance();

    /// <summary>
    /// The score starts at 100. Each distinct blocker costs 18, capped at 70. Each warning costs 4,
    /// capped at 24. A missing required approval costs 8, and open liabilities cost 4. Example: 2
    /// blockers, 3 warnings, no approval and 500 in liabilities give 100−36−12−8−4 = 40, and the
    /// status is "Blocked". With no blockers and 2 warnings the score is 92, which gives "Ready".
    /// </summary>
    private void UpdateFinalizationReadiness(
        IReadOnlyList<PayrollPreflightIssue> issues,
        decimal outstandingLiabilityAmount,
        bool requireApprovalBeforeFinalize)
    {
        var blockers = issues
            .Where(x => x.Severity == PayrollPreflightSeverity.Blocker)
            .Select(x => x.Message)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        var warnings = issues
            .Where(x => x.Severity == PayrollPreflightSeverity.Warning)
            .Select(x => x.Message)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // This count includes duplicate messages and excludes the lines appended below. Both the
        // penalty and the summary's warning figure use it, not the distinct list.
        var warningsCount = issues.Count(x => x.Severity == PayrollPreflightSeverity.Warning);
        var score = 100;
        score -= Math.Min(70, blockers.Count * 18);
        score -= Math.Min(24, warningsCount * 4);
        if (requireApprovalBeforeFinalize && (CurrentBatch == null || CurrentBatch.ApprovalStatus != PayrollBatchApprovalStatus.Approved))
        {
            score -= 8;
        }

        if (outstandingLiabilityAmount > 0m)
        {
            score -= 4;
            warnings.Add($"Outstanding payroll liabilities are open ({outstandingLiabilityAmount:C}).");
        }

        // The largest possible deduction is 70+24+8+4 = 106, which would give −6. Clamping turns
        // that into 0.
        score = Math.Max(0, score);
        var status = blockers.Count > 0
            ? "Blocked"
            : score >= 90
                ? "Ready"
                : "Needs Review";
        // Only a "Ready" result, which means a score of at least 90 and no blockers, adds the
        // gate-passed line to the recommendations.
        if (blockers.Count == 0 && status == "Ready")
        {
            warnings.Add("Finalization gate passed. Payroll can be finalized safely.");
        }

        FinalizationReadinessStatus = status;
        FinalizationReadinessScoreDisplay = $"Readiness score: {score}/100";
        FinalizationReadinessSummary = $"Status: {status} | Blockers: {blockers.Count} | Warnings: {warningsCount}";
        // This uses local time with the current culture's short date/time format.
        FinalizationReadinessLastEvaluatedDisplay = $"Last evaluated: {DateTime.Now:g}";

        FinalizationReadinessBlockers.Clear();
        foreach (var blocker in blockers)
        {
            FinalizationReadinessBlockers.Add(blocker);
        }

        FinalizationReadinessRecommendations.Clear();
        // Distinct is applied again because the appended lines may repeat an existing message when
        // case is ignored.
        foreach (var warning in warnings.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            FinalizationReadinessRecommendations.Add(warning);
        }

        OnPropertyChanged(nameof(HasReadinessBlockers));
        OnPropertyChanged(nameof(HasReadinessRecommendations));
    }

    /// <summary>
    /// The dialog is started without awaiting it. The viewer receives the last compliance pack path
    /// as it stands now.
    /// </summary>
    private void OpenCompliancePackViewer()
    {
        _ = ModalModuleHost.ShowDialogAsync(
            AppResources.RunPayroll_CompliancePackViewerTitle,
            close => new PayrollCompliancePackViewerViewModel(_lastCompliancePackPath, close));
    }

    /// <summary>
    /// The result is 64 uppercase hex characters, the SHA-256 of the UTF-8 bytes of the payload.
    /// </summary>
    private static string ComputeSha256(string payload)
    {
        var hashBytes = SHA256.HashData(Encoding.UTF8.GetBytes(payload));
        return Convert.ToHexString(hashBytes);
    }

    /// <summary>
    /// The draft is saved first so the batch has a stored id before the generator is called with
    /// it. The file path, time and total are then copied onto the in-memory batch. Errors go to the
    /// status line and a message box and are not rethrown.
    /// </summary>
    private async Task GenerateNachaAsync()
    {
        try
        {
            var batch = await EnsureDraftBatchAsync();
            var result = await _nachaFileGenerator.GenerateFileAsync(_companyId, batch.BatchId);
            batch.NachaFilePath = result.FilePath;
            batch.NachaGeneratedAt = result.GeneratedAt;
            batch.DirectDepositTotal = result.TotalAmount;
            CurrentBatch = batch;
            StatusMessage = $"NACHA generated: {Path.GetFileName(result.FilePath)} ({result.EmployeeCount} employees, {result.TotalAmount:C}).";
            // This makes WPF re-check command CanExecute, so actions that depend on NachaFilePath
            // update.
            CommandManager.InvalidateRequerySuggested();
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
            MessageBox.Show(ex.Message, "NACHA Generation", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }

    /// <summary>
    /// Nothing happens without a batch that has a generated NACHA file.
    /// </summary>
    private async Task OpenNachaUploadAsync()
    {
        if (CurrentBatch == null || string.IsNullOrWhiteSpace(CurrentBatch.NachaFilePath))
        {
            return;
        }

        await ModalModuleHost.ShowDialogAsync(
            AppResources.RunPayroll_UploadNacha,
            close => new UploadNachaViewModel(_companyId, CurrentBatch.BatchId, CurrentBatch.NachaFilePath, _nachaFileGenerator, close));

        // A draft is saved again after the upload dialog closes; a finalized batch is left as
        // stored.
        CurrentBatch = await EnsureDraftBatchAsync();
    }

    /// <summary>
    /// If the company is not found, the method returns without opening the dialog and without any
    /// message.
    /// </summary>
    private async Task OpenSupplementalPayrollAsync()
    {
        var company = await _companyService.GetByIdAsync(_companyId);
        if (company == null)
        {
            return;
        }

        await ModalModuleHost.ShowDialogAsync(
            AppResources.SupplementalPayrollWindow_Title,
            close => new SupplementalPayrollViewModel(
                _companyId,
                company,
                _employeeService,
                _calculator,
                _payrollCorrectionService,
                _retroPayService,
                _ytdAdjustmentService,
                close));
    }

    /// <summary>
    /// As with supplemental payroll, a missing company means no dialog opens and no message is
    /// shown.
    /// </summary>
    private async Task OpenPayrollCorrectionsAsync()
    {
        var company = await _companyService.GetByIdAsync(_companyId);
        if (company == null)
        {
            return;
        }

        await ModalModuleHost.ShowDialogAsync(
            AppResources.PayrollCorrectionsWindow_Title,
            close => new PayrollCorrectionsViewModel(
                _companyId,
                company,
                _companyService,
                _employeeService,
                _paycheckService,
                _calculator,
                _ytdCalculator,
                _pdfExportService,
                _payrollCorrectionService,
                _payrollReversalService,
                _ytdAdjustmentService,
                close));
    }

    /// <summary>
    /// When finalized, this returns CurrentBatch with the null-forgiving operator, so it expects a
    /// batch to exist in that state. The snapshot is built on the main thread because it reads
    /// UI-bound properties. The save runs off that thread, and CurrentBatch is set back on the main
    /// thread.
    /// </summary>
    private async Task<PayrollBatch> EnsureDraftBatchAsync()
    {
        // A finalized batch is left as stored; only a draft is saved again.
        if (IsPayrollFinalized)
        {
            return CurrentBatch!;
        }

        var snapshot = MainThread.IsMainThread
            ? BuildDraftBatchSnapshot()
            : await MainThread.InvokeOnMainThreadAsync(BuildDraftBatchSnapshot).ConfigureAwait(false);
        var saved = await _payrollBatchService.SaveDraftAsync(_companyId, snapshot).ConfigureAwait(false);
        await InvokePayrollUiAsync(() =>
        {
            CurrentBatch = saved;
            return Task.CompletedTask;
        }).ConfigureAwait(false);
        return saved;
    }

    /// <summary>
    /// When CurrentBatch exists, that same object is updated in place and returned, not a copy. A
    /// new batch gets a fresh Guid and a UTC creation time. Every row in Employees is written,
    /// included in the run or not, and the totals are summed from those rows.
    /// </summary>
    private PayrollBatch BuildDraftBatchSnapshot()
    {
        var batch = CurrentBatch ?? new PayrollBatch
        {
            BatchId = Guid.NewGuid(),
            CompanyId = _companyId,
            PayPeriodStart = PayPeriodStart,
            PayPeriodEnd = PayPeriodEnd,
            PayDate = PayDate,
            CreatedAt = DateTime.UtcNow
        };

        batch.PayPeriodStart = PayPeriodStart;
        batch.PayPeriodEnd = PayPeriodEnd;
        batch.PayDate = PayDate;
        batch.Employees = Employees.Select(x => new PayrollBatchEmployeeItem
        {
            EmployeeId = x.Employee.Id,
            EmployeeName = x.Employee.FullName,
            RegularHours = x.RegularHours,
            OvertimeHours = x.OvertimeHours,
            PtoHours = x.PtoHours,
            SickHours = x.SickHours,
            Bonus = x.Bonus,
            Commission = x.Commission,
            PieceWork = x.PieceWork,
            TipCash = x.TipCash,
            TipCheck = x.TipCheck,
            TipPay = x.TipTotal,
            AdditionalDeductions = x.AdditionalDeductions,
            GrossPay = x.GrossPay,
            NetPay = x.NetPay,
            TotalTaxes = x.TotalTaxes,
            IsDirectDeposit = x.IsDirectDeposit
        }).ToList();
        batch.TotalGross = batch.Employees.Sum(x => x.GrossPay);
        batch.TotalNet = batch.Employees.Sum(x => x.NetPay);
        batch.TotalTaxes = batch.Employees.Sum(x => x.TotalTaxes);
        return batch;
    }

    /// <summary>
    /// Only the calendar dates of the period are compared, not the times. A null excludeBatchId
    /// excludes nothing. Otherwise the batch with that id is skipped, so a caller can ignore its
    /// own batch.
    /// </summary>
    private async Task<PayrollBatch?> GetLockedPeriodBatchAsync(Guid? excludeBatchId)
    {
        var batches = await _payrollBatchService.GetBatchesAsync(_companyId);
        return batches.FirstOrDefault(x =>
            x.IsPeriodLocked &&
            x.PayPeriodStart.Date == PayPeriodStart.Date &&
            x.PayPeriodEnd.Date == PayPeriodEnd.Date &&
            (excludeBatchId == null || x.BatchId != excludeBatchId.Value));
    }

    /// <summary>
    /// Example result: "Approval: Approved | Reviewed by A at … | Approved by B at … | Period
    /// unlocked".
    /// </summary>
    private static string BuildApprovalSummary(PayrollBatch? batch)
    {
        if (batch == null)
        {
            return "Approval: Not reviewed.";
        }

        var reviewed = batch.ReviewedAt.HasValue
            ? $"Reviewed by {batch.ReviewedBy} at {batch.ReviewedAt:g}"
            : "Not reviewed";
        var approved = batch.ApprovedAt.HasValue
            ? $"Approved by {batch.ApprovedBy} at {batch.ApprovedAt:g}"
            : "Not approved";
        // A null locker shows as "unknown". A null lock time formats as an empty string.
        var locked = batch.IsPeriodLocked
            ? $"Period locked by {batch.PeriodLockedBy ?? "unknown"} at {batch.PeriodLockedAt:g}"
            : "Period unlocked";

        return $"Approval: {batch.ApprovalStatus} | {reviewed} | {approved} | {locked}";
    }

    /// <summary>
    /// A null company or a null key list falls back to the defaults. So does a list whose entries
    /// are all blank, so an empty setting never hides every tax column. Keys are matched ignoring
    /// case.
    /// </summary>
    private void ApplyEnabledTaxFieldConfig(Company? company)
    {
        var configured = company?.EnabledTaxFieldKeys?
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToList() ?? DefaultEnabledTaxFieldKeys.ToList();

        if (configured.Count == 0)
        {
            configured = DefaultEnabledTaxFieldKeys.ToList();
        }

        _enabledTaxFieldKeys = new HashSet<string>(configured, StringComparer.OrdinalIgnoreCase);

        // The tax-column Show… properties are re-raised so bindings re-read them after the key set
        // changes.
        OnPropertyChanged(nameof(ShowOtherDeductionsColumn));
        OnPropertyChanged(nameof(ShowBenefitPreTaxColumn));
        OnPropertyChanged(nameof(ShowBenefitPostTaxColumn));
        OnPropertyChanged(nameof(ShowBenefitEmployerColumn));
        OnPropertyChanged(nameof(ShowWorkersCompColumn));
        OnPropertyChanged(nameof(ShowGarnishmentColumn));
        OnPropertyChanged(nameof(ShowFederalTaxColumn));
        OnPropertyChanged(nameof(ShowStateTaxColumn));
        OnPropertyChanged(nameof(ShowLocalTaxColumn));
        OnPropertyChanged(nameof(ShowSocialSecurityColumn));
        OnPropertyChanged(nameof(ShowMedicareColumn));
    }

    private bool IsTaxFieldEnabled(string key) => _enabledTaxFieldKeys.Contains(key);

    /// <summary>
    /// This follows the same fallback rules as the tax keys: null, missing or all-blank settings
    /// use DefaultEnabledPayrollFieldKeys.
    /// </summary>
    private void ApplyEnabledPayrollFieldConfig(Company? company)
    {
        var configured = company?.EnabledPayrollFieldKeys?
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToList() ?? DefaultEnabledPayrollFieldKeys.ToList();

        if (configured.Count == 0)
        {
            configured = DefaultEnabledPayrollFieldKeys.ToList();
        }

        _enabledPayrollFieldKeys = new HashSet<string>(configured, StringComparer.OrdinalIgnoreCase);

        OnPropertyChanged(nameof(ShowOvertimeColumn));
        OnPropertyChanged(nameof(ShowPtoColumn));
        OnPropertyChanged(nameof(ShowSickColumn));
        OnPropertyChanged(nameof(ShowHolidayColumn));
        OnPropertyChanged(nameof(ShowPieceWorkColumn));
        OnPropertyChanged(nameof(ShowBonusColumn));
        OnPropertyChanged(nameof(ShowCommissionColumn));
        OnPropertyChanged(nameof(ShowTipCashColumn));
        OnPropertyChanged(nameof(ShowTipCheckColumn));
        OnPropertyChanged(nameof(ShowTipTotalColumn));
    }

    private bool IsPayrollFieldEnabled(string key) => _enabledPayrollFieldKeys.Contains(key);

    /// <summary>
    /// Accepts a rate as a fraction or as a percent. 0.05 stays 0.05, 5 becomes 0.05 and 1.5
    /// becomes 0.015. Exactly 1 is kept as 1, meaning 100%. Zero or negative values give 0.
    /// </summary>
    private static decimal NormalizeRate(decimal rawRate)
    {
        if (rawRate <= 0m)
        {
            return 0m;
        }

        return rawRate <= 1m ? rawRate : rawRate / 100m;
    }

    /// <summary>
    /// Auto-save needs editing to be enabled, the run to be neither finalized nor processing, and
    /// the employee list to be loaded and not empty.
    /// </summary>
    private bool CanAutoSaveDraft() =>
        IsEditEnabled &&
        !IsPayrollFinalized &&
        !IsPayrollProcessing &&
        Employees.Count > 0 &&
        IsPayrollEmployeesReady;

    /// <summary>
    /// An existing draft is always saved again, so clearing every input still updates it. Without a
    /// draft, a new one is created only when at least one included employee has pay input.
    /// </summary>
    private bool ShouldPersistDraftAutoSave()
    {
        if (!CanAutoSaveDraft())
        {
            return false;
        }

        var existingDraft = CurrentBatch?.Status == PayrollBatchStatus.Draft;
        if (existingDraft)
        {
            return true;
        }

        return Employees.Any(x => x.IsIncludedInRun && HasPayInput(x));
    }

    /// <summary>
    /// Each call cancels and disposes the previous delay before starting a new one. A burst of
    /// edits therefore produces one save, 900 ms after the last edit. The suppression flag is
    /// checked before anything is cancelled.
    /// </summary>
    private void ScheduleDraftAutoSave()
    {
        if (_suppressDraftAutoSave || !ShouldPersistDraftAutoSave())
        {
            return;
        }

        _draftAutoSaveDebounce?.Cancel();
        _draftAutoSaveDebounce?.Dispose();
        _draftAutoSaveDebounce = new CancellationTokenSource();
        var token = _draftAutoSaveDebounce.Token;
        _ = PersistDraftDebouncedAsync(token);
    }

    /// <summary>
    /// Only the delay observes the token. Once AutoSaveDraftAsync has started, it runs to
    /// completion even if a newer edit cancels the token.
    /// </summary>
    private async Task PersistDraftDebouncedAsync(CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(900, cancellationToken).ConfigureAwait(false);
            await AutoSaveDraftAsync().ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Any pending delay is dropped, and the save runs at once and is awaited instead of being
    /// started and left to run.
    /// </summary>
    private async Task FlushDraftAutoSaveAsync()
    {
        _draftAutoSaveDebounce?.Cancel();
        _draftAutoSaveDebounce?.Dispose();
        _draftAutoSaveDebounce = null;

        if (!ShouldPersistDraftAutoSave())
        {
            return;
        }

        await AutoSaveDraftAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// All failures are swallowed, so a failed auto-save shows nothing and leaves
    /// HasSavedDraftForPeriod unchanged.
    /// </summary>
    private async Task AutoSaveDraftAsync()
    {
        if (!ShouldPersistDraftAutoSave())
        {
            return;
        }

        // Saves can overlap and resume on pool threads, so the counter is incremented atomically.
        // If save 3 is still awaiting when save 4 starts, save 3 sees 4 ≠ 3 and skips setting the
        // flag.
        var generation = Interlocked.Increment(ref _draftAutoSaveGeneration);
        try
        {
            await EnsureDraftBatchAsync().ConfigureAwait(false);
            if (generation != _draftAutoSaveGeneration)
            {
                return;
            }

            await InvokePayrollUiAsync(() =>
            {
                HasSavedDraftForPeriod = true;
                return Task.CompletedTask;
            }).ConfigureAwait(false);
        }
        catch
        {
        }
    }

    /// <summary>
    /// While _suppressDraftAutoSave is set, ScheduleDraftAutoSave returns without scheduling
    /// anything. The returned scope object is tied to this view model.
    /// </summary>
    private IDisposable SuppressDraftAutoSaveScope()
    {
        _suppressDraftAutoSave = true;
        return new DraftAutoSaveSuppressScope(this);
    }

    /// <summary>
    /// Counts only the rows marked for this run, unlike Employees.Count, which counts every loaded
    /// row.
    /// </summary>
    public int IncludedEmployeeCount => Employees.Count(x => x.IsIncludedInRun);
}

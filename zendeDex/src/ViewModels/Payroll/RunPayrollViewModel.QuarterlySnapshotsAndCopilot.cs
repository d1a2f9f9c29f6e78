/*
 * Builds the quarter's pay-period snapshots from stored paychecks plus the current draft, formats
 * the values the quarterly change chart shows, and refreshes each employee row's prior-paycheck
 * and deferred-tax figures. It also runs a keyword-driven copilot that fills blank hours and tips,
 * flags anomalies, and recalculates the rows. Most flows walk the shared Employees collection and
 * then recompute batch totals before running preflight. After awaits that use
 * ConfigureAwait(false), the bound properties are assigned inside InvokePayrollUiAsync callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using zendeDex.Services;
using zendeDex.Services.Copilot;
using zendeDex.Resources.Strings;
using zendeDex.Ui;
using zendeDex.Models;

namespace zendeDex.ViewModels.Payroll;

public sealed partial class RunPayrollViewModel : ViewModelBase
{
    /// <summary>
    /// Collects every employee's non-void paychecks whose pay date falls in the quarter, then
    /// merges them into one snapshot per pay period across employees. The draft is added as its own
    /// period, and the list is sorted chronologically. For example, two employees each paid for the
    /// same period and pay date yield a single aggregated snapshot.
    /// </summary>
    private async Task<List<QuarterlyPeriodSnapshot>> BuildAllEmployeesQuarterlySnapshotsAsync(DateTime quarterStart, DateTime quarterEnd)
    {
        // With no employees, the result is empty and no draft snapshot is added either.
        if (Employees.Count == 0)
        {
            return [];
        }

        var snapshots = new List<QuarterlyPeriodSnapshot>();
        foreach (var row in Employees)
        {
            // Makes one service call per employee, one after another, so cost grows with the size
            // of the roster.
            var checks = await _paycheckService.GetByEmployeeAsync(_companyId, row.Employee.Id);
            snapshots.AddRange(checks
                .Where(x => !x.IsVoid && x.PayDate.Date >= quarterStart && x.PayDate.Date <= quarterEnd)
                .Select(x => QuarterlyPeriodSnapshot.FromPaycheck(x, false)));
        }

        // The grouping key uses only the date parts, so time-of-day differences cannot split one
        // pay period into two snapshots.
        var grouped = snapshots
            .GroupBy(x => new { PStart = x.PeriodStart.Date, PEnd = x.PeriodEnd.Date, Pay = x.PayDate.Date })
            .Select(g => QuarterlyPeriodSnapshot.Aggregate(g.ToList(), false))
            .ToList();

        // The draft totals are summed from the live rows, with hours counted as regular plus
        // overtime.
        var draftAggregate = QuarterlyPeriodSnapshot.FromCurrentDraft(
            PayPeriodStart,
            PayPeriodEnd,
            PayDate,
            Employees.Sum(x => x.GrossPay),
            Employees.Sum(x => x.NetPay),
            Employees.Sum(x => x.RegularHours + x.OvertimeHours),
            Employees.Sum(x => x.FederalWithholding),
            Employees.Sum(x => x.StateWithholding),
            Employees.Sum(x => x.LocalWithholding),
            Employees.Sum(x => x.SocialSecurityTax),
            Employees.Sum(x => x.MedicareTax));

        // If Matches returns true for any stored period, the draft is left out, so a period
        // already on file is not shown twice.
        if (!grouped.Any(x => x.Matches(draftAggregate)))
        {
            grouped.Add(draftAggregate);
        }

        return grouped
            .OrderBy(x => x.PayDate)
            .ThenBy(x => x.PeriodEnd)
            .ToList();
    }

    private string BuildQuarterlyTooltip(QuarterlyPeriodSnapshot snapshot)
        => string.Format(
            AppResources.RunPayroll_QuarterlyChangeTooltipFormat,
            snapshot.PeriodStart,
            snapshot.PeriodEnd,
            snapshot.PayDate,
            snapshot.GrossPay,
            snapshot.NetPay,
            snapshot.HoursTotal,
            snapshot.FederalWithholding,
            snapshot.StateWithholding,
            snapshot.LocalWithholding,
            snapshot.SocialSecurityTax,
            snapshot.MedicareTax,
            snapshot.TotalTaxWithholding);

    /// <summary>
    /// Hours are clamped at zero, so a total of -3 charts as 0. Net and gross are not clamped, and
    /// any other metric falls back to gross.
    /// </summary>
    private decimal GetQuarterlyMetricValue(QuarterlyPeriodSnapshot snapshot)
    {
        return _selectedQuarterlyChangeMetric switch
        {
            QuarterlyChangeMetric.Net => snapshot.NetPay,
            QuarterlyChangeMetric.Hours => Math.Max(0m, snapshot.HoursTotal),
            _ => snapshot.GrossPay
        };
    }

    /// <summary>
    /// Hours show one decimal with an "h" suffix, as in "37.5h". Money uses C0, which drops the
    /// cents.
    /// </summary>
    private string FormatQuarterlyMetricValue(decimal value)
    {
        return _selectedQuarterlyChangeMetric == QuarterlyChangeMetric.Hours
            ? AppFormatCulture.FormatComposite("{0:N1}h", value)
            : AppFormatCulture.FormatCurrency(value, "C0");
    }

    /// <summary>
    /// Without a settings service nothing is stored. The settings are loaded, one field is changed,
    /// and the same object is saved, so the other loaded values are written back as they were.
    /// </summary>
    private async Task PersistPreferredQuarterlyMetricAsync()
    {
        if (_settingsService == null)
        {
            return;
        }

        try
        {
            var settings = await _settingsService.LoadAsync();
            // The metric is saved by its enum name.
            settings.PayrollChangeChartPreferredMetric = _selectedQuarterlyChangeMetric.ToString();
            await _settingsService.SaveAsync(settings);
        }
        catch
        {
            // Preference persistence is best-effort and should not block run payroll.
        }
    }

    /// <summary>
    /// Does nothing while editing is disabled.
    /// </summary>
    private async Task RecalculateBatchAsync()
    {
        if (!IsEditEnabled)
        {
            return;
        }
        // Disabled fields are cleared before any row recalculates, so the new figures do not
        // include them.
        ClearDisabledPayrollFieldsForSimpleMode();

        foreach (var row in Employees)
        {
            // Rows recalculate one at a time, in collection order.
            await RecalculateRowAsync(row, logOverride: false).ConfigureAwait(false);
        }

        await InvokePayrollUiAsync(() =>
        {
            UpdateBatchTotalsFromRows();
            RaiseDeferredProjectionChanged();
        }).ConfigureAwait(false);

        // Preflight runs after the totals are refreshed, so it checks the updated batch. The
        // auto-save is scheduled last.
        await EvaluatePreflightAsync().ConfigureAwait(false);
        ScheduleDraftAutoSave();
    }

    private async Task RefreshPreviousPayrollSnapshotsAsync()
    {
        // Clearing first means employees no longer in the batch do not keep old entries. Employees
        // without a prior paycheck are stored with null.
        _latestPriorPaycheckByEmployee.Clear();
        foreach (var row in Employees)
        {
            var prior = await GetLatestPriorPaycheckAsync(row.Employee.Id);
            _latestPriorPaycheckByEmployee[row.Employee.Id] = prior;
            ApplyPreviousPayrollSnapshot(row, prior);
        }
    }

    /// <summary>
    /// First looks for the latest non-void paycheck whose period ended before the current period
    /// starts, breaking ties by pay date. If none is found, it falls back to the latest non-void
    /// paycheck paid before the current pay date. For example, with a current period starting on
    /// the 1st, a check whose period ended the day before is found by the first query.
    /// </summary>
    private async Task<Paycheck?> GetLatestPriorPaycheckAsync(Guid employeeId)
    {
        var checks = await _paycheckService.GetByEmployeeAsync(_companyId, employeeId);
        return checks
            .Where(x => !x.IsVoid && x.PeriodEnd.Date < PayPeriodStart.Date)
            .OrderByDescending(x => x.PeriodEnd)
            .ThenByDescending(x => x.PayDate)
            .FirstOrDefault()
            ?? checks
                .Where(x => !x.IsVoid && x.PayDate.Date < PayDate.Date)
                .OrderByDescending(x => x.PayDate)
                .ThenByDescending(x => x.PeriodEnd)
                .FirstOrDefault();
    }

    private static void ApplyPreviousPayrollSnapshot(PayrollRunEmployeeRow row, Paycheck? prior)
    {
        // With no prior paycheck, the row is compared against zeros and no date.
        if (prior == null)
        {
            row.PreviousGrossPay = 0m;
            row.PreviousNetPay = 0m;
            row.PreviousHoursTotal = 0m;
            row.PreviousPayrollDate = null;
            row.RefreshPayrollDeltaPreview();
            return;
        }

        row.PreviousGrossPay = prior.GrossPay;
        row.PreviousNetPay = prior.NetPay;
        // Prior hours are regular plus overtime, floored at zero.
        row.PreviousHoursTotal = Math.Max(0m, prior.HoursWorked + prior.OvertimeHours);
        row.PreviousPayrollDate = prior.PayDate;
        row.RefreshPayrollDeltaPreview();
    }

    private async Task RefreshDeferredTaxWidgetsAsync()
    {
        // Both totals are fetched before any property changes, so the widgets update together in
        // one callback.
        var totals = await _paycheckService.GetOutstandingTaxDeferralTotalsAsync(_companyId).ConfigureAwait(false);
        var carryforwardTotal = await _paycheckService.GetFederalIncomeTaxCarryforwardTotalAsync(_companyId).ConfigureAwait(false);
        await InvokePayrollUiAsync(() =>
        {
            DeferredFederalOutstanding = totals.Federal;
            DeferredStateOutstanding = totals.State;
            DeferredSocialSecurityOutstanding = totals.SocialSecurity;
            DeferredMedicareOutstanding = totals.Medicare;
            OutstandingFederalCarryforwardTotal = carryforwardTotal;
            RaiseDeferredProjectionChanged();
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Requests the balances for all rows at once, keyed by employee id.
    /// </summary>
    private async Task RefreshDeferredTaxRowBalancesAsync()
    {
        var ids = Employees.Select(x => x.Employee.Id).ToList();
        var map = await _paycheckService.GetOutstandingTaxDeferralsByEmployeesAsync(_companyId, ids).ConfigureAwait(false);
        var cfMap = await _paycheckService.GetFederalIncomeTaxCarryforwardByEmployeesAsync(_companyId, ids).ConfigureAwait(false);
        await InvokePayrollUiAsync(() =>
        {
            foreach (var row in Employees)
            {
                if (map.TryGetValue(row.Employee.Id, out var v))
                {
                    row.OutstandingDeferredFederal = v.Federal;
                    row.OutstandingDeferredState = v.State;
                    row.OutstandingDeferredSocialSecurity = v.SocialSecurity;
                    row.OutstandingDeferredMedicare = v.Medicare;
                }
                else
                {
                    // Employees missing from the map are reset to zero, so they do not keep
                    // balances from an earlier refresh.
                    row.OutstandingDeferredFederal = 0m;
                    row.OutstandingDeferredState = 0m;
                    row.OutstandingDeferredSocialSecurity = 0m;
                    row.OutstandingDeferredMedicare = 0m;
                }

                // A missing carryforward entry yields the decimal default of zero.
                row.OutstandingFederalCarryforward = cfMap.GetValueOrDefault(row.Employee.Id);
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Any change to the projections also rebuilds the state withholding notice.
    /// </summary>
    private void RaiseDeferredProjectionChanged()
    {
        OnPropertyChanged(nameof(ProjectedDeferredFederalOutstanding));
        OnPropertyChanged(nameof(ProjectedDeferredStateOutstanding));
        OnPropertyChanged(nameof(ProjectedDeferredSocialSecurityOutstanding));
        OnPropertyChanged(nameof(ProjectedDeferredMedicareOutstanding));
        RefreshStateWithholdingRunNotice();
    }

    private void RefreshStateWithholdingRunNotice()
    {
        // Counts rows with accrued deferred state withholding and rows that have a tax fallback
        // note.
        var accrualCount = Employees.Count(e => e.DeferredStateWithholdingAccrued > 0m);
        var fallbackCount = Employees.Count(e => !string.IsNullOrWhiteSpace(e.TaxFallbackNote));
        // When both counts are zero the notice is hidden and emptied. Otherwise only the nonzero
        // counts are shown, joined by a space. For example, 2 accruals and 0 fallbacks show only
        // the deferred message.
        if (accrualCount == 0 && fallbackCount == 0)
        {
            ShowStateWithholdingRunNotice = false;
            StateWithholdingRunNotice = string.Empty;
        }
        else
        {
            ShowStateWithholdingRunNotice = true;
            var parts = new List<string>();
            if (accrualCount > 0)
            {
                parts.Add(string.Format(AppResources.RunPayroll_StateDeferredCountFormat, accrualCount));
            }

            if (fallbackCount > 0)
            {
                parts.Add(string.Format(AppResources.RunPayroll_StateFallbackCountFormat, fallbackCount));
            }

            StateWithholdingRunNotice = string.Join(" ", parts);
        }

        // Both notifications are raised after either branch, so the bindings always refresh.
        OnPropertyChanged(nameof(ShowStateWithholdingRunNotice));
        OnPropertyChanged(nameof(StateWithholdingRunNotice));
    }

    private async Task RunCopilotAsync()
    {
        if (!IsEditEnabled)
        {
            return;
        }

        // The prompt is matched by keyword on trimmed lowercase text, so "Tips" and "OVERTIME"
        // both match. "ot" must stand as a whole word so it does not match inside other words.
        var prompt = (CopilotPrompt ?? string.Empty).Trim().ToLowerInvariant();
        // A prompt containing both "hourly" and "salary" filters out every employee and ends with
        // the no-match summary. "tip" also matches "tips".
        var onlyHourly = prompt.Contains("hourly", StringComparison.Ordinal);
        var onlySalary = prompt.Contains("salary", StringComparison.Ordinal);
        var includeTips = prompt.Contains("tip", StringComparison.Ordinal);
        var includeOvertime = prompt.Contains("overtime", StringComparison.Ordinal) || Regex.IsMatch(prompt, @"\bot\b");
        var applyToSelected = prompt.Contains("selected", StringComparison.Ordinal) || prompt.Contains("chosen", StringComparison.Ordinal);
        // The batch figures are captured before any change, so the summary and the scenarios can
        // compare before and after.
        var baselineGross = BatchGross;
        var baselineTaxes = BatchTaxes;
        var baselineNet = BatchNet;
        IEnumerable<PayrollRunEmployeeRow> candidates = Employees;
        // "selected" with no selected row falls back to all employees.
        if (applyToSelected && SelectedRow != null)
        {
            candidates = new[] { SelectedRow };
        }

        if (onlyHourly)
        {
            candidates = candidates.Where(x => x.Employee.PayType == PayType.Hourly);
        }

        if (onlySalary)
        {
            candidates = candidates.Where(x => x.Employee.PayType == PayType.Salary);
        }

        var rows = candidates.ToList();
        if (rows.Count == 0)
        {
            CopilotSummary = "Copilot found no matching employees for the prompt.";
            return;
        }

        // Insights are cleared only once matching rows exist, so a prompt that matches no one
        // keeps the previous insights.
        CopilotInsights.Clear();
        foreach (var row in rows)
        {
            var history = await BuildHistoryProfileAsync(row.Employee.Id);
            if (row.Employee.PayType == PayType.Hourly)
            {
                // Only blank hours (zero or less) are filled, using the employee's average or else
                // the default estimate. Entered values are never overwritten.
                if (row.RegularHours <= 0m)
                {
                    row.RegularHours = history.AverageRegularHours > 0m ? history.AverageRegularHours : EstimateDefaultRegularHours();
                }

                if (includeOvertime && row.OvertimeHours <= 0m)
                {
                    // When there is no overtime history, 2 hours is used.
                    row.OvertimeHours = history.AverageOvertimeHours > 0m ? history.AverageOvertimeHours : 2m;
                }
            }

            // Tips are filled only when the row has none. The averages may themselves be zero.
            if (includeTips && row.TipTotal <= 0m)
            {
                row.TipCash = history.AverageTipCash;
                row.TipCheck = history.AverageTipCheck;
            }

            // Warns when hours exceed 1.6 times the average. For example, an average of 40 warns
            // above 64. Employees with no history are never flagged.
            if (history.AverageRegularHours > 0m && row.RegularHours > history.AverageRegularHours * 1.6m)
            {
                CopilotInsights.Add(new PayrollCopilotInsight(
                    "Warning",
                    $"{row.EmployeeName}: entered regular hours ({row.RegularHours:N2}) are materially above recent average ({history.AverageRegularHours:N2}).",
                    "Review hours before finalize."));
            }

            var taxSetup = await _employeeService.GetTaxSetupAsync(_companyId, row.Employee.Id);
            if (taxSetup == null)
            {
                CopilotInsights.Add(new PayrollCopilotInsight(
                    "Warning",
                    row.EmployeeName + ": missing tax setup.",
                    "Open employee tax setup before finalization."));
            }

            // Each row recalculates after its inputs are filled, so the batch totals below reflect
            // the copilot's changes.
            await RecalculateRowAsync(row, logOverride: false);
        }

        // The batch totals are refreshed before preflight and before the scenarios are built from
        // the baseline figures.
        UpdateBatchTotalsFromRows();
        await EvaluatePreflightAsync();
        BuildCopilotScenarios(baselineGross, baselineTaxes, baselineNet, rows);
        CopilotSummary = $"Copilot prepared {rows.Count} employee(s). Gross {baselineGross:C} -> {BatchGross:C}, Net {baselineNet:C} -> {BatchNet:C}.";
        // The informational entry is added only when no warning was raised.
        if (CopilotInsights.Count == 0)
        {
            CopilotInsights.Add(new PayrollCopilotInsight("Info", "No anomalies detected. Draft is ready for review.", "Run preflight and finalize."));
        }

        OnPropertyChanged(nameof(HasCopilotInsights));
    }

    /// <summary>
    /// Copies the playbook's prompt into the input without running the copilot. Nothing happens
    /// when no playbook is selected.
    /// </summary>
    private void ApplyCopilotPlaybook()
    {
        if (SelectedCopilotPlaybook == null)
        {
            return;
        }

        CopilotPrompt = SelectedCopilotPlaybook.PromptTemplate;
        CopilotSummary = "Playbook '" + SelectedCopilotPlaybook.Name + "' applied. Review prompt, then run copilot.";
    }
}

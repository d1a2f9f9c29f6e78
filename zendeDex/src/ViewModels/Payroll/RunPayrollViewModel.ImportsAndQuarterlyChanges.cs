/*
 * Runs the payroll screen's data imports, reacts to edits in employee rows, and builds the
 * quarterly pay-change chart. The timesheet and salon imports write row fields while
 * _suppressRowAutoRecalc is set, recalculate each row explicitly, and then recalculate the batch.
 * OnEmployeeRowPropertyChanged reads that same flag, so row edits made during an import never
 * start their own recalculation. The chart turns the non-void paychecks in the quarter that holds
 * PayDate, plus the current draft row, into ordered snapshots. Consecutive snapshots become
 * percent-change bars and a short list of top increases and decreases, in the scope that
 * OpenQuarterlyChangeWindowAsync stores in _quarterlyChangeScope.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Models.TimeTracking;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Payroll;
using zendeDex.Services.Payroll.SalonManagement;
using zendeDex.Services.TimeTracking;
using zendeDex.Services.Ui.Compat;
using zendeDex.Ui;
using zendeDex.Views.Payroll;
using Microsoft.Win32;

namespace zendeDex.ViewModels.Payroll
{
    public sealed partial class RunPayrollViewModel : ViewModelBase
    {
        /// <summary>
        /// Deletes only Draft batches whose period start, period end and pay date all match the
        /// screen's dates, compared by date part so time-of-day differences are ignored. Batches
        /// are deleted one at a time, in the order the service returned them.
        /// </summary>
        private async Task DeleteAllDraftsForCurrentPeriodAsync()
        {
            var allBatches = await _payrollBatchService.GetBatchesAsync(_companyId).ConfigureAwait(true);
            // ToList takes a snapshot of the matches before any deletion, so the loop never
            // enumerates a sequence that the deletes could change.
            var drafts = allBatches
                .Where(x => x.Status == PayrollBatchStatus.Draft &&
                            x.PayPeriodStart.Date == PayPeriodStart.Date &&
                            x.PayPeriodEnd.Date == PayPeriodEnd.Date &&
                            x.PayDate.Date == PayDate.Date)
                .ToList();

            foreach (var d in drafts)
            {
                await _payrollBatchService.DeleteDraftAsync(_companyId, d.BatchId).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Zeroes every hour and amount field on each row, resets direct deposit to the employee's
        /// own setting, and clears the imported flag. It does not recalculate rows or the batch
        /// itself.
        /// </summary>
        private void ResetEmployeeRowsToDefaults()
        {
            // With the flag set, the per-field setters below do not start one recalculation each
            // through OnEmployeeRowPropertyChanged; finally clears it even if a setter throws.
            _suppressRowAutoRecalc = true;
            try
            {
                foreach (var row in Employees)
                {
                    row.RegularHours = 0m;
                    row.OvertimeHours = 0m;
                    row.PtoHours = 0m;
                    row.SickHours = 0m;
                    row.HolidayHours = 0m;
                    row.Bonus = 0m;
                    row.Commission = 0m;
                    row.PieceWork = 0m;
                    row.TipCash = 0m;
                    row.TipCheck = 0m;
                    row.AdditionalDeductions = 0m;
                    row.IsDirectDeposit = row.Employee.DirectDepositEnabled;
                    row.SourceImported = false;
                }
            }
            finally
            {
                _suppressRowAutoRecalc = false;
            }
        }

        /// <summary>
        /// Pulls hours for every row from the timesheet service for the current period, and does
        /// nothing while the run is not editable.
        /// </summary>
        private async Task ImportTimesheetsAsync()
        {
            if (!IsEditEnabled)
            {
                return;
            }

            // Recalculation is suppressed while each field is set, so the row is recalculated once
            // at the end instead of on every property change. The finally block clears the flag
            // even if a timesheet call throws.
            _suppressRowAutoRecalc = true;
            try
            {
                foreach (var row in Employees)
                {
                    // Each employee is fetched and awaited in turn, so a failure on one row stops
                    // the loop and leaves the later rows unchanged.
                    var ts = await _timesheetService.GetTimesheet(_companyId, row.Employee.Id, PayPeriodStart, PayPeriodEnd);
                    // PTO/Sick/Holiday come back as separate buckets from the timesheet; pull them back out of RegularHours.
                    row.RegularHours = ts.TotalRegularHours - ts.PTOHours - ts.SickHours - ts.HolidayHours;
                    row.OvertimeHours = ts.TotalOvertimeHours;
                    row.PtoHours = ts.PTOHours;
                    row.SickHours = ts.SickHours;
                    row.HolidayHours = ts.HolidayHours;
                    row.SourceImported = true;
                    // The Imported* copies record the values as imported, which lets later edits
                    // to the row be told apart from the source values.
                    row.ImportedRegularHours = row.RegularHours;
                    row.ImportedOvertimeHours = row.OvertimeHours;
                    row.ImportedPtoHours = row.PtoHours;
                    row.ImportedSickHours = row.SickHours;
                    await RecalculateRowAsync(row, logOverride: false);
                }
            }
            finally
            {
                _suppressRowAutoRecalc = false;
            }
            // Batch totals are recalculated only after every row is done, and only if no timesheet
            // call threw.
            await RecalculateBatchAsync();
            StatusMessage = "Hours imported from approved timesheets (including PTO/Sick/Holiday).";
        }

        /// <summary>
        /// Gets salon payroll data from the API when the company has a connection, and falls back
        /// to a JSON file the user picks when there is no connection or the API returns nothing.
        /// </summary>
        private async Task ImportSalonManagementAsync()
        {
            if (!IsEditEnabled)
            {
                return;
            }

            var company = await _companyService.GetByIdAsync(_companyId).ConfigureAwait(true);
            if (company == null)
            {
                // With no company record there is nothing to resolve a connection from, so the
                // import stops before any row changes.
                StatusMessage = AppResources.RunPayroll_SalonImport_CompanyMissing;
                return;
            }

            SalonPayrollExportPayload? payload = null;
            var connection = _salonImportService.ResolveConnection(company);

            if (connection != null)
            {
                payload = await _salonImportService
                    .FetchFromApiAsync(connection, PayPeriodStart, PayPeriodEnd)
                    .ConfigureAwait(true);
            }

            if (payload == null)
            {
                var dialog = new OpenFileDialog
                {
                    Filter = AppResources.RunPayroll_SalonImport_FileFilter,
                    Title = AppResources.RunPayroll_SalonImport_FileTitle
                };
                if (dialog.ShowDialog() != true)
                {
                    // The cancel message tells the user whether a connection existed, since the
                    // file dialog appears in both cases.
                    StatusMessage = connection == null
                        ? AppResources.RunPayroll_SalonImport_CancelledNoConnection
                        : AppResources.RunPayroll_SalonImport_Cancelled;
                    return;
                }

                // Only IOException is caught here; an exception thrown by ParseExportFile passes
                // up to the caller.
                try
                {
                    var json = await File.ReadAllTextAsync(dialog.FileName).ConfigureAwait(true);
                    payload = _salonImportService.ParseExportFile(json);
                }
                catch (IOException ex)
                {
                    StatusMessage = string.Format(
                        CultureInfo.CurrentCulture,
                        AppResources.RunPayroll_SalonImport_ReadFailed,
                        ex.Message);
                    return;
                }
            }

            // A payload with no technicians ends the import before matching, so rows and mappings
            // stay untouched.
            if (payload == null || payload.Technicians.Count == 0)
            {
                StatusMessage = AppResources.RunPayroll_SalonImport_EmptyPayload;
                return;
            }

            var employees = Employees.Select(x => x.Employee).ToList();
            // Matching gets the enabled field keys so the service can take the company's enabled
            // payroll fields into account.
            var result = _salonImportService.MatchEmployees(employees, payload, _enabledPayrollFieldKeys);

            _suppressRowAutoRecalc = true;
            try
            {
                foreach (var apply in result.Matched)
                {
                    // A matched employee with no row on this screen is skipped rather than treated
                    // as an error.
                    var row = Employees.FirstOrDefault(x => x.Employee.Id == apply.EmployeeId);
                    if (row is null)
                    {
                        continue;
                    }

                    row.RegularHours = apply.RegularHours;
                    row.ImportedRegularHours = apply.RegularHours;
                    // Commission and tips are written only when the payload has a value and the
                    // field is enabled; otherwise the row keeps what it already had.
                    if (apply.Commission.HasValue && IsPayrollFieldEnabled("commission"))
                    {
                        row.Commission = apply.Commission.Value;
                    }

                    if (apply.TipCash.HasValue && IsPayrollFieldEnabled("tip_cash"))
                    {
                        row.TipCash = apply.TipCash.Value;
                    }

                    if (apply.TipCheck.HasValue && IsPayrollFieldEnabled("tip_check"))
                    {
                        row.TipCheck = apply.TipCheck.Value;
                    }

                    row.SourceImported = true;
                    await RecalculateRowAsync(row, logOverride: false);
                }

                // New nail-tech links are saved through the employee service and copied onto the
                // in-memory employee, so the employees passed to the next import's matching carry
                // the saved value.
                foreach (var (employeeId, nailTechId) in result.NewNailTechMappings)
                {
                    await _employeeService.SetSalonNailTechIdAsync(_companyId, employeeId, nailTechId);
                    var row = Employees.FirstOrDefault(x => x.Employee.Id == employeeId);
                    if (row != null)
                    {
                        row.Employee.SalonNailTechId = nailTechId;
                    }
                }
            }
            finally
            {
                _suppressRowAutoRecalc = false;
            }

            // The batch is recalculated once, after every matched row has been recalculated on its
            // own.
            await RecalculateBatchAsync();
            StatusMessage = result.SummaryMessage;

            if (result.Unmatched.Count > 0)
            {
                // The dialog lists at most 12 unmatched technicians; with 15 unmatched it shows 12
                // lines, the "more" line, and the full count of 15 in the prompt.
                var names = result.Unmatched
                    .Select(u => string.Format(
                        CultureInfo.CurrentCulture,
                        AppResources.RunPayroll_SalonImport_UnmatchedLine,
                        u.Name,
                        u.RegularHours,
                        u.ServiceRevenueTotal))
                    .Take(12);
                var detail = string.Join(Environment.NewLine, names);
                if (result.Unmatched.Count > 12)
                {
                    detail += Environment.NewLine + AppResources.RunPayroll_SalonImport_UnmatchedMore;
                }

                MessageBox.Show(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        AppResources.RunPayroll_SalonImport_UnmatchedPrompt,
                        result.Unmatched.Count,
                        detail),
                    AppResources.RunPayroll_SalonImport_UnmatchedTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Subscribes the row to the shared change handler; calling this twice for one row
        /// subscribes twice, so the pairing with UnhookRow must stay balanced.
        /// </summary>
        private void HookRow(PayrollRunEmployeeRow row)
        {
            row.PropertyChanged += OnEmployeeRowPropertyChanged;
        }

        private void UnhookRow(PayrollRunEmployeeRow row)
        {
            row.PropertyChanged -= OnEmployeeRowPropertyChanged;
        }

        /// <summary>
        /// Being an async void event handler, exceptions from the awaited recalculation are not
        /// returned to the row that raised the event.
        /// </summary>
        private async void OnEmployeeRowPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Inclusion changes are handled before the suppression and edit-mode checks, so they
            // take effect even during imports or in a read-only run.
            if (sender is PayrollRunEmployeeRow && e.PropertyName == nameof(PayrollRunEmployeeRow.IsIncludedInRun))
            {
                HandleEmployeeInclusionChanged();
                return;
            }

            if (_suppressRowAutoRecalc || !IsEditEnabled || sender is not PayrollRunEmployeeRow row)
            {
                return;
            }

            if (e.PropertyName is nameof(PayrollRunEmployeeRow.FederalWithholding)
                or nameof(PayrollRunEmployeeRow.SocialSecurityTax)
                or nameof(PayrollRunEmployeeRow.MedicareTax)
                or nameof(PayrollRunEmployeeRow.StateWithholding)
                or nameof(PayrollRunEmployeeRow.LocalWithholding))
            {
                // Withholding changes only refresh totals and previews; they never trigger a recalculation.
                row.RefreshNetAndEmployeeTaxTotalsFromWithholdings();
                row.UpdateTaxSplitPreview(_companySutaRateNormalized, row.EmployerWorkersCompPremium);
                row.RefreshPayrollDeltaPreview();
                UpdateBatchTotalsFromRows();
                RaiseDeferredProjectionChanged();
                return;
            }

            // Only properties listed in AutoRecalcInputFields start a recalculation, so computed
            // outputs set during a recalculation do not start another one.
            if (string.IsNullOrWhiteSpace(e.PropertyName) || !AutoRecalcInputFields.Contains(e.PropertyName))
            {
                return;
            }

            await RecalculateRowAndBatchTotalsAsync(row);
        }

        /// <summary>
        /// The row is recalculated first because batch totals are summed from the rows; preflight
        /// refresh and draft autosave are then scheduled, not run inline.
        /// </summary>
        private async Task RecalculateRowAndBatchTotalsAsync(PayrollRunEmployeeRow row)
        {
            await RecalculateRowAsync(row, logOverride: false);
            UpdateBatchTotalsFromRows();
            RaiseDeferredProjectionChanged();
            ScheduleSimplePreflightRefresh();
            ScheduleDraftAutoSave();
        }

        /// <summary>
        /// Stops at the first row; a selected row that is not in Employees gives index -1 and
        /// nothing changes.
        /// </summary>
        private void MoveToPreviousEmployee()
        {
            if (SelectedRow == null)
            {
                return;
            }

            var idx = Employees.IndexOf(SelectedRow);
            if (idx > 0)
            {
                SelectedRow = Employees[idx - 1];
            }
        }

        /// <summary>
        /// The idx &gt;= 0 guard covers a selected row that is not in Employees, and the upper
        /// bound stops at the last row.
        /// </summary>
        private void MoveToNextEmployee()
        {
            if (SelectedRow == null)
            {
                return;
            }

            var idx = Employees.IndexOf(SelectedRow);
            if (idx >= 0 && idx < Employees.Count - 1)
            {
                SelectedRow = Employees[idx + 1];
            }
        }

        /// <summary>
        /// The parameter "all", in any letter case, selects all employees; any other value,
        /// including null, selects the current employee.
        /// </summary>
        private async Task OpenQuarterlyChangeWindowAsync(object? parameter)
        {
            _quarterlyChangeScope = string.Equals(parameter?.ToString(), "all", StringComparison.OrdinalIgnoreCase)
                ? QuarterlyChangeScope.AllEmployees
                : QuarterlyChangeScope.SelectedEmployee;

            await RefreshQuarterlyPayrollChangeBarsAsync();
            await Services.Ui.PayrollChangeChartHost.ShowAsync(this).ConfigureAwait(true);
        }

        /// <summary>
        /// Bars and top changes are cleared, and their Has* flags raised, before any await, so the
        /// window never shows data from an earlier scope while the refresh runs.
        /// </summary>
        private async Task RefreshQuarterlyPayrollChangeBarsAsync()
        {
            QuarterlyPayrollChangeBars.Clear();
            TopQuarterlyChanges.Clear();
            OnPropertyChanged(nameof(HasQuarterlyChangeBars));
            OnPropertyChanged(nameof(HasTopQuarterlyChanges));

            var quarterStart = GetQuarterStart(PayDate.Date);
            // For a May pay date the quarter starts on April 1, and adding three months minus one
            // day gives June 30.
            var quarterEnd = quarterStart.AddMonths(3).AddDays(-1);

            QuarterlyChangeWindowTitle = _quarterlyChangeScope == QuarterlyChangeScope.AllEmployees
                ? AppResources.RunPayroll_QuarterlyChangeWindowTitleAllEmployees
                : AppResources.RunPayroll_QuarterlyChangeWindowTitleThisEmployee;

            // In single-employee scope with no selected row, the summary explains why and no
            // snapshots are built.
            if (_quarterlyChangeScope == QuarterlyChangeScope.SelectedEmployee && SelectedRow == null)
            {
                QuarterlyChangeSummary = AppResources.RunPayroll_QuarterlyChangeNoEmployee;
                return;
            }

            QuarterlyChangeSummary = string.Format(
                CultureInfo.CurrentCulture,
                AppResources.RunPayroll_QuarterlyChangeSummaryFormat,
                quarterStart,
                quarterEnd);

            var quarterlySnapshots = await BuildQuarterlySnapshotsAsync(quarterStart, quarterEnd, _quarterlyChangeScope);
            if (quarterlySnapshots.Count == 0)
            {
                return;
            }

            // The floor of 1 prevents division by zero when all values are zero or negative, and
            // negative values are clamped to 0 so they never raise the maximum.
            var maxValue = Math.Max(1m, quarterlySnapshots.Max(x => Math.Max(0m, GetQuarterlyMetricValue(x))));
            for (var index = 0; index < quarterlySnapshots.Count; index++)
            {
                var current = quarterlySnapshots[index];
                var currentValue = GetQuarterlyMetricValue(current);
                // The first snapshot has no earlier period in the quarter, so its delta is
                // computed against 0 and its label shows the first-period text instead of a
                // percentage.
                var previousValue = index == 0 ? 0m : GetQuarterlyMetricValue(quarterlySnapshots[index - 1]);
                var delta = ComputeQuarterlyDeltaPercent(previousValue, currentValue);

                var deltaLabel = index == 0
                    ? AppResources.RunPayroll_QuarterlyChangeFirstPeriod
                    : FormatQuarterlyDelta(delta);
                // Example: values 500 and 1000 give a maximum of 1000, so the 500 bar normalizes
                // to 0.5 and gets a height of 24 + 48 = 72; heights run from 24 to 120.
                var normalized = (double)(Math.Max(0m, currentValue) / maxValue);
                var isDraft = current.IsDraft;

                var periodLabel = isDraft
                    ? string.Format(
                        CultureInfo.CurrentCulture,
                        AppResources.RunPayroll_QuarterlyChangeDraftLabelFormat,
                        current.PayDate)
                    : current.PayDate.ToString("MM/dd");

                QuarterlyPayrollChangeBars.Add(new QuarterlyPayrollChangeBar
                {
                    PeriodLabel = periodLabel,
                    ValueDisplay = FormatQuarterlyMetricValue(currentValue),
                    DeltaDisplay = deltaLabel,
                    BarHeight = 24d + (normalized * 96d),
                    BarFill = isDraft ? "#2563EB" : "#0EA5A4",
                    DeltaForeground = delta > 0 ? "#166534" : delta < 0 ? "#991B1B" : "#334155",
                    DetailTooltip = BuildQuarterlyTooltip(current)
                });
            }

            // Top changes are built after the bars, and the Has* flags are raised again so the
            // window shows both lists.
            await RefreshTopQuarterlyChangesAsync(quarterStart, quarterEnd, _quarterlyChangeScope);

            OnPropertyChanged(nameof(HasQuarterlyChangeBars));
            OnPropertyChanged(nameof(HasTopQuarterlyChanges));
        }

        /// <summary>
        /// Collects every non-zero period-over-period change for the selected employee or for every
        /// row, then keeps at most two increases and two decreases.
        /// </summary>
        private async Task RefreshTopQuarterlyChangesAsync(DateTime quarterStart, DateTime quarterEnd, QuarterlyChangeScope scope)
        {
            var candidates = new List<PayrollTopChangeItem>();

            if (scope == QuarterlyChangeScope.SelectedEmployee)
            {
                if (SelectedRow == null)
                {
                    return;
                }

                var snapshots = await BuildEmployeeQuarterlySnapshotsAsync(quarterStart, quarterEnd, SelectedRow);
                // Jumping is turned off in single-employee scope because that employee is already
                // selected.
                candidates.AddRange(BuildTopChangeCandidates(snapshots, SelectedRow.Employee.Id, SelectedRow.Employee.FullName, canJump: false));
            }
            else
            {
                foreach (var row in Employees)
                {
                    var snapshots = await BuildEmployeeQuarterlySnapshotsAsync(quarterStart, quarterEnd, row);
                    candidates.AddRange(BuildTopChangeCandidates(snapshots, row.Employee.Id, row.Employee.FullName, canJump: true));
                }
            }

            // Increases are ranked largest first and decreases most negative first; with three
            // increases of 10, 40 and 25 percent, only 40 and 25 are kept.
            var increases = candidates
                .Where(x => x.DeltaPercent > 0)
                .OrderByDescending(x => x.DeltaPercent)
                .Take(2);
            var decreases = candidates
                .Where(x => x.DeltaPercent < 0)
                .OrderBy(x => x.DeltaPercent)
                .Take(2);

            // Increases are added before decreases, so the list holds at most four items in that
            // order.
            foreach (var item in increases.Concat(decreases))
            {
                TopQuarterlyChanges.Add(item);
            }
        }

        /// <summary>
        /// Starts at the second snapshot because each change needs a previous period; periods with
        /// no change yield nothing. The method is an iterator, so it runs only when AddRange
        /// enumerates it.
        /// </summary>
        private IEnumerable<PayrollTopChangeItem> BuildTopChangeCandidates(
            IReadOnlyList<QuarterlyPeriodSnapshot> snapshots,
            Guid employeeId,
            string employeeName,
            bool canJump)
        {
            for (var i = 1; i < snapshots.Count; i++)
            {
                var previous = snapshots[i - 1];
                var current = snapshots[i];
                var previousValue = GetQuarterlyMetricValue(previous);
                var currentValue = GetQuarterlyMetricValue(current);
                var delta = ComputeQuarterlyDeltaPercent(previousValue, currentValue);
                if (delta == 0)
                {
                    continue;
                }

                yield return new PayrollTopChangeItem
                {
                    EmployeeId = employeeId,
                    EmployeeName = employeeName,
                    PeriodDisplay = $"{current.PeriodStart:MM/dd} - {current.PeriodEnd:MM/dd}",
                    DeltaPercent = delta,
                    DeltaDisplay = FormatQuarterlyDelta(delta),
                    DeltaForeground = delta > 0 ? "#166534" : "#991B1B",
                    DirectionLabel = delta > 0 ? AppResources.RunPayroll_TopChangeIncreaseLabel : AppResources.RunPayroll_TopChangeDecreaseLabel,
                    CanJumpToEmployee = canJump
                };
            }
        }

        private void JumpToEmployeeFromTopChange(object? parameter)
        {
            if (parameter is not Guid employeeId)
            {
                return;
            }

            // An id with no matching row keeps the current selection, and the active chart window
            // is closed in either case.
            SelectedRow = Employees.FirstOrDefault(x => x.Employee.Id == employeeId) ?? SelectedRow;
            WpfApplication.Current.Windows
                .OfType<PayrollChangeChartWindow>()
                .FirstOrDefault(x => x.IsActive)
                ?.Close();
        }

        private static DateTime GetQuarterStart(DateTime date)
        {
            // Integer division maps months 1-3, 4-6, 7-9 and 10-12 to 1, 4, 7 and 10; for example
            // August gives (7 / 3) * 3 + 1 = 7.
            var quarterMonth = ((date.Month - 1) / 3) * 3 + 1;
            return new DateTime(date.Year, quarterMonth, 1);
        }

        private static decimal ComputeQuarterlyDeltaPercent(decimal previous, decimal current)
        {
            // From a zero previous value any non-zero current value counts as +100%, because a
            // real percentage cannot be computed.
            if (previous == 0)
            {
                return current == 0 ? 0m : 100m;
            }

            // Dividing by the absolute previous value keeps the sign right for negatives: 200 to
            // 150 gives -25%, and -100 to -50 gives +50%.
            return ((current - previous) / Math.Abs(previous)) * 100m;
        }

        private static string FormatQuarterlyDelta(decimal deltaPercent)
        {
            if (deltaPercent > 0)
            {
                // Positive changes get an explicit plus sign; negative values already carry a
                // minus from the N1 format, and zero shows as 0.0%.
                return AppFormatCulture.FormatComposite("+{0:N1}%", deltaPercent);
            }

            return AppFormatCulture.FormatComposite("{0:N1}%", deltaPercent);
        }

        /// <summary>
        /// The selected-employee branch passes SelectedRow as it is; a null row gives an empty
        /// list, which ends the bar refresh early.
        /// </summary>
        private async Task<List<QuarterlyPeriodSnapshot>> BuildQuarterlySnapshotsAsync(DateTime quarterStart, DateTime quarterEnd, QuarterlyChangeScope scope)
        {
            if (scope == QuarterlyChangeScope.SelectedEmployee)
            {
                return await BuildEmployeeQuarterlySnapshotsAsync(quarterStart, quarterEnd, SelectedRow);
            }

            return await BuildAllEmployeesQuarterlySnapshotsAsync(quarterStart, quarterEnd);
        }

        private async Task<List<QuarterlyPeriodSnapshot>> BuildEmployeeQuarterlySnapshotsAsync(
            DateTime quarterStart,
            DateTime quarterEnd,
            PayrollRunEmployeeRow? targetRow)
        {
            if (targetRow == null)
            {
                return new List<QuarterlyPeriodSnapshot>();
            }

            // Every paycheck for the employee is fetched, then filtered here to non-void ones
            // whose pay date falls inside the quarter, with both ends included.
            var paychecks = await _paycheckService.GetByEmployeeAsync(_companyId, targetRow.Employee.Id);
            var snapshots = paychecks
                .Where(x => !x.IsVoid && x.PayDate.Date >= quarterStart && x.PayDate.Date <= quarterEnd)
                .Select(x => QuarterlyPeriodSnapshot.FromPaycheck(x, false))
                .ToList();

            // The draft snapshot uses the screen's period and pay date and the row's current
            // values, with hours counted as regular plus overtime.
            var draftSnapshot = QuarterlyPeriodSnapshot.FromCurrentDraft(
                PayPeriodStart,
                PayPeriodEnd,
                PayDate,
                targetRow.GrossPay,
                targetRow.NetPay,
                targetRow.RegularHours + targetRow.OvertimeHours,
                targetRow.FederalWithholding,
                targetRow.StateWithholding,
                targetRow.LocalWithholding,
                targetRow.SocialSecurityTax,
                targetRow.MedicareTax);

            // The draft is added only when no saved paycheck snapshot matches it, using
            // QuarterlyPeriodSnapshot.Matches, so the draft's period is not charted twice.
            var hasMatching = snapshots.Any(x => x.Matches(draftSnapshot));
            if (!hasMatching)
            {
                snapshots.Add(draftSnapshot);
            }

            // Sorting by pay date, then by period end, puts the snapshots in the order that the
            // delta calculations compare them.
            return snapshots
                .OrderBy(x => x.PayDate)
                .ThenBy(x => x.PeriodEnd)
                .ToList();
        }
    }
}

/*
 * Supports one payroll run: it recommends a copilot playbook, fills inputs with quick generation,
 * recalculates each employee row, numbers and prints checks, moves the batch through review,
 * approval and locking, offers to schedule tax payments, and guards finalization.
 * RecalculateRowAsync does its service work without keeping the UI context, then writes every
 * result onto the row inside InvokePayrollUiAsync. The methods share view-model state, chiefly
 * Employees, CurrentBatch, StatusMessage and IsPayrollProcessing. Review, approval and draft
 * printing call EnsureDraftBatchAsync first, so they can run before any batch exists.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Benefits;
using zendeDex.Models.Garnishments;
using zendeDex.Models.Payroll;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Benefits;
using zendeDex.Services.Copilot;
using zendeDex.Services.Diagnostics;
using zendeDex.Services.Garnishments;
using zendeDex.Services.Payments;
using zendeDex.Services.Payroll;
using zendeDex.Services.Printing;
using zendeDex.ViewModels;
using zendeDex.Services.Ui;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.ViewModels.Payroll;

public sealed partial class RunPayrollViewModel : ViewModelBase
{
    /// <summary>
    /// Picks a playbook from the pay-type mix and the average tips per recent paycheck. For
    /// example, 14 hourly out of 20 gives 70%; with average tips of $15 that is "Restaurant", and
    /// with $8 it is "Retail". Twelve salaried out of 20 gives 60%, which is "Office". Any other
    /// mix is "Mixed Workforce".
    /// </summary>
    private async Task RecommendCopilotPlaybookAsync()
    {
        if (Employees.Count == 0)
        {
            CopilotRecommendationSummary = "No employees loaded for recommendation.";
            return;
        }

        var hourlyCount = Employees.Count(x => x.Employee.PayType == PayType.Hourly);
        var salaryCount = Employees.Count(x => x.Employee.PayType == PayType.Salary);
        var hourlyPct = Employees.Count == 0 ? 0m : hourlyCount * 100m / Employees.Count;
        var salaryPct = Employees.Count == 0 ? 0m : salaryCount * 100m / Employees.Count;

        decimal lookbackTipTotal = 0m;
        decimal lookbackOvertimeTotal = 0m;
        var lookbackRows = 0;
        // Samples only the first 25 rows, one service call at a time, each giving up to four of
        // its latest non-void paychecks. The averages below are therefore per paycheck, not per
        // employee.
        foreach (var row in Employees.Take(25))
        {
            var history = (await _paycheckService.GetByEmployeeAsync(_companyId, row.Employee.Id))
                .Where(x => !x.IsVoid)
                .OrderByDescending(x => x.PayDate)
                .Take(4)
                .ToList();
            if (history.Count == 0)
            {
                continue;
            }

            lookbackRows += history.Count;
            lookbackTipTotal += history.Sum(x => x.TipCash + x.TipCheck);
            lookbackOvertimeTotal += history.Sum(x => x.OvertimeHours);
        }

        // Divides by paychecks, not employees: 10 sampled checks with $150 in cash and check tips
        // give $15.
        var avgTips = lookbackRows == 0 ? 0m : lookbackTipTotal / lookbackRows;
        var avgOt = lookbackRows == 0 ? 0m : lookbackOvertimeTotal / lookbackRows;

        var recommendedName = hourlyPct >= 65m && avgTips >= 12m ? "Restaurant"
            : hourlyPct >= 65m && avgTips < 12m ? "Retail"
            : salaryPct >= 60m ? "Office"
            : "Mixed Workforce";

        // Falls back to the first playbook when the recommended name isn't in the list. If the
        // list is empty, the selection and prompt stay as they were, but the summary is still
        // written.
        var preferred = CopilotPlaybooks.FirstOrDefault(x => x.Name.Equals(recommendedName, StringComparison.OrdinalIgnoreCase))
            ?? CopilotPlaybooks.FirstOrDefault();
        if (preferred is not null)
        {
            SelectedCopilotPlaybook = preferred;
            CopilotPrompt = preferred.PromptTemplate;
        }

        CopilotRecommendationSummary = $"Recommended: {recommendedName} | Hourly={hourlyPct:N0}% Salary={salaryPct:N0}% | Avg tips/check={avgTips:C} | Avg overtime/check={avgOt:N2}h";
    }

    /// <summary>
    /// Finalization depends on RunCopilotAsync having set HasBlockingPreflightIssues, so the
    /// copilot must finish before that flag is read.
    /// </summary>
    private async Task QuickGeneratePayrollAsync()
    {
        var confirm = MessageBox.Show(
            "Copilot will auto-fill payroll inputs from recent patterns and attempt finalization in one flow. Continue?",
            "Quick Payroll Copilot",
            MessageBoxButton.YesNo,
            MessageBoxImage.Question);
        if (confirm != MessageBoxResult.Yes)
        {
            return;
        }

        await RunCopilotAsync();
        if (HasBlockingPreflightIssues)
        {
            StatusMessage = "Quick generate stopped due to blocking preflight issues.";
            return;
        }

        await FinalizePayrollAsync();
    }

    /// <summary>
    /// Gives default regular hours per pay period. The semi-monthly and monthly values match 2080
    /// yearly hours divided by 24 and by 12. Any other schedule falls back to 80.
    /// </summary>
    private decimal EstimateDefaultRegularHours()
    {
        return _companyPaySchedule switch
        {
            CompanyPaySchedule.Weekly => 40m,
            CompanyPaySchedule.Biweekly => 80m,
            CompanyPaySchedule.SemiMonthly => 86.67m,
            CompanyPaySchedule.Monthly => 173.33m,
            _ => 80m
        };
    }

    /// <summary>
    /// Averages the six latest non-void paychecks by pay date. With no history, a
    /// default-constructed profile is returned.
    /// </summary>
    private async Task<PayrollHistoryProfile> BuildHistoryProfileAsync(Guid employeeId)
    {
        var rows = (await _paycheckService.GetByEmployeeAsync(_companyId, employeeId))
            .Where(x => !x.IsVoid)
            .OrderByDescending(x => x.PayDate)
            .Take(6)
            .ToList();
        if (rows.Count == 0)
        {
            return new PayrollHistoryProfile();
        }

        return new PayrollHistoryProfile
        {
            AverageRegularHours = rows.Average(x => x.HoursWorked),
            AverageOvertimeHours = rows.Average(x => x.OvertimeHours),
            AverageTipCash = rows.Average(x => x.TipCash),
            AverageTipCheck = rows.Average(x => x.TipCheck)
        };
    }

    /// <summary>
    /// Builds three comparison rows. The baseline totals are passed in, the copilot row reads the
    /// current batch totals, and each net delta is measured against the baseline net.
    /// </summary>
    private void BuildCopilotScenarios(decimal baselineGross, decimal baselineTaxes, decimal baselineNet, IReadOnlyList<PayrollRunEmployeeRow> rows)
    {
        CopilotScenarios.Clear();
        CopilotScenarios.Add(new PayrollCopilotScenarioRow(
            "Baseline",
            baselineGross,
            baselineTaxes,
            baselineNet,
            0m,
            "Before copilot auto-fill"));

        var copilotGross = BatchGross;
        var copilotTaxes = BatchTaxes;
        var copilotNet = BatchNet;
        CopilotScenarios.Add(new PayrollCopilotScenarioRow(
            "Copilot Optimized",
            copilotGross,
            copilotTaxes,
            copilotNet,
            copilotNet - baselineNet,
            "Uses historical defaults + prompt rules"));

        // For hourly staff only, adds a quarter of the hourly rate per overtime hour, with
        // negative overtime treated as zero. A $20 rate with 10 OT hours adds $50 gross and $11
        // tax at the flat 22%.
        var stressOtDelta = rows
            .Where(x => x.Employee.PayType == PayType.Hourly)
            .Sum(x => x.Employee.HourlyRate * Math.Max(0m, x.OvertimeHours) * 0.25m);
        var stressGross = copilotGross + stressOtDelta;
        var stressTaxes = copilotTaxes + (stressOtDelta * 0.22m);
        // Non-tax deductions are held at the batch level. Gross 1000, taxes 200 and net 700 imply
        // 100, so the stress net is 1050 − 211 − 100 = 739, floored at zero.
        var batchNonTaxDeductions = Math.Max(0m, BatchGross - BatchNet - BatchTaxes);
        var stressNet = Math.Max(0m, stressGross - stressTaxes - batchNonTaxDeductions);
        CopilotScenarios.Add(new PayrollCopilotScenarioRow(
            "Overtime Stress (+25% OT rate impact)",
            stressGross,
            stressTaxes,
            stressNet,
            stressNet - baselineNet,
            "Shows risk if overtime premium rises for selected population"));
    }

    /// <summary>
    /// Leave hours pay only for hourly employees: 8 PTO hours at $20 adds $160. That amount and
    /// bonus, commission, piece work and tips are passed to the engine as one adjustment.
    /// </summary>
    private async Task RecalculateRowAsync(PayrollRunEmployeeRow row, bool logOverride)
    {
        var extraEarnings = row.Bonus + row.Commission + row.PieceWork + row.TipTotal;
        var leaveHoursPay = row.Employee.PayType == PayType.Hourly
            ? (row.PtoHours + row.SickHours + row.HolidayHours) * row.Employee.HourlyRate
            : 0m;
        var adjustments = leaveHoursPay + extraEarnings;
        var estimatedGross = ComputeGrossEstimate(row, adjustments);
        // Benefits are computed from an estimated gross before the engine runs, because the engine
        // needs the pre-tax and post-tax benefit totals as inputs.
        var benefits = await _benefitCalculationService.CalculateForEmployeeAsync(_companyId, row.Employee.Id, estimatedGross, PayDate);
        var (taxTreatment, benefitBreakdown) = BenefitTaxClassification.Compute(benefits, benefits.TotalPreTaxEmployee);
        // Hours and extra deductions are floored at zero. After ConfigureAwait(false) the method
        // may leave the UI thread, which is why row writes later go through InvokePayrollUiAsync.
        var result = await _calculator.CalculatePayrollAsync(
            row.Employee,
            Math.Max(0m, row.RegularHours),
            Math.Max(0m, row.OvertimeHours),
            adjustments,
            Math.Max(0m, row.AdditionalDeductions),
            benefits.TotalPreTaxEmployee,
            benefits.TotalPostTaxEmployee,
            PayDate,
            taxTreatment).ConfigureAwait(false);
        // The premium uses the engine's gross, not the estimate. It returns the premium and the
        // class code it applied, and the row stores both.
        var (wcPremium, wcSnap) = await _workersCompService
            .ComputeEmployerPremiumAsync(_companyId, row.Employee.WorkersCompClassCodeId, result.GrossPay)
            .ConfigureAwait(false);

        // This sums federal, state, local, Social Security and Medicare. It goes
        // to the garnishment service together with benefit deductions, so disposable earnings are
        // taken from the engine's unadjusted federal figure rather than the carryforward-adjusted
        // one.
        var employeeTaxesComputed = result.FederalWithholding + result.StateWithholding + result.LocalWithholding +
                                         result.SocialSecurityTax + result.MedicareTax;
        var garnishments = await _garnishmentCalculationService.CalculateForEmployeeAsync(
            _companyId,
            row.Employee.Id,
            result.GrossPay,
            employeeTaxesComputed + benefits.TotalEmployeeDeductions,
            PayDate).ConfigureAwait(false);

        var fedComputed = result.FederalWithholding;
        // Spreads the outstanding federal carryforward over the configured number of pays. With
        // 100 computed, 30 outstanding and a 10 slice, 110 is withheld, which is within the limit
        // of 130. The clamp keeps withholding between zero and the computed amount plus the
        // outstanding amount.
        var recoverySlice = FederalIncomeTaxCarryforwardLedger.ComputeRecoverySlice(
            row.OutstandingFederalCarryforward,
            _federalCarryforwardSpreadPays);
        var adjFedLimit = FederalIncomeTaxCarryforwardLedger.Round2(Math.Max(0m, fedComputed + row.OutstandingFederalCarryforward));
        var federalWithheld = FederalIncomeTaxCarryforwardLedger.Round2(
            Math.Clamp(FederalIncomeTaxCarryforwardLedger.Round2(fedComputed + recoverySlice), 0m, adjFedLimit));
        var totalTaxes = result.SocialSecurityTax + result.MedicareTax + federalWithheld + result.StateWithholding + result.LocalWithholding;
        // The engine's net already subtracted its own federal figure. Adding that back and
        // subtracting the adjusted figure swaps the two: net 800, fed 100, withheld 110 gives 790.
        // Garnishments are then taken off, and the result is rounded to cents away from zero.
        var netBeforeGarnish = FederalIncomeTaxCarryforwardLedger.Round2(
            result.NetPay + result.FederalWithholding - federalWithheld);
        var finalNet = decimal.Round(netBeforeGarnish - garnishments.TotalWithheld, 2, MidpointRounding.AwayFromZero);
        // The SUTA rate is read here, before the UI callback, and passed into the tax split
        // preview.
        var sutaRate = _companySutaRateNormalized;

        // Every row property is set on the UI thread. The federal apply call and both preview
        // refreshes come after all other assignments, so they run against the updated row.
        await InvokePayrollUiAsync(() =>
        {
            row.BenefitEmployeeTraditional401k = benefitBreakdown.Traditional401kEmployee;
            row.BenefitEmployeeRoth401k = benefitBreakdown.Roth401kEmployee;
            row.BenefitEmployeeSection125 = benefitBreakdown.Section125Employee;
            row.BenefitEmployeeHsa = benefitBreakdown.HsaEmployee;
            row.BenefitImputedIncome = benefitBreakdown.ImputedIncomeSubjectToTax;
            row.GrossPay = result.GrossPay;
            row.ApplyEngineFicaFromPayrollResult(result);
            row.StateWithholding = result.StateWithholding;
            row.LocalWithholding = result.LocalWithholding;
            row.DeferredFederalWithholdingAccrued = result.DeferredFederalWithholdingAccrued;
            row.DeferredStateWithholdingAccrued = result.DeferredStateWithholdingAccrued;
            row.CatchUpFederalWithholdingApplied = result.CatchUpFederalWithholdingApplied;
            row.CatchUpStateWithholdingApplied = result.CatchUpStateWithholdingApplied;
            row.TaxFallbackNote = result.TaxFallbackNote;
            row.BenefitPreTaxDeductions = benefits.TotalPreTaxEmployee;
            row.BenefitPostTaxDeductions = benefits.TotalPostTaxEmployee;
            row.EmployerBenefitContributions = benefits.TotalEmployerContributions;
            row.EmployerWorkersCompPremium = wcPremium;
            row.AppliedWorkersCompClassCodeId = wcSnap;
            row.DisposableEarnings = garnishments.DisposableEarnings;
            row.GarnishmentWithholding = garnishments.TotalWithheld;
            row.ApplyRecalculatedFederalFromEngine(fedComputed, recoverySlice, federalWithheld, finalNet, totalTaxes);
            row.UpdateTaxSplitPreview(sutaRate, wcPremium);
            row.RefreshPayrollDeltaPreview();
        }).ConfigureAwait(false);

        // Writes an audit entry only when the caller asks for it and the row came from an import
        // with overridden hours. It records imported and current regular and overtime hours.
        if (logOverride && row.SourceImported && row.HasImportedOverride)
        {
            await _employeeService.AddAuditLogAsync(_companyId, new EmployeeAuditLog
            {
                Id = Guid.NewGuid(),
                EmployeeId = row.Employee.Id,
                Action = "HoursOverride",
                ChangedBy = Environment.UserName,
                Details = $"Hours overridden from imported values. Reg {row.ImportedRegularHours:N2}->{row.RegularHours:N2}, OT {row.ImportedOvertimeHours:N2}->{row.OvertimeHours:N2}"
            });
        }
    }

    /// <summary>
    /// Does nothing unless at least one row is included and the company loads. Before finalization,
    /// a draft batch is ensured, and paychecks are built from the rows without being saved.
    /// </summary>
    private async Task OpenCheckPrintingAsync()
    {
        var included = Employees.Where(x => x.IsIncludedInRun).ToList();
        if (included.Count == 0)
        {
            return;
        }

        var company = await _companyService.GetByIdAsync(_companyId);
        if (company is null)
        {
            return;
        }

        if (IsPayrollFinalized)
        {
            // A finalized batch prints its saved paychecks, which keep their ids and check numbers.
            await OpenCheckPrintingWindowAsync(await _paycheckService.GetByBatchAsync(_companyId, CurrentBatch!.BatchId), CurrentBatch.BatchId, company);
            return;
        }

        // Only included rows become paychecks, so excluded employees never reach the printing
        // window.
        var batch = await EnsureDraftBatchAsync();
        var checks = new List<Paycheck>();
        foreach (var row in included)
        {
            checks.Add(row.ToPaycheck(PayPeriodStart, PayPeriodEnd, PayDate, batch.BatchId));
        }

        await OpenCheckPrintingWindowAsync(checks, batch.BatchId, company);
    }

    /// <summary>
    /// Numbers paper checks that are not void and have positive net pay. The first pass moves the
    /// start past the highest number already used. The second gives unnumbered checks consecutive
    /// numbers in employee id order. Starting at 1001 with an existing 1005, new checks get 1006,
    /// 1007 and so on. Direct deposits and zero-net checks are never numbered.
    /// </summary>
    private void AssignCheckNumbersToPaychecks(IReadOnlyList<Paycheck> paychecks)
    {
        var nextCheckNumber = StartingCheckNumber;
        foreach (var pre in paychecks.Where(x => !x.IsDirectDeposit && !x.IsVoid && x.NetPay > 0))
        {
            if (pre.CheckNumber is int used && used > 0)
            {
                nextCheckNumber = Math.Max(nextCheckNumber, used + 1);
            }
        }

        foreach (var check in paychecks
                     .Where(p => !p.IsDirectDeposit && !p.IsVoid && p.NetPay > 0)
                     .OrderBy(p => p.EmployeeId))
        {
            if (check.CheckNumber is int existing && existing > 0)
            {
                nextCheckNumber = Math.Max(nextCheckNumber, existing + 1);
                continue;
            }

            check.CheckNumber = nextCheckNumber;
            nextCheckNumber++;
        }
    }

    private async Task OpenCheckPrintingWindowAsync(
        IReadOnlyList<Paycheck> checks,
        Guid batchId,
        Company? company = null,
        // True when triggered from the post-finalize step: closing the printing window should
        // navigate the user back to the employee list.
        bool returnHomeAfterPrint = false)
    {
        company ??= await _companyService.GetByIdAsync(_companyId);
        if (company is null)
        {
            return;
        }

        // A check is printable when it is not void and has positive gross or net. If none qualify,
        // only a status message is shown, plus navigation on the post-finalize path.
        var printableRows = checks
            .Where(x => !x.IsVoid && (x.GrossPay > 0m || x.NetPay > 0m))
            .ToList();
        if (printableRows.Count == 0)
        {
            await InvokePayrollUiAsync(() =>
            {
                StatusMessage = "No payable employees found for printing.";
                if (returnHomeAfterPrint)
                {
                    _shell.ShowEmployeeList();
                }
            }).ConfigureAwait(false);
            return;
        }

        var checkLayoutService = new CheckLayoutService(new CompanyDbContextFactory());
        var printed = false;
        CheckPrintingViewModel? printVm = null;
        // The view model is built inside the dialog's factory so it receives the close callback.
        // The printed callback sets the local flag. ConfigureAwait(true) resumes on the captured
        // context after the modal closes.
        await CheckPrintingHost.ShowDialogAsync(
            close => printVm = new CheckPrintingViewModel(
                _companyId,
                company,
                _payrollBatchService,
                _paycheckService,
                _employeeService,
                _companyService,
                checkLayoutService,
                _settingsService,
                _pdfExportService,
                printableRows,
                batchId,
                passcode => _companyService.ValidatePasscodeAsync(_companyId, passcode),
                close,
                () => printed = true,
                returnHomeAfterPrint)).ConfigureAwait(true);
        // Runs only on the post-finalize path. The warning needs both no confirmed print and
        // pending print tasks reported by the printing view model.
        if (returnHomeAfterPrint)
        {
            // User closed the modal without confirming any print - warn them that the payroll
            // is finalized but unprinted, then navigate back to the employee list.
            if (!printed && printVm?.HasPendingPrintTasks == true)
            {
                await ShowPayrollAlertAsync(
                    AppResources.CheckPrinting_Title,
                    $"Payroll was finalized, but some items were not sent to the printer.\n\n{printVm.PendingPrintSummary}\n\nYou can open Process Printing again from payroll when you are ready.").ConfigureAwait(false);
            }

            await InvokePayrollUiAsync(() => _shell.ShowEmployeeList()).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The service returns null when the batch can't be marked. On success the batch is replaced
    /// and command states are requeried, so wizard buttons bound to
    /// CanSimpleWizardAdvanceForBinding update.
    /// </summary>
    private async Task MarkReviewedAsync()
    {
        var batch = await EnsureDraftBatchAsync();
        var updated = await _payrollBatchService.MarkReviewedAsync(_companyId, batch.BatchId, Environment.UserName);
        if (updated is null)
        {
            StatusMessage = "Could not mark batch as reviewed.";
            return;
        }

        CurrentBatch = updated;
        StatusMessage = "Payroll batch marked as reviewed.";
        OnPropertyChanged(nameof(CanSimpleWizardAdvanceForBinding));
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Works like MarkReviewedAsync but calls the approval step. The new batch state is what makes
    /// the run ready for finalization.
    /// </summary>
    private async Task ApproveBatchAsync()
    {
        var batch = await EnsureDraftBatchAsync();
        var updated = await _payrollBatchService.ApproveBatchAsync(_companyId, batch.BatchId, Environment.UserName);
        if (updated is null)
        {
            StatusMessage = "Could not approve batch.";
            return;
        }

        CurrentBatch = updated;
        StatusMessage = "Payroll batch approved and ready to finalize.";
        OnPropertyChanged(nameof(CanSimpleWizardAdvanceForBinding));
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Unlike review and approval, locking needs an existing batch and never creates a draft. It
    /// also doesn't raise command requery.
    /// </summary>
    private async Task LockPeriodAsync()
    {
        if (CurrentBatch is null)
        {
            return;
        }

        var updated = await _payrollBatchService.LockPayrollPeriodAsync(_companyId, CurrentBatch.BatchId, Environment.UserName);
        if (updated is null)
        {
            StatusMessage = "Could not lock payroll period.";
            return;
        }

        CurrentBatch = updated;
        StatusMessage = "Payroll period locked.";
    }

    /// <summary>
    /// Skipped when the company is missing, there are no paychecks, or both approximate totals are
    /// zero or less. The federal approximation includes the employee Social Security and Medicare
    /// shares.
    /// </summary>
    private async Task TryShowPostPayrollLiabilitiesAsync(
        Company? company,
        IReadOnlyList<Paycheck> paychecks,
        DateTime payDate)
    {
        if (company is null || paychecks.Count == 0)
        {
            return;
        }

        var federalApprox = paychecks.Sum(p => p.FederalWithholding + p.SocialSecurityTax + p.MedicareTax);
        var stateApprox = paychecks.Sum(p => p.StateWithholding);
        if (federalApprox <= 0m && stateApprox <= 0m)
        {
            return;
        }

        try
        {
            // The payment services are built here for this dialog only, from a SQLite context
            // factory that uses the configured connection string.
            var opts = new DbContextOptionsBuilder<AppDbContext>().UseSqlite(DatabasePathHelper.GetSqliteConnectionString()).Options;
            var dbFactory = new AppDbContextFactory(opts);
            var eftpsService = new EftpsPaymentService(dbFactory, _taxPaymentService, _companyService);
            var ncDor = new NcDorPaymentService(dbFactory, _taxPaymentService, _companyService);
            var scheduler = new PaymentSchedulerService(dbFactory, _companyService, _payrollLiabilityService, eftpsService, ncDor);
            await ModalModuleHost.ShowDialogAsync(
                "Payroll taxes due",
                close => new PostPayrollLiabilityViewModel(
                    _companyId,
                    company,
                    paychecks,
                    payDate,
                    federalApprox,
                    stateApprox,
                    _payrollLiabilityService,
                    _reportService,
                    _taxPaymentService,
                    scheduler,
                    eftpsService,
                    close,
                    _shell));
        }
        catch
        {
            /* Non-blocking: a failure here should not block the finalize UI. */
        }
    }

    /// <summary>
    /// IsPayrollProcessing stops a second finalization from starting while one runs. The flag is
    /// changed on the UI thread for binding, and the finally block clears it even if finalization
    /// throws.
    /// </summary>
    private async Task FinalizePayrollAsync()
    {
        if (IsPayrollProcessing)
        {
            return;
        }

        await InvokePayrollUiAsync(() => IsPayrollProcessing = true).ConfigureAwait(false);
        try
        {
            await FinalizePayrollCoreAsync().ConfigureAwait(false);
        }
        finally
        {
            await InvokePayrollUiAsync(() => IsPayrollProcessing = false).ConfigureAwait(false);
        }
    }
}

/*
 * Lets a user correct posted payroll for one employee at a time. Loading keeps only active
 * employees who pass the readiness check, then lists that employee's posted, non-correction
 * paychecks. The adjustment deltas entered by the user drive three things: a tax and net preview,
 * a pay stub preview, and a finalized correction that is saved as a new single-paycheck correction
 * batch. A selected paycheck's batch can instead be reversed, or its period and pay dates changed
 * behind a company passcode prompt. All of these read the shared SelectedEmployee and
 * SelectedOriginalPaycheck. Selecting an employee reloads that employee's paychecks, and selecting
 * a paycheck re-seeds the corrected dates.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Benefits;
using zendeDex.Models.Payroll;
using zendeDex.Resources.Strings;
using zendeDex.Services;
using zendeDex.Services.Payroll;
using zendeDex.Services.Ui;
using zendeDex.ViewModels.CompanyProfiles;

namespace zendeDex.ViewModels.Payroll;

public sealed partial class PayrollCorrectionsViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly ICompanyService _companyService;
    private readonly IEmployeeService _employeeService;
    private readonly IPaycheckService _paycheckService;
    private readonly IPayrollCalculator _payrollCalculator;
    private readonly IYtdCalculator _ytdCalculator;
    private readonly IPdfExportService _pdfExportService;
    private readonly IPayrollCorrectionService _payrollCorrectionService;
    private readonly IPayrollReversalService _payrollReversalService;
    private readonly IYtdAdjustmentService _ytdAdjustmentService;
    private readonly Action _close;
    private readonly Guid? _initialEmployeeId;
    /// <summary>
    /// Not readonly because it is cleared after the first paycheck load, so only the first list is
    /// preselected from it.
    /// </summary>
    private Guid? _initialPaycheckId;
    /// <summary>
    /// Fills Description once, and only when Description is still blank after a paycheck load.
    /// </summary>
    private readonly string _initialDescription;

    private Employee _selectedEmployee;
    private Paycheck _selectedOriginalPaycheck;
    private PayrollCorrectionType _correctionType;
    private string _description = string.Empty;
    private decimal _regularHoursDelta;
    private decimal _overtimeHoursDelta;
    private decimal _ptoHoursDelta;
    private decimal _sickHoursDelta;
    private decimal _bonusDelta;
    private decimal _commissionDelta;
    private decimal _taxPreview;
    private decimal _netPreview;
    private string _statusMessage = string.Empty;
    /// <summary>
    /// These start as today but are overwritten with the selected paycheck's dates whenever a
    /// paycheck is selected or the list reloads.
    /// </summary>
    private DateTime _correctedPeriodStart = DateTime.Today;
    private DateTime _correctedPeriodEnd = DateTime.Today;
    private DateTime _correctedPayDate = DateTime.Today;
    private bool _applyDateCorrectionToEntireBatch = true;
    /// <summary>
    /// Created here rather than passed in, and used only to drop employees with blocking issues
    /// from the list.
    /// </summary>
    private readonly IPayrollReadinessService _payrollReadinessService = new PayrollReadinessService();

    public PayrollCorrectionsViewModel(
        Guid companyId,
        Company company,
        ICompanyService companyService,
        IEmployeeService employeeService,
        IPaycheckService paycheckService,
        IPayrollCalculator payrollCalculator,
        IYtdCalculator ytdCalculator,
        IPdfExportService pdfExportService,
        IPayrollCorrectionService payrollCorrectionService,
        IPayrollReversalService payrollReversalService,
        IYtdAdjustmentService ytdAdjustmentService,
        Action close,
        Guid? initialEmployeeId = null,
        Guid? initialPaycheckId = null,
        string initialDescription = null)
    {
        _companyId = companyId;
        _company = company;
        _companyService = companyService;
        _employeeService = employeeService;
        _paycheckService = paycheckService;
        _payrollCalculator = payrollCalculator;
        _ytdCalculator = ytdCalculator;
        _pdfExportService = pdfExportService;
        _payrollCorrectionService = payrollCorrectionService;
        _payrollReversalService = payrollReversalService;
        _ytdAdjustmentService = ytdAdjustmentService;
        _close = close;
        _initialEmployeeId = initialEmployeeId;
        _initialPaycheckId = initialPaycheckId;
        _initialDescription = initialDescription;

        Employees = new ObservableCollection<Employee>();
        OriginalPaychecks = new ObservableCollection<Paycheck>();
        CorrectionTypes = new ObservableCollection<PayrollCorrectionType>(Enum.GetValues<PayrollCorrectionType>());

        // Every command except the date correction is enabled only while an employee is selected.
        // The selection setters call InvalidateRequerySuggested so the buttons re-evaluate.
        LoadOriginalPayrollsCommand = new AsyncRelayCommand(LoadOriginalPaychecksAsync, _ => SelectedEmployee is not null);
        PreviewTaxImpactCommand = new AsyncRelayCommand(PreviewTaxImpactAsync, _ => SelectedEmployee is not null);
        PreviewPayStubCommand = new AsyncRelayCommand(PreviewPayStubAsync, _ => SelectedEmployee is not null);
        FinalizeCorrectionCommand = new AsyncRelayCommand(FinalizeCorrectionAsync, _ => SelectedEmployee is not null);
        ReverseOriginalBatchCommand = new AsyncRelayCommand(ReverseBatchAsync, _ => SelectedEmployee is not null);
        // Unlike the commands above, this one depends on the selected paycheck having a batch id.
        ApplyPostedDateCorrectionCommand = new AsyncRelayCommand(ApplyPostedDateCorrectionAsync, _ => CanApplyPostedDateCorrection);
        CloseCommand = new RelayCommand(_close);

        // The employee load is started without being awaited. Its errors are caught inside and
        // shown through StatusMessage, so the constructor returns before the list is filled.
        _ = LoadEmployeesAsync();
    }

    public ObservableCollection<Employee> Employees { get; }

    public ObservableCollection<Paycheck> OriginalPaychecks { get; }

    public ObservableCollection<PayrollCorrectionType> CorrectionTypes { get; }

    public Employee SelectedEmployee
    {
        get => _selectedEmployee;
        set
        {
            if (SetProperty(ref _selectedEmployee, value))
            {
                CommandManager.InvalidateRequerySuggested();
                // Reloads the paycheck list on each real employee change, without awaiting. The
                // employee chosen at the end of LoadEmployeesAsync also goes through this path.
                _ = LoadOriginalPaychecksAsync();
            }
        }
    }

    /// <summary>A posted paycheck (one with a batch) is selected, so its dates can be corrected.</summary>
    public bool CanApplyPostedDateCorrection => SelectedOriginalPaycheck?.PayrollBatchId is not null;

    public Paycheck SelectedOriginalPaycheck
    {
        get => _selectedOriginalPaycheck;
        set
        {
            if (SetProperty(ref _selectedOriginalPaycheck, value))
            {
                // Reselecting a paycheck discards any corrected dates the user has typed and seeds
                // them from the new selection.
                RefreshCorrectedDatesFromSelection();
                // CanApplyPostedDateCorrection is computed, so its change has to be raised by hand
                // whenever the selection it reads changes.
                OnPropertyChanged(nameof(CanApplyPostedDateCorrection));
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public PayrollCorrectionType CorrectionType
    {
        get => _correctionType;
        set => SetProperty(ref _correctionType, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public decimal RegularHoursDelta
    {
        get => _regularHoursDelta;
        set => SetProperty(ref _regularHoursDelta, value);
    }

    public decimal OvertimeHoursDelta
    {
        get => _overtimeHoursDelta;
        set => SetProperty(ref _overtimeHoursDelta, value);
    }

    public decimal PtoHoursDelta
    {
        get => _ptoHoursDelta;
        set => SetProperty(ref _ptoHoursDelta, value);
    }

    public decimal SickHoursDelta
    {
        get => _sickHoursDelta;
        set => SetProperty(ref _sickHoursDelta, value);
    }

    public decimal BonusDelta
    {
        get => _bonusDelta;
        set => SetProperty(ref _bonusDelta, value);
    }

    public decimal CommissionDelta
    {
        get => _commissionDelta;
        set => SetProperty(ref _commissionDelta, value);
    }

    public decimal TaxPreview
    {
        get => _taxPreview;
        private set => SetProperty(ref _taxPreview, value);
    }

    public decimal NetPreview
    {
        get => _netPreview;
        private set => SetProperty(ref _netPreview, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public DateTime CorrectedPeriodStart
    {
        get => _correctedPeriodStart;
        // Only the date part is stored, so the checks in ApplyPostedDateCorrectionAsync compare
        // whole days.
        set => SetProperty(ref _correctedPeriodStart, value.Date);
    }

    public DateTime CorrectedPeriodEnd
    {
        get => _correctedPeriodEnd;
        set => SetProperty(ref _correctedPeriodEnd, value.Date);
    }

    public DateTime CorrectedPayDate
    {
        get => _correctedPayDate;
        set => SetProperty(ref _correctedPayDate, value.Date);
    }

    public bool ApplyDateCorrectionToEntireBatch
    {
        get => _applyDateCorrectionToEntireBatch;
        set => SetProperty(ref _applyDateCorrectionToEntireBatch, value);
    }

    public ICommand LoadOriginalPayrollsCommand { get; }

    public ICommand PreviewTaxImpactCommand { get; }

    public ICommand PreviewPayStubCommand { get; }

    public ICommand FinalizeCorrectionCommand { get; }

    public ICommand ReverseOriginalBatchCommand { get; }

    public ICommand ApplyPostedDateCorrectionCommand { get; }

    public ICommand CloseCommand { get; }

    /// <summary>
    /// Fetches every employee, then calls GetTaxSetupAsync once per active employee in turn,
    /// skipping anyone whose readiness issues include a blocking one.
    /// </summary>
    private async Task LoadEmployeesAsync()
    {
        try
        {
            var employees = await _employeeService.GetAllAsync(_companyId);
            Employees.Clear();
            foreach (var employee in employees.Where(x => x.Status == EmployeeStatus.Active))
            {
                var setup = await _employeeService.GetTaxSetupAsync(_companyId, employee.Id);
                var issues = _payrollReadinessService.Validate(employee, setup);
                if (_payrollReadinessService.HasBlockingIssues(issues))
                {
                    continue;
                }

                Employees.Add(employee);
            }

            if (_initialEmployeeId.HasValue)
            {
                // If the requested employee is missing, for example inactive or blocked by
                // readiness, the first listed employee is chosen instead. With an empty list the
                // selection stays null.
                SelectedEmployee = Employees.FirstOrDefault(x => x.Id == _initialEmployeeId.Value) ??
                                   Employees.FirstOrDefault();
            }
            else
            {
                SelectedEmployee = Employees.FirstOrDefault();
            }
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Rebuilds the list from the service each time, so a finalized correction or reversal shows up
    /// after the reload.
    /// </summary>
    private async Task LoadOriginalPaychecksAsync()
    {
        try
        {
            OriginalPaychecks.Clear();
            if (SelectedEmployee is null)
            {
                return;
            }

            var rows = await _paycheckService.GetByEmployeeAsync(_companyId, SelectedEmployee.Id);
            // Only posted originals are listed: correction paychecks and rows without a batch are
            // left out. The newest pay date comes first, which makes it the default selection.
            foreach (var paycheck in rows
                         .Where(x => !x.IsCorrection && x.PayrollBatchId.HasValue)
                         .OrderByDescending(x => x.PayDate))
            {
                OriginalPaychecks.Add(paycheck);
            }

            if (_initialPaycheckId.HasValue)
            {
                SelectedOriginalPaycheck = OriginalPaychecks.FirstOrDefault(x => x.Id == _initialPaycheckId.Value) ??
                                           OriginalPaychecks.FirstOrDefault();
            }
            else
            {
                SelectedOriginalPaycheck = OriginalPaychecks.FirstOrDefault();
            }

            // Cleared even when the id matched nothing, so later reloads fall back to the newest
            // paycheck.
            _initialPaycheckId = null;

            if (!string.IsNullOrWhiteSpace(_initialDescription) && string.IsNullOrWhiteSpace(Description))
            {
                Description = _initialDescription;
            }

            // Called here as well as in the setter so the dates are re-seeded even when the setter
            // reports no change.
            RefreshCorrectedDatesFromSelection();
            OnPropertyChanged(nameof(CanApplyPostedDateCorrection));
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Does nothing without a selection, so the last dates stay in place when the list is empty.
    /// </summary>
    private void RefreshCorrectedDatesFromSelection()
    {
        if (SelectedOriginalPaycheck is null)
        {
            return;
        }

        CorrectedPeriodStart = SelectedOriginalPaycheck.PeriodStart.Date;
        CorrectedPeriodEnd = SelectedOriginalPaycheck.PeriodEnd.Date;
        CorrectedPayDate = SelectedOriginalPaycheck.PayDate.Date;
    }

    /// <summary>
    /// Company passcode gate for posted paycheck date operations only.
    /// </summary>
    private async Task<bool> PromptCompanyPasscodeForDateCorrectionWithServiceAsync()
    {
        // The dialog's callback writes this local. If the dialog closes without the callback
        // reporting success, the method returns false.
        var unlocked = false;
        await ModalModuleHost.ShowDialogAsync(
            AppResources.PayrollCorrections_DatePasscodeDialog_Title,
            close => new CompanyUnlockViewModel(
                _companyService,
                _companyId,
                ok =>
                {
                    unlocked = ok;
                    close();
                },
                AppResources.PayrollCorrections_DatePasscodeDialog_Title,
                AppResources.PayrollCorrections_DatePasscodeDialog_Header,
                AppResources.PayrollCorrections_DatePasscodeDialog_Subtitle,
                AppResources.PayrollCorrections_DatePasscodeDialog_Confirm));
        return unlocked;
    }

    /// <summary>
    /// All validation runs before the passcode prompt, so invalid or unchanged input never asks for
    /// the passcode.
    /// </summary>
    private async Task ApplyPostedDateCorrectionAsync()
    {
        if (SelectedOriginalPaycheck is null || !SelectedOriginalPaycheck.PayrollBatchId.HasValue)
        {
            return;
        }

        // For example, a start of March 10 with an end of March 5 is rejected. The pay date may
        // fall after the period end; it only must not precede the start.
        if (CorrectedPeriodEnd.Date < CorrectedPeriodStart.Date)
        {
            StatusMessage = "Corrected period end cannot be earlier than period start.";
            return;
        }

        if (CorrectedPayDate.Date < CorrectedPeriodStart.Date)
        {
            StatusMessage = "Corrected pay date cannot be earlier than pay period start.";
            return;
        }

        // An unchanged set of three dates is rejected so no empty correction is saved.
        if (SelectedOriginalPaycheck.PeriodStart.Date == CorrectedPeriodStart.Date
            && SelectedOriginalPaycheck.PeriodEnd.Date == CorrectedPeriodEnd.Date
            && SelectedOriginalPaycheck.PayDate.Date == CorrectedPayDate.Date)
        {
            StatusMessage = "Dates match the selected paycheck already. Change the dates before applying.";
            return;
        }

        if (!await PromptCompanyPasscodeForDateCorrectionWithServiceAsync())
        {
            StatusMessage = "Date correction cancelled.";
            return;
        }

        try
        {
            // The pre-correction dates are kept in locals for the audit text and the support log
            // built after the service call.
            var oldStart = SelectedOriginalPaycheck.PeriodStart.Date;
            var oldEnd = SelectedOriginalPaycheck.PeriodEnd.Date;
            var oldPay = SelectedOriginalPaycheck.PayDate.Date;

            var result = await _paycheckService.ApplyPostedPaycheckDateCorrectionAsync(
                _companyId,
                SelectedOriginalPaycheck.Id,
                CorrectedPeriodStart,
                CorrectedPeriodEnd,
                CorrectedPayDate,
                ApplyDateCorrectionToEntireBatch);

            // YTD is recalculated for every pair of affected employee and tax year. For example, 3
            // employees and 2 years make 6 sequential calls.
            foreach (var employeeId in result.AffectedEmployeeIds)
            {
                foreach (var taxYear in result.TaxYearsToRecalculate)
                {
                    await _ytdAdjustmentService.RecalculateYtdAsync(
                        _companyId,
                        employeeId,
                        taxYear,
                        DateTime.Today,
                        "Posted paycheck period/pay date corrected");
                }
            }

            // One audit entry per affected employee. It records the batch-scope flag and both date
            // sets using the short date format.
            foreach (var employeeId in result.AffectedEmployeeIds)
            {
                await _employeeService.AddAuditLogAsync(
                    _companyId,
                    new EmployeeAuditLog
                    {
                        Id = Guid.NewGuid(),
                        EmployeeId = employeeId,
                        Action = "PaycheckDateCorrected",
                        ChangedBy = Environment.UserName,
                        Details =
                            $"Posted dates updated (batch scope: {ApplyDateCorrectionToEntireBatch}). Was {oldStart:d}-{oldEnd:d} pay {oldPay:d}; now {CorrectedPeriodStart:d}-{CorrectedPeriodEnd:d} pay {CorrectedPayDate:d}."
                    });
            }

            // The support log is written only when the app has that service configured.
            if (App.PayrollSupportOpsService is not null)
            {
                await App.PayrollSupportOpsService.LogOperationAsync(
                    _companyId,
                    "paycheck_date_correction",
                    "success",
                    new
                    {
                        PaycheckId = SelectedOriginalPaycheck.Id,
                        BatchScope = ApplyDateCorrectionToEntireBatch,
                        OldPeriodStart = oldStart,
                        OldPeriodEnd = oldEnd,
                        OldPayDate = oldPay,
                        NewPeriodStart = CorrectedPeriodStart,
                        NewPeriodEnd = CorrectedPeriodEnd,
                        NewPayDate = CorrectedPayDate,
                        EmployeesTouched = result.AffectedEmployeeIds.Count
                    });
            }

            StatusMessage =
                $"Date correction saved for {result.AffectedEmployeeIds.Count} employee(s). YTD refreshed for tax years: {string.Join(", ", result.TaxYearsToRecalculate)}.";
            // The reload re-selects the newest posted paycheck, because the initial id was
            // cleared, and refreshes the corrected dates from it.
            await LoadOriginalPaychecksAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = ex.Message;
            System.Windows.MessageBox.Show(
                ex.Message,
                "Payroll Date Correction",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// Builds a result from the deltas alone rather than a full paycheck. With no employee selected
    /// it returns a new empty PayrollResult.
    /// </summary>
    private async Task<PayrollResult> CalculateCorrectionResultAsync()
    {
        if (SelectedEmployee is null)
        {
            return new PayrollResult();
        }

        decimal supplementalAmount;
        switch (SelectedEmployee.PayType)
        {
            case PayType.Hourly:
            case PayType.Hybrid:
                // PTO and sick hours are priced only for Hourly and Hybrid pay types. For example,
                // 4 PTO plus 2 sick hours at a rate of 20 gives 120. Salaried employees get 0
                // here.
                supplementalAmount = (PtoHoursDelta + SickHoursDelta) * SelectedEmployee.HourlyRate;
                break;
            default:
                supplementalAmount = 0m;
                break;
        }

        // Continuing the example, 120 plus a bonus of 100 and a commission of 0 gives 220 for an
        // hourly employee.
        var supplementalRegularWages = supplementalAmount + BonusDelta + CommissionDelta;
        // The calculator adds a Salary or Hybrid employee's full SalaryAmount to every check, so it
        // is taken back out of the adjustments and the gross holds only the deltas.
        var salaryOnEveryCheck = SelectedEmployee.PayType is PayType.Salary or PayType.Hybrid ? SelectedEmployee.SalaryAmount : 0m;
        // For a salaried employee with SalaryAmount 2000 and a bonus of 100, the adjustment passed
        // is 100 − 2000 = −1900.
        return await _payrollCalculator.CalculatePayrollAsync(
            SelectedEmployee,
            RegularHoursDelta,
            OvertimeHoursDelta,
            supplementalRegularWages - salaryOnEveryCheck,
            0m,
            0m,
            0m,
            DateTime.Today);
    }

    private async Task PreviewTaxImpactAsync()
    {
        var result = await CalculateCorrectionResultAsync();
        // The sum of federal, state and local withholding plus Social Security and Medicare,
        // computed on the delta amounts only.
        TaxPreview = result.FederalWithholding + result.StateWithholding + result.LocalWithholding + result.SocialSecurityTax + result.MedicareTax;
        NetPreview = result.NetPay;
        StatusMessage = $"Tax impact preview ready. Net delta {NetPreview:C}.";
    }

    /// <summary>
    /// Shows an unsaved stub built from the same calculation as the finalize step. Nothing here is
    /// persisted.
    /// </summary>
    private async Task PreviewPayStubAsync()
    {
        if (SelectedEmployee is null)
        {
            return;
        }

        var calcResult = await CalculateCorrectionResultAsync();
        // The period comes from the selected original when there is one, otherwise today. The pay
        // date is always today, as in the finalized correction.
        var paycheck = new Paycheck
        {
            Id = Guid.NewGuid(),
            EmployeeId = SelectedEmployee.Id,
            PeriodStart = SelectedOriginalPaycheck?.PeriodStart ?? DateTime.Today,
            PeriodEnd = SelectedOriginalPaycheck?.PeriodEnd ?? DateTime.Today,
            PayDate = DateTime.Today,
            HoursWorked = RegularHoursDelta,
            OvertimeHours = OvertimeHoursDelta,
            PieceWork = 0m,
            TipCash = 0m,
            TipCheck = 0m,
            TipPay = 0m,
            GrossPay = calcResult.GrossPay,
            SupplementalWagesAmount = Math.Round(Math.Max(0m, BonusDelta + CommissionDelta), 2, MidpointRounding.AwayFromZero),
            SocialSecurityTax = calcResult.SocialSecurityTax,
            MedicareTax = calcResult.MedicareTax,
            FederalWithholding = calcResult.FederalWithholding,
            StateWithholding = calcResult.StateWithholding,
            LocalWithholding = calcResult.LocalWithholding,
            NetPay = calcResult.NetPay,
            IsCorrection = true,
            Notes = "Correction preview"
        };
        // The stub shows YTD for the current calendar year up to today, which does not include the
        // previewed amounts.
        var ytd = await _ytdCalculator.GetYtdAsync(_companyId, SelectedEmployee.Id, DateTime.Today.Year, DateTime.Today);
        await ModalModuleHost.ShowDialogAsync(
            AppResources.PayStubViewerWindow_Title,
            close => new PayStubViewerViewModel(
                paycheck,
                SelectedEmployee,
                _company,
                ytd,
                _pdfExportService,
                close));
    }

    /// <summary>
    /// The correction is recalculated from the current deltas at finalize time, so an earlier
    /// preview is not reused.
    /// </summary>
    private async Task FinalizeCorrectionAsync()
    {
        if (SelectedEmployee is null || SelectedOriginalPaycheck is null || !SelectedOriginalPaycheck.PayrollBatchId.HasValue)
        {
            return;
        }

        // Rejects a correction row as the source, so corrections are always made against an
        // original posted paycheck.
        if (SelectedOriginalPaycheck.IsCorrection)
        {
            StatusMessage = "Choose an original posted paycheck (not an existing correction).";
            return;
        }

        var calcResult = await CalculateCorrectionResultAsync();
        var correctionId = Guid.NewGuid();
        var prior = SelectedOriginalPaycheck;
        var correction = new PayrollCorrection
        {
            CorrectionId = correctionId,
            EmployeeId = SelectedEmployee.Id,
            OriginalPayrollBatchId = prior.PayrollBatchId.Value,
            CorrectionType = CorrectionType,
            Description = string.IsNullOrWhiteSpace(Description) ? "Payroll correction" : Description.Trim(),
            RegularHoursDelta = RegularHoursDelta,
            OvertimeHoursDelta = OvertimeHoursDelta,
            PtoHoursDelta = PtoHoursDelta,
            SickHoursDelta = SickHoursDelta,
            BonusDelta = BonusDelta,
            CommissionDelta = CommissionDelta,
            FederalIncomeTaxAdjustment = calcResult.FederalWithholding,
            FicaAdjustment = calcResult.SocialSecurityTax,
            MedicareAdjustment = calcResult.MedicareTax,
            StateTaxAdjustment = calcResult.StateWithholding + calcResult.LocalWithholding,
            NetPayDelta = calcResult.NetPay,
            CreatedBy = Environment.UserName,
            Status = PayrollCorrectionStatus.Finalized
        };

        // The new batch is created already finalized. It copies the original's pay period, uses
        // today as pay date, and points back to the source batch.
        var batch = new PayrollBatch
        {
            BatchId = Guid.NewGuid(),
            CompanyId = _companyId,
            PayPeriodStart = prior.PeriodStart,
            PayPeriodEnd = prior.PeriodEnd,
            PayDate = DateTime.Today,
            Status = PayrollBatchStatus.Finalized,
            CreatedAt = DateTime.UtcNow,
            FinalizedAt = DateTime.UtcNow,
            IsCorrectionBatch = true,
            CorrectionSourceBatchId = prior.PayrollBatchId
        };

        // The paycheck is linked both to the correction record, through correctionId, and to the
        // new batch. Its pay date is today, not the original's.
        var correctionPaycheck = new Paycheck
        {
            Id = Guid.NewGuid(),
            EmployeeId = SelectedEmployee.Id,
            PeriodStart = prior.PeriodStart,
            PeriodEnd = prior.PeriodEnd,
            PayDate = DateTime.Today,
            HoursWorked = RegularHoursDelta,
            OvertimeHours = OvertimeHoursDelta,
            PieceWork = 0m,
            TipCash = 0m,
            TipCheck = 0m,
            TipPay = 0m,
            GrossPay = calcResult.GrossPay,
            SupplementalWagesAmount = Math.Round(Math.Max(0m, BonusDelta + CommissionDelta), 2, MidpointRounding.AwayFromZero),
            SocialSecurityTax = calcResult.SocialSecurityTax,
            MedicareTax = calcResult.MedicareTax,
            FederalWithholding = calcResult.FederalWithholding,
            StateWithholding = calcResult.StateWithholding,
            LocalWithholding = calcResult.LocalWithholding,
            NetPay = calcResult.NetPay,
            IsDirectDeposit = prior.IsDirectDeposit,
            IsCorrection = true,
            PayrollCorrectionId = correctionId,
            PayrollBatchId = batch.BatchId,
            CreatedAt = DateTime.UtcNow,
            Notes = $"Correction for batch {prior.PayrollBatchId}. {correction.Description}"
        };
        // The batch totals equal this one paycheck's values because the batch holds a single
        // employee.
        batch.TotalGross = correctionPaycheck.GrossPay;
        batch.TotalNet = correctionPaycheck.NetPay;
        batch.TotalTaxes = correctionPaycheck.FederalWithholding + correctionPaycheck.StateWithholding + correctionPaycheck.LocalWithholding + correctionPaycheck.SocialSecurityTax + correctionPaycheck.MedicareTax;
        batch.DirectDepositTotal = correctionPaycheck.IsDirectDeposit ? correctionPaycheck.NetPay : 0m;
        // One line item for the selected employee. Its TotalTaxes equals the batch total for the
        // same reason.
        batch.Employees = new System.Collections.Generic.List<PayrollBatchEmployeeItem>
        {
            new()
            {
                EmployeeId = SelectedEmployee.Id,
                EmployeeName = SelectedEmployee.FullName,
                RegularHours = RegularHoursDelta,
                OvertimeHours = OvertimeHoursDelta,
                PtoHours = PtoHoursDelta,
                SickHours = SickHoursDelta,
                Bonus = BonusDelta,
                Commission = CommissionDelta,
                GrossPay = correctionPaycheck.GrossPay,
                NetPay = correctionPaycheck.NetPay,
                TotalTaxes = batch.TotalTaxes,
                IsDirectDeposit = correctionPaycheck.IsDirectDeposit,
                PaycheckId = correctionPaycheck.Id
            }
        };

        // Correction, paycheck and batch are handed to the service together, and YTD is refreshed
        // after they are saved.
        await _payrollCorrectionService.FinalizeAsync(_companyId, correction, correctionPaycheck, batch);
        // Recalculates only the current year, since the correction paycheck is dated today.
        await _ytdAdjustmentService.RecalculateYtdAsync(_companyId, SelectedEmployee.Id, DateTime.Today.Year, DateTime.Today, "Payroll correction finalized");
        StatusMessage = $"Correction finalized. Net delta: {correctionPaycheck.NetPay:C}.";
        await LoadOriginalPaychecksAsync();
    }

    /// <summary>
    /// Reverses the whole batch of the selected paycheck, which can include other employees. The
    /// trimmed description, or "Manual reversal", is passed as the reason.
    /// </summary>
    private async Task ReverseBatchAsync()
    {
        var batchId = SelectedOriginalPaycheck?.PayrollBatchId;
        if (batchId is not { } sourceBatch || SelectedEmployee is null)
        {
            return;
        }

        try
        {
            var reversalBatchId = await _payrollReversalService.ReverseBatchAsync(
                _companyId,
                sourceBatch,
                string.IsNullOrWhiteSpace(Description) ? "Manual reversal" : Description.Trim(),
                Environment.UserName);
            // YTD is refreshed for every employee paid in the reversed batch, for the year of each
            // original pay date and for the current year.
            foreach (var employee in await _employeeService.GetAllAsync(_companyId))
            {
                var checks = await _paycheckService.GetByEmployeeAsync(_companyId, employee.Id);
                var years = checks.Where(x => x.PayrollBatchId == sourceBatch).Select(x => x.PayDate.Year).ToList();
                // Employees with no paycheck in the source batch are skipped, so only those paid
                // in it are recalculated.
                if (years.Count == 0)
                {
                    continue;
                }

                // For example, a check dated last December gives {last year, this year}. Three
                // checks dated this year give one current-year recalculation after Distinct.
                years.Add(DateTime.Today.Year);
                foreach (var taxYear in years.Distinct())
                {
                    await _ytdAdjustmentService.RecalculateYtdAsync(_companyId, employee.Id, taxYear, DateTime.Today, "Payroll batch reversal");
                }
            }
            StatusMessage = $"Batch reversed into correction batch {reversalBatchId}.";
            // The reload refreshes the list of posted originals after the reversal.
            await LoadOriginalPaychecksAsync();
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message, "Payroll Reversal", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            StatusMessage = ex.Message;
        }
    }
}

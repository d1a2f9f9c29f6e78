/*
 * Builds and issues a one-off supplemental paycheck for one employee of one company. Construction
 * starts loading the company's active employees that pass the readiness check, and the first one
 * is selected. Bonus, commission and retro pay add up to a gross input, which the calculator turns
 * into gross, net and tax previews. The retro command first sets the retro amount from the retro
 * pay service and then refreshes the preview. Issuing recalculates taxes and builds a finalized
 * correction batch, a correction record and a paycheck that point to each other by new ids. It
 * then finalizes them through the correction service and recalculates year-to-date totals.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Payroll;
using zendeDex.Services;
using zendeDex.Services.Payroll;

namespace zendeDex.ViewModels.Payroll;

public sealed class SupplementalPayrollViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly Company _company;
    private readonly IEmployeeService _employeeService;
    private readonly IPayrollCalculator _payrollCalculator;
    private readonly IPayrollCorrectionService _payrollCorrectionService;
    private readonly IRetroPayService _retroPayService;
    private readonly IYtdAdjustmentService _ytdAdjustmentService;
    private readonly Action _close;
    private Employee? _selectedEmployee;
    private decimal _bonusAmount;
    private decimal _commissionAmount;
    private decimal _retroPayAmount;
    private decimal _grossPreview;
    private decimal _netPreview;
    private decimal _taxPreview;
    private decimal _oldRate;
    private decimal _newRate;
    /// <summary>
    /// Built here rather than passed in, and used only by the employee load to drop employees whose
    /// setup has blocking issues.
    /// </summary>
    private readonly IPayrollReadinessService _payrollReadinessService = new PayrollReadinessService();
    private bool _sendDirectDeposit = true;
    private SupplementalTaxMethod _selectedTaxMethod = SupplementalTaxMethod.FlatSupplementalRate;
    private string _statusMessage = string.Empty;
    /// <summary>
    /// The retro window starts as the fourteen days ending today, and both ends go to the retro pay
    /// service unchanged.
    /// </summary>
    private DateTime _retroFrom = DateTime.Today.AddDays(-14);
    private DateTime _retroTo = DateTime.Today;

    public SupplementalPayrollViewModel(
        Guid companyId,
        Company company,
        IEmployeeService employeeService,
        IPayrollCalculator payrollCalculator,
        IPayrollCorrectionService payrollCorrectionService,
        IRetroPayService retroPayService,
        IYtdAdjustmentService ytdAdjustmentService,
        Action close)
    {
        _companyId = companyId;
        _company = company;
        _employeeService = employeeService;
        _payrollCalculator = payrollCalculator;
        _payrollCorrectionService = payrollCorrectionService;
        _retroPayService = retroPayService;
        _ytdAdjustmentService = ytdAdjustmentService;
        _close = close;

        Employees = new ObservableCollection<Employee>();
        TaxMethods = new ObservableCollection<SupplementalTaxMethod>(Enum.GetValues<SupplementalTaxMethod>());
        // The retro command also needs the new rate to exceed the old one: a new rate of 20.00
        // against an old rate of 18.50 enables it, while equal rates do not.
        CalculatePreviewCommand = new AsyncRelayCommand(CalculatePreviewAsync, _ => SelectedEmployee is not null);
        CalculateRetroCommand = new AsyncRelayCommand(CalculateRetroAsync, _ => SelectedEmployee is not null && NewRate > OldRate);
        IssueSupplementalCommand = new AsyncRelayCommand(IssueSupplementalAsync, _ => SelectedEmployee is not null && GrossInputAmount > 0m);
        CloseCommand = new RelayCommand(_close);
        // Loading starts without being awaited, and a load failure is shown in StatusMessage
        // instead of leaving the constructor as an exception.
        _ = LoadEmployeesAsync();
    }

    public ObservableCollection<Employee> Employees { get; }
    public ObservableCollection<SupplementalTaxMethod> TaxMethods { get; }

    public Employee? SelectedEmployee
    {
        get => _selectedEmployee;
        set
        {
            if (SetProperty(ref _selectedEmployee, value))
            {
                // Tells WPF to re-evaluate every command's CanExecute, so the three commands that
                // depend on an employee enable or disable as soon as the selection changes.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public decimal BonusAmount { get => _bonusAmount; set => SetProperty(ref _bonusAmount, value); }
    public decimal CommissionAmount { get => _commissionAmount; set => SetProperty(ref _commissionAmount, value); }
    public decimal RetroPayAmount { get => _retroPayAmount; set => SetProperty(ref _retroPayAmount, value); }
    public decimal OldRate { get => _oldRate; set => SetProperty(ref _oldRate, value); }
    public decimal NewRate { get => _newRate; set => SetProperty(ref _newRate, value); }
    public DateTime RetroFrom { get => _retroFrom; set => SetProperty(ref _retroFrom, value); }
    public DateTime RetroTo { get => _retroTo; set => SetProperty(ref _retroTo, value); }
    public bool SendDirectDeposit { get => _sendDirectDeposit; set => SetProperty(ref _sendDirectDeposit, value); }
    public SupplementalTaxMethod SelectedTaxMethod { get => _selectedTaxMethod; set => SetProperty(ref _selectedTaxMethod, value); }

    public decimal GrossPreview { get => _grossPreview; private set => SetProperty(ref _grossPreview, value); }
    public decimal NetPreview { get => _netPreview; private set => SetProperty(ref _netPreview, value); }
    public decimal TaxPreview { get => _taxPreview; private set => SetProperty(ref _taxPreview, value); }
    public string StatusMessage { get => _statusMessage; set => SetProperty(ref _statusMessage, value); }

    /// <summary>
    /// A negative total is clamped to zero, so bonus 500, commission -700 and retro 0 give 0, which
    /// keeps the issue command disabled; bonus 500 and retro 120 give 620.
    /// </summary>
    public decimal GrossInputAmount => Math.Max(0m, BonusAmount + CommissionAmount + RetroPayAmount);

    public ICommand CalculatePreviewCommand { get; }
    public ICommand CalculateRetroCommand { get; }
    public ICommand IssueSupplementalCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task LoadEmployeesAsync()
    {
        try
        {
            // The list is cleared only after the fetch succeeds, so a failing call keeps the
            // previous entries and reports the error.
            var employees = await _employeeService.GetAllAsync(_companyId);
            Employees.Clear();

            foreach (var employee in employees.Where(x => x.Status == EmployeeStatus.Active))
            {
                // Tax setups are fetched one active employee at a time, each awaited before the
                // next, and each is validated against that employee's record.
                var setup = await _employeeService.GetTaxSetupAsync(_companyId, employee.Id);
                var issues = _payrollReadinessService.Validate(employee, setup);
                if (!_payrollReadinessService.HasBlockingIssues(issues))
                {
                    Employees.Add(employee);
                }
            }

            // Selects the first eligible employee, or null when none qualify, and null disables
            // every command that needs an employee.
            SelectedEmployee = Employees.FirstOrDefault();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Could not load payroll employees: {ex.Message}";
        }
    }

    private async Task CalculateRetroAsync()
    {
        if (SelectedEmployee is null)
        {
            return;
        }

        var result = await _retroPayService.CalculateRetroPayAsync(
            _companyId,
            SelectedEmployee,
            OldRate,
            NewRate,
            RetroFrom,
            RetroTo,
            DateTime.Today,
            SelectedTaxMethod);

        // The service result replaces any earlier retro amount rather than adding to it, and the
        // preview is then refreshed so that its gross includes retro alongside bonus and
        // commission.
        RetroPayAmount = result.GrossRetroPay;
        await CalculatePreviewAsync();
        StatusMessage = $"Retro computed using {result.HoursConsidered:N2} hours and rate delta {result.RateDelta:C}.";
    }

    private async Task CalculatePreviewAsync()
    {
        if (SelectedEmployee is null)
        {
            return;
        }

        // The second amount argument is zero here and in the issue path, so the gross input sum is
        // the only wage amount passed in.
        var result = await _payrollCalculator.CalculateSupplementalPayrollAsync(
            SelectedEmployee,
            GrossInputAmount,
            0m,
            DateTime.Today,
            SelectedTaxMethod);

        GrossPreview = result.GrossPay;
        NetPreview = result.NetPay;
        // Total tax is the sum of all five withholdings: federal 150, state 40, local 0, Social
        // Security 37.20 and Medicare 8.70 give 235.90.
        TaxPreview = result.FederalWithholding + result.StateWithholding + result.LocalWithholding + result.SocialSecurityTax + result.MedicareTax;
    }

    private async Task IssueSupplementalAsync()
    {
        if (SelectedEmployee is null)
        {
            return;
        }

        // Refreshes the on-screen preview first; the amounts stored below come from the separate
        // calculation that follows.
        await CalculatePreviewAsync();

        // correctionId links the correction to the paycheck and batchId links the paycheck to the
        // batch, so each record below must carry these same values.
        var correctionId = Guid.NewGuid();
        var batchId = Guid.NewGuid();
        // The batch covers only today, is created already finalized and flagged as a correction,
        // and holds just this one paycheck.
        var correctionBatch = new PayrollBatch
        {
            BatchId = batchId,
            CompanyId = _companyId,
            PayPeriodStart = DateTime.Today,
            PayPeriodEnd = DateTime.Today,
            PayDate = DateTime.Today,
            CreatedAt = DateTime.UtcNow,
            FinalizedAt = DateTime.UtcNow,
            Status = PayrollBatchStatus.Finalized,
            IsCorrectionBatch = true
        };

        // Any positive retro amount makes the whole correction a retro pay type, even when bonus
        // or commission is also present; a retro of 0 with a bonus of 500 gives the supplemental
        // type. The tax adjustments start at zero and are filled from the calculation below.
        var correction = new PayrollCorrection
        {
            CorrectionId = correctionId,
            EmployeeId = SelectedEmployee.Id,
            OriginalPayrollBatchId = Guid.Empty,
            CorrectionType = RetroPayAmount > 0m
                ? PayrollCorrectionType.RetroPay
                : PayrollCorrectionType.Supplemental,
            Description = "Supplemental payroll check (bonus/commission/retro).",
            BonusDelta = BonusAmount,
            CommissionDelta = CommissionAmount,
            FederalIncomeTaxAdjustment = 0m,
            FicaAdjustment = 0m,
            MedicareAdjustment = 0m,
            StateTaxAdjustment = 0m,
            NetPayDelta = 0m,
            CreatedBy = Environment.UserName,
            Status = PayrollCorrectionStatus.Finalized
        };

        // attach computed taxes in correction aggregates as recalculated corrective amounts
        var calc = await _payrollCalculator.CalculateSupplementalPayrollAsync(
            SelectedEmployee,
            GrossInputAmount,
            0m,
            DateTime.Today,
            SelectedTaxMethod);

        // Social Security fills the FICA adjustment, and state and local withholding are merged
        // into the one state adjustment, so state 40 and local 6 give 46. The calculated net pay
        // becomes the net delta.
        correction.FederalIncomeTaxAdjustment = calc.FederalWithholding;
        correction.FicaAdjustment = calc.SocialSecurityTax;
        correction.MedicareAdjustment = calc.MedicareTax;
        correction.StateTaxAdjustment = calc.StateWithholding + calc.LocalWithholding;
        correction.NetPayDelta = calc.NetPay;

        // The whole calculated gross is recorded as supplemental wages, and the tip and piece-work
        // fields are zero. The note keeps the three input amounts and the tax method.
        var paycheck = new Paycheck
        {
            Id = Guid.NewGuid(),
            EmployeeId = SelectedEmployee.Id,
            PeriodStart = DateTime.Today,
            PeriodEnd = DateTime.Today,
            PayDate = DateTime.Today,
            PieceWork = 0,
            TipCash = 0,
            TipCheck = 0,
            TipPay = 0,
            GrossPay = calc.GrossPay,
            SupplementalWagesAmount = calc.GrossPay,
            SocialSecurityTax = calc.SocialSecurityTax,
            MedicareTax = calc.MedicareTax,
            FederalWithholding = calc.FederalWithholding,
            StateWithholding = calc.StateWithholding,
            LocalWithholding = calc.LocalWithholding,
            NetPay = calc.NetPay,
            IsDirectDeposit = SendDirectDeposit,
            IsCorrection = true,
            PayrollCorrectionId = correctionId,
            PayrollBatchId = batchId,
            CreatedAt = DateTime.UtcNow,
            Notes = $"Supplemental check. Bonus:{BonusAmount:C}, Commission:{CommissionAmount:C}, Retro:{RetroPayAmount:C}, TaxMethod:{SelectedTaxMethod}"
        };

        // Batch totals copy the single paycheck. The direct deposit total is the net pay only when
        // direct deposit is on, so a net of 812.50 with it off records 0.
        correctionBatch.TotalGross = paycheck.GrossPay;
        correctionBatch.TotalNet = paycheck.NetPay;
        correctionBatch.TotalTaxes = paycheck.FederalWithholding + paycheck.StateWithholding + paycheck.LocalWithholding + paycheck.SocialSecurityTax + paycheck.MedicareTax;
        correctionBatch.DirectDepositTotal = paycheck.IsDirectDeposit ? paycheck.NetPay : 0;
        // The single line item reuses the batch tax total, which equals this paycheck's taxes
        // because the batch holds nothing else, and refers back to the paycheck by its id.
        correctionBatch.Employees = new List<PayrollBatchEmployeeItem>
        {
            new PayrollBatchEmployeeItem
            {
                EmployeeId = SelectedEmployee.Id,
                EmployeeName = SelectedEmployee.FullName,
                GrossPay = paycheck.GrossPay,
                NetPay = paycheck.NetPay,
                TotalTaxes = correctionBatch.TotalTaxes,
                IsDirectDeposit = paycheck.IsDirectDeposit,
                PaycheckId = paycheck.Id
            }
        };

        // The correction, paycheck and batch are handed to the correction service together.
        // Year-to-date recalculation for the current year runs only after that call completes. An
        // exception from either call leaves the method before the status message and the
        // confirmation box.
        await _payrollCorrectionService.FinalizeAsync(_companyId, correction, paycheck, correctionBatch);
        await _ytdAdjustmentService.RecalculateYtdAsync(_companyId, SelectedEmployee.Id, DateTime.Today.Year, DateTime.Today, "Supplemental payroll issued");

        StatusMessage = $"Supplemental check issued. Net {paycheck.NetPay:C}.";
        MessageBox.Show("Supplemental payroll check issued successfully.", "Supplemental Payroll", MessageBoxButton.OK, MessageBoxImage.Information);
    }
}

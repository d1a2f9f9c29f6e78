/*
 * Lets the user manage one company's benefit enrollments per employee and see estimated
 * deductions. Loading fills employees and active plans, then picks default selections. The
 * selections form a chain: changing the employee reloads that employee's enrollments, and changing
 * the enrollment recomputes the estimate from the employee's pay. Enroll, save and delete each
 * call the benefit service and then reload the enrollments. Load and estimate failures are caught
 * and shown in StatusMessage, but errors from the three write commands are not caught here.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using zendeDex.Models;
using zendeDex.Models.Benefits;
using zendeDex.Services;
using zendeDex.Services.Benefits;

namespace zendeDex.ViewModels.Benefits;

public sealed class EmployeeBenefitsViewModel : ViewModelBase
{
    private readonly Guid _companyId;
    private readonly IEmployeeService _employeeService;
    private readonly IBenefitCalculationService _benefitService;
    private readonly Action _close;
    /// <summary>
    /// When set, this employee is loaded even if inactive and becomes the first selection.
    /// </summary>
    private readonly Guid? _initialEmployeeId;

    private Employee? _selectedEmployee;
    private BenefitPlan? _selectedPlan;
    private EmployeeBenefitEnrollment? _selectedEnrollment;
    private decimal _estimatePerPay;
    private decimal _estimateYtd;
    private decimal _estimateEmployerPerPay;
    private string _statusMessage = string.Empty;

    public EmployeeBenefitsViewModel(
        Guid companyId,
        IEmployeeService employeeService,
        IBenefitCalculationService benefitService,
        Action close,
        Guid? initialEmployeeId = null)
    {
        _companyId = companyId;
        _employeeService = employeeService;
        _benefitService = benefitService;
        _close = close;
        _initialEmployeeId = initialEmployeeId;

        Employees = [];
        Plans = [];
        Enrollments = [];
        StatusOptions = new ObservableCollection<EnrollmentStatus>(Enum.GetValues<EnrollmentStatus>());
        ContributionTypes = new ObservableCollection<BenefitContributionType>(Enum.GetValues<BenefitContributionType>());

        // Enrolling needs both an employee and a plan selected. Save and delete only need an
        // enrollment.
        EnrollCommand = new AsyncRelayCommand(EnrollAsync, _ => SelectedEmployee is not null && SelectedPlan is not null);
        SaveEnrollmentCommand = new AsyncRelayCommand(SaveEnrollmentAsync, _ => SelectedEnrollment is not null);
        DeleteEnrollmentCommand = new AsyncRelayCommand(DeleteEnrollmentAsync, _ => SelectedEnrollment is not null);
        RefreshCommand = new AsyncRelayCommand(LoadAsync);
        CloseCommand = new RelayCommand(_close);

        // Fire-and-forget start. LoadAsync catches its own exceptions, so failures reach
        // StatusMessage rather than the discarded task.
        _ = LoadAsync();
    }

    public ObservableCollection<Employee> Employees { get; }
    public ObservableCollection<BenefitPlan> Plans { get; }
    public ObservableCollection<EmployeeBenefitEnrollment> Enrollments { get; }
    public ObservableCollection<EnrollmentStatus> StatusOptions { get; }
    public ObservableCollection<BenefitContributionType> ContributionTypes { get; }

    public Employee? SelectedEmployee
    {
        get => _selectedEmployee;
        set
        {
            if (SetProperty(ref _selectedEmployee, value))
            {
                // The reload is not awaited. Rapid changes can start overlapping loads, and the
                // stale-result check inside the loader decides which one wins.
                _ = LoadEmployeeEnrollmentsAsync();
            }
        }
    }

    public BenefitPlan? SelectedPlan
    {
        get => _selectedPlan;
        set => SetProperty(ref _selectedPlan, value);
    }

    public EmployeeBenefitEnrollment? SelectedEnrollment
    {
        get => _selectedEnrollment;
        set
        {
            if (SetProperty(ref _selectedEnrollment, value))
            {
                // The estimate depends on SelectedEmployee, not on this enrollment, so a new
                // enrollment selection only triggers a refresh of the same calculation.
                _ = RecalculateEstimateAsync();
            }
        }
    }

    public decimal EstimatePerPay
    {
        get => _estimatePerPay;
        set => SetProperty(ref _estimatePerPay, value);
    }

    public decimal EstimateYtd
    {
        get => _estimateYtd;
        set => SetProperty(ref _estimateYtd, value);
    }

    public decimal EstimateEmployerPerPay
    {
        get => _estimateEmployerPerPay;
        set => SetProperty(ref _estimateEmployerPerPay, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public ICommand EnrollCommand { get; }
    public ICommand SaveEnrollmentCommand { get; }
    public ICommand DeleteEnrollmentCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand CloseCommand { get; }

    private async Task LoadAsync()
    {
        try
        {
            var employees = await _employeeService.GetAllAsync(_companyId);
            var plans = await _benefitService.GetPlansAsync(_companyId);

            Employees.Clear();
            // Inactive employees are skipped unless they match _initialEmployeeId. For example, an
            // inactive employee opened directly still appears, but no other inactive employee
            // does.
            foreach (var employee in employees.Where(x => x.IsActive || (_initialEmployeeId.HasValue && x.Id == _initialEmployeeId.Value)))
            {
                Employees.Add(employee);
            }

            // Setting SelectedEmployee already starts an enrollment load through its setter. The
            // explicit await below then runs a second load; each one replaces the Enrollments
            // collection in a single step after its fetch completes.
            SelectedEmployee = _initialEmployeeId.HasValue
                ? Employees.FirstOrDefault(x => x.Id == _initialEmployeeId.Value)
                : Employees.FirstOrDefault();

            Plans.Clear();
            foreach (var plan in plans.Where(x => x.Active))
            {
                Plans.Add(plan);
            }

            // Only plans with Active set are listed, and the first one becomes the default for
            // EnrollCommand.
            SelectedPlan = Plans.FirstOrDefault();
            await LoadEmployeeEnrollmentsAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load benefits: " + ex.Message;
        }
    }

    private async Task LoadEmployeeEnrollmentsAsync()
    {
        try
        {
            // With no employee, the list is emptied without calling the service and the estimate
            // is not recalculated.
            if (SelectedEmployee is null)
            {
                Enrollments.Clear();
                return;
            }

            // Captures the employee before awaiting. If the selection moves from A to B while A's
            // fetch runs, A's result is dropped instead of overwriting B's list.
            var employee = SelectedEmployee;
            var enrollments = await _benefitService.GetEnrollmentsAsync(_companyId, employee.Id);
            if (!ReferenceEquals(employee, SelectedEmployee))
            {
                return;
            }

            Enrollments.Clear();
            foreach (var enrollment in enrollments)
            {
                Enrollments.Add(enrollment);
            }

            // Assigning the first enrollment fires the setter's recalculation only when the value
            // changes. The explicit await then guarantees a refresh even when it does not, for
            // example when both values are null.
            SelectedEnrollment = Enrollments.FirstOrDefault();
            await RecalculateEstimateAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load benefits: " + ex.Message;
        }
    }

    private async Task EnrollAsync()
    {
        if (SelectedEmployee is null || SelectedPlan is null)
        {
            return;
        }

        // A new enrollment gets a fresh id, today's date and Active status. It is not checked
        // against the employee's existing enrollments for the same plan.
        var enrollment = new EmployeeBenefitEnrollment
        {
            EnrollmentId = Guid.NewGuid(),
            EmployeeId = SelectedEmployee.Id,
            BenefitPlanId = SelectedPlan.BenefitPlanId,
            EffectiveDate = DateTime.Today,
            Status = EnrollmentStatus.Active
        };

        await _benefitService.SaveEnrollmentAsync(_companyId, enrollment);
        StatusMessage = $"Enrolled {SelectedEmployee.FullName} in {SelectedPlan.Name}.";
        // Reloading replaces the list and resets the selection to the first enrollment.
        await LoadEmployeeEnrollmentsAsync();
    }

    private async Task SaveEnrollmentAsync()
    {
        if (SelectedEnrollment is null)
        {
            return;
        }

        await _benefitService.SaveEnrollmentAsync(_companyId, SelectedEnrollment);
        StatusMessage = "Enrollment updated.";
        // After saving, the selection returns to the first enrollment, even if a different one was
        // edited.
        await LoadEmployeeEnrollmentsAsync();
    }

    private async Task DeleteEnrollmentAsync()
    {
        if (SelectedEnrollment is null)
        {
            return;
        }

        await _benefitService.DeleteEnrollmentAsync(_companyId, SelectedEnrollment.EnrollmentId);
        StatusMessage = "Enrollment deleted.";
        await LoadEmployeeEnrollmentsAsync();
    }

    private async Task RecalculateEstimateAsync()
    {
        try
        {
            if (SelectedEmployee is null)
            {
                EstimatePerPay = 0m;
                EstimateYtd = 0m;
                EstimateEmployerPerPay = 0m;
                return;
            }

            // Pay per period: Salary uses SalaryAmount. Hybrid adds the rate times 80 to the
            // salary. Any other type uses the rate times 80 alone. The rate is HourlyRate when
            // positive, otherwise PayRate. For example, hourly 25 gives 2000, and Hybrid with
            // salary 1500 at rate 20 gives 3100.
            var estimatedCurrentPay = SelectedEmployee.PayType switch
            {
                PayType.Salary => SelectedEmployee.SalaryAmount,
                PayType.Hybrid => SelectedEmployee.SalaryAmount + ((SelectedEmployee.HourlyRate > 0 ? SelectedEmployee.HourlyRate : SelectedEmployee.PayRate) * 80m),
                _ => (SelectedEmployee.HourlyRate > 0 ? SelectedEmployee.HourlyRate : SelectedEmployee.PayRate) * 80m
            };

            var estimate = await _benefitService.CalculateForEmployeeAsync(_companyId, SelectedEmployee.Id, estimatedCurrentPay, DateTime.Today);
            EstimatePerPay = estimate.TotalEmployeeDeductions;
            // The year-to-date figure is the sum of the employee-side YTD amounts across every
            // returned line.
            EstimateYtd = estimate.Lines.Sum(x => x.YtdEmployeeAmount);
            EstimateEmployerPerPay = estimate.TotalEmployerContributions;

            // A line counts as near its limit only when RemainingLimit is above 0 and at most 500.
            // For example, 300 is flagged, while 0 and 600 are not.
            var nearLimit = estimate.Lines.Where(x => x.RemainingLimit > 0m && x.RemainingLimit <= 500m).ToList();
            // When nothing is near a limit, the existing StatusMessage, such as an enrollment
            // confirmation, is left unchanged.
            if (nearLimit.Count > 0)
            {
                StatusMessage = "Limit watch: " + string.Join(", ", nearLimit.Select(x => $"{x.PlanName} ({x.RemainingLimit:C} left)"));
            }
        }
        catch (Exception ex)
        {
            StatusMessage = "Could not load benefits: " + ex.Message;
        }
    }
}

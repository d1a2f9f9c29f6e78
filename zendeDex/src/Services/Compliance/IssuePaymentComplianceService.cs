using System.Linq;
using System.Text.Json;
using zendeDex.Models;
using zendeDex.Models.Provider;
using zendeDex.Services.Payroll;
using zendeDex.Services.Provider;

namespace zendeDex.Services.Compliance;

internal sealed class PaymentHistorySnapshot
{
    public PaymentJurisdictionType JurisdictionType { get; set; }
    public PaymentScheduleStatus Status { get; set; }
    public string RawResponse { get; set; }
    public DateTime Timestamp { get; set; }
}

/// <summary>
/// IsReady is true only when no alert in Alerts is Blocking.
/// </summary>
public sealed class EmployeeComplianceEvaluation
{
    public Guid EmployeeId { get; init; }
    public IReadOnlyList<ProviderComplianceAlert> Alerts { get; init; } = Array.Empty<ProviderComplianceAlert>();
    public bool IsReady { get; init; }
}

public sealed class EmployeeComplianceService
{
    private readonly ICompanyService _companyService;
    private readonly IEmployeeService _employeeService;
    private readonly IPayrollReadinessService _readinessService;
    private readonly IProviderPlatformRepository _repository;

    public EmployeeComplianceService(
        ICompanyService companyService,
        IEmployeeService employeeService,
        IPayrollReadinessService readinessService,
        IProviderPlatformRepository repository)
    {
        _companyService = companyService;
        _employeeService = employeeService;
        _readinessService = readinessService;
        _repository = repository;
    }

    /// <summary>
    /// The I-9 counts as complete only with both section dates and at least one document title.
    /// </summary>
    public async Task<EmployeeI9Record> SaveI9Async(
        Guid companyId,
        Guid employeeId,
        DateTime? section1CompletedOn,
        DateTime? section2CompletedOn,
        IReadOnlyList<string> documentTitles,
        string storagePath,
        CancellationToken cancellationToken = default)
    {
        // A new Id is generated on every call.
        var record = new EmployeeI9Record
        {
            Id = Guid.NewGuid(),
            EmployeeId = employeeId,
            Section1CompletedOn = section1CompletedOn,
            Section2CompletedOn = section2CompletedOn,
            DocumentListJson = JsonSerializer.Serialize(documentTitles),
            StoragePath = storagePath,
            IsComplete = section1CompletedOn.HasValue && section2CompletedOn.HasValue && documentTitles.Count > 0,
            UpdatedAtUtc = DateTime.UtcNow
        };

        await _repository.SaveEmployeeI9Async(companyId, record, cancellationToken);
        return record;
    }

    /// <summary>
    /// A missing employee throws, but a missing company is passed on as null. Every alert built
    /// here gets a fresh Id and is saved before the result is returned.
    /// </summary>
    public async Task<EmployeeComplianceEvaluation> EvaluateAsync(Guid companyId, Guid employeeId, CancellationToken cancellationToken = default)
    {
        var employee = await _employeeService.GetByIdAsync(companyId, employeeId, cancellationToken)
            ?? throw new InvalidOperationException("Employee not found.");
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken);
        var taxSetup = await _employeeService.GetTaxSetupAsync(companyId, employeeId, cancellationToken);
        var alerts = new List<ProviderComplianceAlert>();

        var readiness = _readinessService.Evaluate(employee, taxSetup);
        // Readiness items in the Missing state block; any other state that is not Completed only
        // warns.
        foreach (var issue in readiness.Where(x => x.State != ReadinessState.Completed))
        {
            alerts.Add(new ProviderComplianceAlert
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EmployeeId = employeeId,
                Category = "PayrollReadiness",
                Code = issue.Type.ToString(),
                Message = issue.Message,
                Severity = issue.State == ReadinessState.Missing ? ProviderComplianceSeverity.Blocking : ProviderComplianceSeverity.Warning,
                CreatedAtUtc = DateTime.UtcNow
            });
        }

        EvaluateW4(taxSetup, companyId, employeeId, alerts);
        EvaluateStateWithholding(employee, company, taxSetup, companyId, employeeId, alerts);

        var i9 = await _repository.GetEmployeeI9Async(companyId, employeeId, cancellationToken);
        // Having no I-9 record and having an incomplete one raise the same blocking alert.
        if (i9 is null || !i9.IsComplete)
        {
            alerts.Add(new ProviderComplianceAlert
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EmployeeId = employeeId,
                Category = "I9",
                Code = "I9_INCOMPLETE",
                Message = "Form I-9 is incomplete.",
                Severity = ProviderComplianceSeverity.Blocking,
                CreatedAtUtc = DateTime.UtcNow
            });
        }

        // Alerts are saved one at a time, so a failing save leaves the earlier ones stored and
        // returns no result.
        foreach (var alert in alerts)
            await _repository.SaveComplianceAlertAsync(companyId, alert, cancellationToken);

        return new EmployeeComplianceEvaluation
        {
            EmployeeId = employeeId,
            Alerts = alerts,
            IsReady = !alerts.Any(x => x.Severity == ProviderComplianceSeverity.Blocking)
        };
    }

    /// <summary>
    /// Without a tax setup, only the blocking W4_MISSING alert is added, and the other W-4 checks
    /// are skipped.
    /// </summary>
    private static void EvaluateW4(EmployeeTaxSetup? taxSetup, Guid companyId, Guid employeeId, List<ProviderComplianceAlert> alerts)
    {
        if (taxSetup is null)
        {
            alerts.Add(new ProviderComplianceAlert
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EmployeeId = employeeId,
                Category = "W4",
                Code = "W4_MISSING",
                Message = "Federal W-4 is not on file.",
                Severity = ProviderComplianceSeverity.Blocking,
                CreatedAtUtc = DateTime.UtcNow
            });
            return;
        }

        // An exempt employee raises no alert here even without a W-4 marked on file.
        if (!taxSetup.W4OnFile && !taxSetup.Exempt)
        {
            alerts.Add(new ProviderComplianceAlert
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EmployeeId = employeeId,
                Category = "W4",
                Code = "W4_NOT_ON_FILE",
                Message = "Signed W-4 document is not marked on file.",
                Severity = ProviderComplianceSeverity.Warning,
                CreatedAtUtc = DateTime.UtcNow
            });
        }

        // The version match is exact and case-sensitive. The alert needs the multiple-jobs box
        // checked and all three amounts at zero or below.
        if (taxSetup.FederalW4Version == "2020OrLater"
            && taxSetup.MultipleJobsCheckbox
            && taxSetup.DependentsAmount <= 0
            && taxSetup.OtherIncome <= 0
            && taxSetup.Deductions <= 0)
        {
            alerts.Add(new ProviderComplianceAlert
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EmployeeId = employeeId,
                Category = "W4",
                Code = "W4_STEP2_INCOMPLETE",
                Message = "W-4 Step 2 checked but no Step 3/4 amounts provided.",
                Severity = ProviderComplianceSeverity.Warning,
                CreatedAtUtc = DateTime.UtcNow
            });
        }
    }

    /// <summary>
    /// If no work state can be resolved, this method adds no alert.
    /// </summary>
    private static void EvaluateStateWithholding(
        Employee employee,
        Company? company,
        EmployeeTaxSetup? taxSetup,
        Guid companyId,
        Guid employeeId,
        List<ProviderComplianceAlert> alerts)
    {
        var workState = zendeDex.Services.Payroll.WorkStateResolver.ResolveWorkStateCode(employee, company);
        if (string.IsNullOrWhiteSpace(workState))
            return;
        // An unsupported state gets a warning whose code carries the state, such as
        // STATE_UNSUPPORTED_TX, and the status check is skipped.
        if (!StateComplianceCatalog.PayrollWithholdingStateCodes.Contains(workState, StringComparer.OrdinalIgnoreCase))
        {
            alerts.Add(new ProviderComplianceAlert
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EmployeeId = employeeId,
                Category = "StateWH",
                Code = $"STATE_UNSUPPORTED_{workState}",
                Message = $"State withholding form logic is not supported for {workState} in Tier A.",
                Severity = ProviderComplianceSeverity.Warning,
                CreatedAtUtc = DateTime.UtcNow
            });
            return;
        }

        // A null tax setup adds nothing here, because EvaluateW4 has already blocked on it.
        if (taxSetup is not null && string.IsNullOrWhiteSpace(taxSetup.StateTaxStatus))
        {
            alerts.Add(new ProviderComplianceAlert
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                EmployeeId = employeeId,
                Category = "StateWH",
                Code = "STATE_WH_STATUS_MISSING",
                Message = $"{workState} withholding status is missing.",
                Severity = ProviderComplianceSeverity.Blocking,
                CreatedAtUtc = DateTime.UtcNow
            });
        }
    }
}

public sealed class EmployerComplianceEvaluation
{
    public bool IsReady { get; init; }
    public IReadOnlyList<ProviderComplianceAlert> Alerts { get; init; } = Array.Empty<ProviderComplianceAlert>();
    public IReadOnlyList<EmployerComplianceChecklistItem> Checklist { get; init; } = Array.Empty<EmployerComplianceChecklistItem>();
}

public sealed class EmployerComplianceChecklistItem
{
    public string Code { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
    public bool IsComplete { get; init; }
}

public sealed partial class EmployerComplianceService
{
    private readonly ICompanyService _companyService;
    private readonly IProviderPlatformRepository _repository;

    public EmployerComplianceService(ICompanyService companyService, IProviderPlatformRepository repository)
    {
        _companyService = companyService;
        _repository = repository;
    }

    /// <summary>
    /// A missing company throws. The checklist is built separately from the alerts, so BANK and
    /// 8655 show up only in the checklist.
    /// </summary>
    public async Task<EmployerComplianceEvaluation> EvaluateAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
            ?? throw new InvalidOperationException("Company not found.");

        var alerts = new List<ProviderComplianceAlert>();
        var checklist = BuildChecklist(company);

        if (!ValidateEin(company, out var einMessage))
            alerts.Add(CreateAlert(companyId, "EIN", "MISSING_EIN", einMessage, ProviderComplianceSeverity.Blocking));

        if (!ValidateSuta(company, out var sutaMessage))
            alerts.Add(CreateAlert(companyId, "SUTA", "MISSING_SUTA", sutaMessage, ProviderComplianceSeverity.Warning));

        // An alert fires only for the state equal to company.State. The "NC" default for a blank
        // State and a different SUTA state never raise it. If SUTAState equals State, that state
        // is visited twice and two alerts with the same code are added.
        foreach (var state in ResolveRequiredStates(company))
        {
            if (string.IsNullOrWhiteSpace(company.StateWithholdingAccount)
                && string.Equals(state, company.State, StringComparison.OrdinalIgnoreCase))
            {
                alerts.Add(CreateAlert(companyId, "StateRegistration", $"MISSING_WH_{state}",
                    $"{state} withholding account number is required for provider filing.",
                    ProviderComplianceSeverity.Blocking));
            }
        }

        foreach (var alert in alerts)
            await _repository.SaveComplianceAlertAsync(companyId, alert, cancellationToken);

        return new EmployerComplianceEvaluation
        {
            IsReady = alerts.All(x => x.Severity != ProviderComplianceSeverity.Blocking),
            Alerts = alerts,
            Checklist = checklist
        };
    }

    public static bool ValidateEin(Company company, out string message)
    {
        // The ?? operator falls back only on null, so an empty FederalEIN is used as it is and
        // fails even when EIN holds nine digits.
        var ein = DigitsOnly(company.FederalEIN ?? company.EIN);
        if (ein.Length != 9)
        {
            message = "Federal EIN must be 9 digits.";
            return false;
        }

        message = string.Empty;
        return true;
    }

    public static bool ValidateSuta(Company company, out string message)
    {
        // The account is checked before the state, so when both are missing only the account
        // message is returned.
        if (string.IsNullOrWhiteSpace(company.SUTAAccount))
        {
            message = "SUTA account number is missing.";
            return false;
        }

        if (string.IsNullOrWhiteSpace(company.SUTAState))
        {
            message = "SUTA state is missing.";
            return false;
        }

        message = string.Empty;
        return true;
    }

    /// <summary>
    /// Items come in a fixed order: EIN, BANK, SUTA, STATE_WH, 8655. The 8655 item is complete only
    /// when its status is Approved.
    /// </summary>
    private static IReadOnlyList<EmployerComplianceChecklistItem> BuildChecklist(Company company) =>
    [
        new() { Code = "EIN", Label = "Federal EIN on file", IsComplete = ValidateEin(company, out _) },
        new() { Code = "BANK", Label = "Employer bank account configured", IsComplete = !string.IsNullOrWhiteSpace(company.AccountNumberEncrypted) },
        new() { Code = "SUTA", Label = "SUTA account registered", IsComplete = ValidateSuta(company, out _) },
        new() { Code = "STATE_WH", Label = "State withholding account", IsComplete = !string.IsNullOrWhiteSpace(company.StateWithholdingAccount) },
        new() { Code = "8655", Label = "Form 8655 reporting agent authorization", IsComplete = company.Form8655Status == Form8655AuthorizationStatus.Approved }
    ];

    /// <summary>
    /// Always yields at least one state, upper-cased, with "NC" used when State is blank. A SUTA
    /// state is yielded second, even when it repeats the first.
    /// </summary>
    private static IEnumerable<string> ResolveRequiredStates(Company company)
    {
        yield return string.IsNullOrWhiteSpace(company.State) ? "NC" : company.State.ToUpperInvariant();
        if (!string.IsNullOrWhiteSpace(company.SUTAState))
            yield return company.SUTAState.ToUpperInvariant();
    }

    /// <summary>
    /// EmployeeId is left unset, because these alerts are company-level.
    /// </summary>
    private static ProviderComplianceAlert CreateAlert(
        Guid companyId,
        string category,
        string code,
        string message,
        ProviderComplianceSeverity severity) =>
        new()
        {
            Id = Guid.NewGuid(),
            CompanyId = companyId,
            Category = category,
            Code = code,
            Message = message,
            Severity = severity,
            CreatedAtUtc = DateTime.UtcNow
        };
}

/// <summary>
/// When the gate fails early, only IsPass, Errors and Warnings are set, and the totals stay at
/// zero.
/// </summary>
public sealed class FilingReconciliationGateResult
{
    public bool IsPass { get; init; }
    public decimal DeclaredFederal { get; init; }
    public decimal ReplayFederal { get; init; }
    public decimal DeclaredState { get; init; }
    public decimal ReplayState { get; init; }
    public int SnapshotCount { get; init; }
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
}

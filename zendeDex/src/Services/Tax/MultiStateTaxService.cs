/*
 * Decides whether a company's active employees can be handled by home-state payroll or need a
 * multi-state provider. EvaluateCompanyAsync loads the company and its employees and resolves each
 * active employee's work state. It records a jurisdiction assignment per employee and warns on any
 * state without supported withholding. From the distinct states and the options flag, it then
 * decides whether to recommend Symmetry.
 */
using zendeDex.Models;
using zendeDex.Models.Provider;
using zendeDex.Services.Compliance;
using zendeDex.Services.Payroll;

namespace zendeDex.Services.Tax;

public sealed class EmployeeJurisdictionAssignment
{
    public Guid EmployeeId { get; init; }
    public string WorkStateCode { get; init; } = string.Empty;
    public string? LocalJurisdictionCode { get; init; }
    public bool IsMultiState { get; init; }
}

public sealed class MultiStateTaxEvaluation
{
    public IReadOnlyList<EmployeeJurisdictionAssignment> Assignments { get; init; } = Array.Empty<EmployeeJurisdictionAssignment>();
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
    public bool SymmetryRecommended { get; init; }
}

public sealed class MultiStateTaxService
{
    private readonly ICompanyService _companyService;
    private readonly IEmployeeService _employeeService;
    private readonly ProviderPlatformOptions _options;

    public MultiStateTaxService(
        ICompanyService companyService,
        IEmployeeService employeeService,
        ProviderPlatformOptions? options = null)
    {
        _companyService = companyService;
        _employeeService = employeeService;
        // Null options fall back to a default instance, so _options is never null afterwards.
        _options = options ?? new ProviderPlatformOptions();
    }

    public async Task<MultiStateTaxEvaluation> EvaluateCompanyAsync(Guid companyId, CancellationToken cancellationToken = default)
    {
        // Throws InvalidOperationException when the company is missing; a company with no active
        // employees yields empty assignments and no states, so only the option flag can recommend
        // Symmetry.
        var company = await _companyService.GetByIdAsync(companyId, cancellationToken)
                      ?? throw new InvalidOperationException("Company not found.");
        var employees = await _employeeService.GetAllAsync(companyId, cancellationToken);

        var assignments = new List<EmployeeJurisdictionAssignment>();
        var warnings = new List<string>();
        var distinctStates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var employee in employees.Where(static e => e.IsActive))
        {
            // Falls back from the resolved work state to the company state and then to "NC", so
            // workState is never null.
            var workState = WorkStateResolver.ResolveWorkStateCode(employee, company) ?? company.State ?? "NC";
            distinctStates.Add(workState);
            // IsMultiState compares case-insensitively with the company state, so it is also true
            // when that state is null: with company State null and no resolved state, workState is
            // "NC" and IsMultiState is true.
            assignments.Add(new EmployeeJurisdictionAssignment
            {
                EmployeeId = employee.Id,
                WorkStateCode = workState,
                LocalJurisdictionCode = employee.LocalTaxJurisdictionCode ?? company.LocalTaxJurisdictionCode,
                IsMultiState = !string.Equals(workState, company.State, StringComparison.OrdinalIgnoreCase)
            });

            if (!StateComplianceCatalog.SupportsPayrollWithholding(workState))
            {
                warnings.Add($"Employee {employee.FullName}: work state {workState} requires Tier B (Symmetry) or partner payroll.");
            }
        }

        // Recommended when more than one state appears, when any state lacks withholding support,
        // or when the option is already on; for example, employees in NC and VA give a count of 2.
        // The set ignores case, so "va" and "VA" count once.
        var recommendsSymmetry = distinctStates.Count > 1 ||
                                 distinctStates.Any(static s => !StateComplianceCatalog.SupportsPayrollWithholding(s)) ||
                                 _options.SymmetryMultiStateEnabled;

        // The enable prompt appears only when the states alone drove the recommendation, because
        // an enabled option both triggers the recommendation and suppresses the prompt.
        if (recommendsSymmetry && !_options.SymmetryMultiStateEnabled)
        {
            warnings.Add("Enable Symmetry API or Gusto Embedded for full multi-state SUTA/withholding automation.");
        }

        return new MultiStateTaxEvaluation
        {
            Assignments = assignments,
            Warnings = warnings,
            SymmetryRecommended = recommendsSymmetry
        };
    }

    /// <summary>
    /// Returns a fixed list of 23 codes that does not depend on any company.
    /// </summary>
    public IReadOnlyList<string> GetSupportedExpansionStates() =>
        ["AL", "AR", "DC", "FL", "IA", "IL", "IN", "KS", "KY", "LA", "MD", "MI", "MO", "MS", "NE", "OH", "OK", "PA", "TN", "TX", "VA", "WI", "WV"];
}

using zendeDex.Models.Provider;
using zendeDex.Services.Compliance;
using zendeDex.Services.Provider;

namespace zendeDex.Modules.ProviderCompliance;

/// <summary>
/// Provider-first compliance evaluation and alert queue access. Payroll, filing, TTS, ACH, and
/// remittance features must call these services or <see cref="IProviderPlatformRepository"/>
/// instead of reimplementing readiness rules.
/// </summary>
public sealed class ProviderComplianceModule
{
    /// <summary>Employer onboarding and BOI readiness evaluation.</summary>
    public EmployerComplianceService EmployerCompliance { get; }

    /// <summary>Employee onboarding and payroll readiness evaluation.</summary>
    public EmployeeComplianceService EmployeeCompliance { get; }

    /// <summary>
    /// Stores both evaluators; employer evaluation goes through the wrapper method below, employee
    /// evaluation is read straight from the property.
    /// </summary>
    public ProviderComplianceModule(
        EmployerComplianceService employerCompliance,
        EmployeeComplianceService employeeCompliance)
    {
        EmployerCompliance = employerCompliance;
        EmployeeCompliance = employeeCompliance;
    }

    /// <summary>Evaluates employer compliance for BOI prerequisites before banking readiness.</summary>
    public Task<EmployerComplianceEvaluation> EvaluateEmployerAsync(Guid companyId, CancellationToken cancellationToken = default) =>
        EmployerCompliance.EvaluateAsync(companyId, cancellationToken);

    /// <summary>Lists persisted open compliance alerts for a company.</summary>
    public Task<IReadOnlyList<ProviderComplianceAlert>> ListOpenAlertsAsync(
        Guid companyId,
        IProviderPlatformRepository repository,
        CancellationToken cancellationToken = default) =>
        repository.ListOpenComplianceAlertsAsync(companyId, cancellationToken);
}

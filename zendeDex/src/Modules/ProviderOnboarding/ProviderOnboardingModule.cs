using zendeDex.Modules.ProviderCompliance;
using zendeDex.Services.Compliance;

namespace zendeDex.Modules.ProviderOnboarding;

/// <summary>
/// Provider-first employer and employee onboarding evaluation. Delegates to compliance services
/// without requiring legacy monolithic UI shells.
/// </summary>
public sealed class ProviderOnboardingModule
{
    /// <summary>Compliance evaluator used during employer and employee onboarding flows.</summary>
    public ProviderComplianceModule Compliance { get; }

    /// <summary>
    /// Onboarding checks delegate wholly to this compliance module, so readiness rules live in one
    /// place.
    /// </summary>
    public ProviderOnboardingModule(ProviderComplianceModule compliance)
    {
        Compliance = compliance;
    }

    /// <summary>Evaluates employer completeness before payroll or filing operations.</summary>
    public Task<EmployerComplianceEvaluation> RunEmployerOnboardingCheckAsync(
        Guid companyId,
        CancellationToken cancellationToken = default)
    {
        // Same evaluation as calling the compliance module directly; no extra onboarding-only
        // checks are applied.
        return Compliance.EvaluateEmployerAsync(companyId, cancellationToken);
    }

    /// <summary>Evaluates employee onboarding completeness for payroll readiness.</summary>
    public Task<EmployeeComplianceEvaluation> RunEmployeeOnboardingCheckAsync(
        Guid companyId,
        Guid employeeId,
        CancellationToken cancellationToken = default)
    {
        // Goes straight to the employee compliance service, as the compliance module has no
        // employee wrapper.
        return Compliance.EmployeeCompliance.EvaluateAsync(companyId, employeeId, cancellationToken);
    }
}

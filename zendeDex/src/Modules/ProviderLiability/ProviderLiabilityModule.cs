using zendeDex.Services.Audit;
using zendeDex.Services.Liability;
using zendeDex.Services.Tax;

namespace zendeDex.Modules.ProviderLiability;

/// <summary>
/// Provider-first liability and deposit readiness.
/// </summary>
public sealed class ProviderLiabilityModule
{
    /// <summary>Records liability payments and payroll remittance lines.</summary>
    public LiabilityPaymentService LiabilityPayment { get; }

    /// <summary>Writes provider audit events for liability posture changes.</summary>
    public ProviderAuditService Audit { get; }

    /// <summary>Resolves nexus and state withholding obligations for liability planning.</summary>
    public MultiStateTaxService MultiStateTax { get; }

    /// <summary>
    /// Holds references only; the audit service is the one shared with filing and money movement.
    /// </summary>
    public ProviderLiabilityModule(
        LiabilityPaymentService liabilityPayment,
        ProviderAuditService audit,
        MultiStateTaxService multiStateTax)
    {
        LiabilityPayment = liabilityPayment;
        Audit = audit;
        MultiStateTax = multiStateTax;
    }
}

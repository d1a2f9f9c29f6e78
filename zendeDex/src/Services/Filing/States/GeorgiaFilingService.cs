/*
 * Georgia adapter that plugs generic "GA" filing and payment services into the shared base. The
 * base does all submitting, persisting and auditing, and only the state code is specific here.
 */
using zendeDex.Services.Audit;
using zendeDex.Services.Provider;
using zendeDex.Services.StateFiling;
using zendeDex.Services.StateTax;

namespace zendeDex.Services.Filing.States;

public sealed class GeorgiaFilingService : StateProviderFilingServiceBase
{
    public GeorgiaFilingService(IProviderPlatformRepository repository, ProviderAuditService auditService)
        : base(new GenericStateFilingService("GA"), new GenericStateTaxPaymentService("GA"), repository, auditService)
    {
    }

    public override string StateCode => "GA";
}

/*
 * Specializes StateProviderFilingServiceBase for South Carolina by giving it the ScDor filing and
 * payment services and the state code SC. Any behavior beyond these is inherited unchanged from
 * the base class.
 */
using zendeDex.Services.Audit;
using zendeDex.Services.Provider;
using zendeDex.Services.StateFiling;
using zendeDex.Services.StateTax;

namespace zendeDex.Services.Filing.States;

public sealed class SouthCarolinaFilingService : StateProviderFilingServiceBase
{
    /// <summary>
    /// Only the filing and payment service types are specific to this state; the repository and
    /// audit service types match the North Carolina service.
    /// </summary>
    public SouthCarolinaFilingService(
        ScDorFilingService filingService,
        ScDorPaymentService paymentService,
        IProviderPlatformRepository repository,
        ProviderAuditService auditService)
        : base(filingService, paymentService, repository, auditService)
    {
    }

    public override string StateCode => "SC";
}

/*
 * Specializes StateProviderFilingServiceBase for North Carolina by giving it the NcDor filing and
 * payment services and the state code NC. Any behavior beyond these is inherited unchanged from
 * the base class.
 */
using zendeDex.Services.Audit;
using zendeDex.Services.Provider;
using zendeDex.Services.StateFiling;
using zendeDex.Services.StateTax;

namespace zendeDex.Services.Filing.States;

public sealed class NorthCarolinaFilingService : StateProviderFilingServiceBase
{
    /// <summary>
    /// Only the filing and payment service types are specific to this state; the repository and
    /// audit service types match the South Carolina service.
    /// </summary>
    public NorthCarolinaFilingService(
        NcDorFilingService filingService,
        NcDorPaymentService paymentService,
        IProviderPlatformRepository repository,
        ProviderAuditService auditService)
        : base(filingService, paymentService, repository, auditService)
    {
    }

    public override string StateCode => "NC";
}

/*
 * Declares one state's tax payment portal, which schedules a payment with the given portal
 * credentials.
 */
using zendeDex.Models.StateTax;

namespace zendeDex.Services.StateTax;

public interface IStateTaxPaymentService
{
    string StateCode { get; }
    string PortalName { get; }
    Task<StatePaymentResult> SchedulePaymentAsync(StatePaymentRequest request, StatePortalCredentials credentials);
}

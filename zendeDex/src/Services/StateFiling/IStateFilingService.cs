/*
 * Declares one state's filing portal: its state code, its portal name, and a submit call that
 * takes portal credentials.
 */
using zendeDex.Models.StateFiling;
using zendeDex.Models.StateTax;

namespace zendeDex.Services.StateFiling;

public interface IStateFilingService
{
    string StateCode { get; }
    string PortalName { get; }
    Task<StateFilingResult> SubmitFilingAsync(StateFilingRequest request, StatePortalCredentials credentials);
}

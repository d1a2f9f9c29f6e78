/*
 * Portal invite states: Pending, Active or Disabled, numbered zero to two.
 */
namespace zendeDex.Models.Portal;

public enum PortalInviteStatus
{
    Pending = 0,
    Active = 1,
    Disabled = 2,
}

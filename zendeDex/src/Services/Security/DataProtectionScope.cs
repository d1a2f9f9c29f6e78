/*
 * Two scopes for protecting data: the current user or the local machine.
 */
namespace zendeDex.Services.Security;

public enum DataProtectionScope
{
    CurrentUser,
    LocalMachine
}

/*
 * Enums for the user roles the app knows and the capabilities that can be granted or withheld.
 */
namespace zendeDex.Models.Security;

public enum AppUserRole
{
    Owner,
    Admin,
    Manager,
    Accountant,
    Staff,
    Reviewer,
    Client,
    Unknown
}

public enum AppCapability
{
    AskAiAssistant,
    ManagementOperations,
    ClientConsoleBulkActions,
    CompanySwitch,
    ReadOnlyWorkspace
}

/*
 * Bulk actions and user roles for the client console, each member given an explicit integer value.
 */
namespace zendeDex.Models.Accountant;

public enum ClientConsoleBulkActionType
{
    RunPayroll = 0,
    File941 = 1,
    FileW2W3 = 2,
    File1099 = 3,
    SendReminders = 4,
    ApprovePayments = 5,
}

public enum ClientConsoleRole
{
    Owner = 0,
    Admin = 1,
    Manager = 2,
    Accountant = 3,
    Staff = 4,
    Reviewer = 5,
    Client = 6,
}

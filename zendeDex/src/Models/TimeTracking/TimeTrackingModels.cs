/*
 * Enums for a time entry's kind of hours and its approval state.
 */
namespace zendeDex.Models.TimeTracking;

public enum TimeEntryType
{
    Work,
    PTO,
    Sick,
    Holiday
}

public enum TimeEntryStatus
{
    Pending,
    Approved,
    Rejected
}

/*
 * Enums that tag reminder alerts by severity, by federal or state jurisdiction, and by the event
 * that raised them.
 */
namespace zendeDex.Models.Reminders;

public enum ReminderSeverity
{
    Info,
    Warning,
    Critical
}

public enum ReminderJurisdictionType
{
    Federal,
    State
}

public enum ReminderTriggerType
{
    UpcomingDueDate,
    Overdue,
    NextDayRule,
    FilingDue,
    PaymentFailed
}

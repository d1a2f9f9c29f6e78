/*
 * Kinds of event recorded on a timeline, from snapshots and rollbacks to payroll, filing and data
 * changes.
 */
namespace zendeDex.Models.Timeline;

public enum TimelineEventType
{
    Snapshot,
    Rollback,
    PayrollRun,
    Filing,
    Correction,
    EmployeeChange,
    SettingChange,
    BenefitChange,
    GarnishmentChange,
    DirectDepositChange,
    Backup,
    Restore,
    Sync,
    DRM
}

/*
 * Backup scope, schedule frequency, trigger event and destination type, with every member's value
 * set explicitly.
 */
namespace zendeDex.Models.Backup;

public enum BackupEnvironmentScope
{
    CompanyOnly = 0,
    FullEnvironment = 1,
}

public enum BackupScheduleFrequency
{
    Daily = 0,
    Weekly = 1,
}

public enum BackupTrigger
{
    Scheduled = 0,
    BeforePayrollRun = 1,
    BeforeYearEndRun = 2,
    BeforeUpdates = 3,
}

public enum BackupType
{
    Local = 0,
    Cloud = 1,
}

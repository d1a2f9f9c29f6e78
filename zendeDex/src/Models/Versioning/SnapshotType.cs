/*
 * Scope of a versioning snapshot, from the full dataset down to one area.
 */
namespace zendeDex.Models.Versioning;

public enum SnapshotType
{
    Full,
    Company,
    Employees,
    PayrollBatch,
    Settings
}

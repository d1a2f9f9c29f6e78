/*
 * Enums for record locks: what they cover, and whether each is active, expired or released.
 */
namespace zendeDex.Models.Sync;

public enum RecordLockType
{
    Record,
    Field
}

public enum RecordLockStatus
{
    Active,
    Expired,
    Released
}

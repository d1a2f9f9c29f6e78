/*
 * Enums for the outcome of a state filing and the state return it covers.
 */
namespace zendeDex.Models.StateFiling;

public enum StateFilingStatus
{
    Submitted,
    Accepted,
    Rejected
}

public enum StateFilingType
{
    GenericWithholding,
    NC5,
    NC3,
    SCWH,
    VAWH
}

/*
 * Tax deposit schedule types, and whether a deposit is federal or state.
 */
namespace zendeDex.Models.Deposits;

public enum DepositFrequencyType
{
    Monthly = 0,
    Semiweekly = 1,
    Quarterly = 2,
    Annual = 3,
    NextDay = 4,
    Custom = 5,
}

public enum DepositJurisdictionType
{
    Federal = 0,
    State = 1,
}

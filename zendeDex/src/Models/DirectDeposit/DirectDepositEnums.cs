/*
 * Direct deposit allocation kinds, account types, prenote states and account status.
 * DirectDepositStatus has only Active.
 */
namespace zendeDex.Models.DirectDeposit;

public enum DepositAllocationType
{
    FixedAmount = 0,
    Percentage = 1,
    Remainder = 2,
}

public enum DirectDepositAccountType
{
    Checking = 0,
    Savings = 1,
}

public enum PrenoteStatus
{
    Pending = 0,
    Sent = 1,
    Approved = 2,
    NotSent = 3,
}

public enum DirectDepositStatus
{
    Active = 0,
}

/*
 * Payroll liability kinds, their payment statuses, federal or state jurisdiction, and date range
 * presets from this month to this year, plus Custom.
 */
namespace zendeDex.Models.Liabilities;

public enum LiabilityDateRangePreset
{
    ThisMonth = 0,
    ThisQuarter = 1,
    ThisYear = 2,
    Custom = 3,
}

public enum LiabilityJurisdictionType
{
    Federal = 0,
    State = 1,
}

public enum PayrollLiabilityStatus
{
    Upcoming = 0,
    Due = 1,
    Overdue = 2,
    Paid = 3,
    PartiallyPaid = 4,
}

public enum PayrollLiabilityType
{
    Form941Deposit = 0,
    Form941Quarterly = 1,
    Form940Annual = 2,
    StateWithholding = 3,
    Suta = 4,
}

/*
 * Defines the display items for the payroll change strip and the changes list, plus internal
 * per-period totals. Snapshots are built from a stored paycheck or from draft values, with every
 * date cut to midnight so that Matches compares calendar days only. Aggregate then folds several
 * snapshots for one period into a single total. PayrollHistoryProfile holds per-employee averages
 * in settable properties, unlike the init-only types above.
 */
using zendeDex.Models;

namespace zendeDex.ViewModels.Payroll;

/// <summary>
/// One bar in the Quarterly Payroll Change horizontal strip (draft vs historical pay period).
/// </summary>
public sealed class QuarterlyPayrollChangeBar
{
    public string PeriodLabel { get; init; } = string.Empty;
    public string ValueDisplay { get; init; } = string.Empty;
    public string DeltaDisplay { get; init; } = string.Empty;
    public string DetailTooltip { get; init; } = string.Empty;
    public double BarHeight { get; init; }
    /// <summary>
    /// Colors are hex strings; these defaults stay in effect when the creator leaves the properties
    /// unset.
    /// </summary>
    public string BarFill { get; init; } = "#0EA5A4";
    public string DeltaForeground { get; init; } = "#334155";
}

/// <summary>
/// One row in the Changes to Payroll tallies card. Jump is only enabled for employee-linked rows.
/// </summary>
public sealed class PayrollTopChangeItem
{
    public Guid EmployeeId { get; init; }
    public string EmployeeName { get; init; } = string.Empty;
    public string PeriodDisplay { get; init; } = string.Empty;
    public string DeltaDisplay { get; init; } = string.Empty;
    public decimal DeltaPercent { get; init; }
    public string DeltaForeground { get; init; } = "#334155";
    public bool CanJumpToEmployee { get; init; }
    public string DirectionLabel { get; init; } = string.Empty;
}

/// <summary>
/// Normalized per-period totals used by quarter comparison logic.
/// </summary>
internal sealed class QuarterlyPeriodSnapshot
{
    public DateTime PeriodStart { get; init; }
    public DateTime PeriodEnd { get; init; }
    public DateTime PayDate { get; init; }
    public decimal GrossPay { get; init; }
    public decimal NetPay { get; init; }
    public decimal HoursTotal { get; init; }
    public decimal FederalWithholding { get; init; }
    public decimal StateWithholding { get; init; }
    public decimal LocalWithholding { get; init; }
    public decimal SocialSecurityTax { get; init; }
    public decimal MedicareTax { get; init; }
    public bool IsDraft { get; init; }
    /// <summary>
    /// Worked out on every read, not stored. For example, federal 100 + state 40 + local 0 + Social
    /// Security 62 + Medicare 14.50 gives 216.50.
    /// </summary>
    public decimal TotalTaxWithholding =>
        FederalWithholding
        + StateWithholding
        + LocalWithholding
        + SocialSecurityTax
        + MedicareTax;

    /// <summary>
    /// Compares only the date parts of the three dates and ignores amounts and IsDraft. A draft and
    /// a historical snapshot for the same period and pay date therefore match.
    /// </summary>
    public bool Matches(QuarterlyPeriodSnapshot other) =>
        PeriodStart.Date == other.PeriodStart.Date
        && PeriodEnd.Date == other.PeriodEnd.Date
        && PayDate.Date == other.PayDate.Date;

    /// <summary>
    /// HoursTotal adds regular and overtime hours, so 80 + 5 gives 85. The caller decides IsDraft,
    /// so a stored paycheck can also be marked as a draft.
    /// </summary>
    public static QuarterlyPeriodSnapshot FromPaycheck(Paycheck paycheck, bool isDraft) => new()
    {
        PeriodStart = paycheck.PeriodStart.Date,
        PeriodEnd = paycheck.PeriodEnd.Date,
        PayDate = paycheck.PayDate.Date,
        GrossPay = paycheck.GrossPay,
        NetPay = paycheck.NetPay,
        HoursTotal = paycheck.HoursWorked + paycheck.OvertimeHours,
        FederalWithholding = paycheck.FederalWithholding,
        StateWithholding = paycheck.StateWithholding,
        LocalWithholding = paycheck.LocalWithholding,
        SocialSecurityTax = paycheck.SocialSecurityTax,
        MedicareTax = paycheck.MedicareTax,
        IsDraft = isDraft
    };

    /// <summary>
    /// Always marks the result as a draft. Unlike FromPaycheck, hoursTotal is taken as given, so
    /// the caller must already have added any overtime.
    /// </summary>
    public static QuarterlyPeriodSnapshot FromCurrentDraft(
        DateTime periodStart,
        DateTime periodEnd,
        DateTime payDate,
        decimal grossPay,
        decimal netPay,
        decimal hoursTotal,
        decimal federalWithholding,
        decimal stateWithholding,
        decimal localWithholding,
        decimal socialSecurityTax,
        decimal medicareTax) => new()
        {
            PeriodStart = periodStart.Date,
            PeriodEnd = periodEnd.Date,
            PayDate = payDate.Date,
            GrossPay = grossPay,
            NetPay = netPay,
            HoursTotal = hoursTotal,
            FederalWithholding = federalWithholding,
            StateWithholding = stateWithholding,
            LocalWithholding = localWithholding,
            SocialSecurityTax = socialSecurityTax,
            MedicareTax = medicareTax,
            IsDraft = true
        };

    /// <summary>
    /// Each amount is the sum over all rows, so gross pays of 1000 and 250 give 1250. The list must
    /// not be empty, because indexing row 0 fails on an empty list.
    /// </summary>
    public static QuarterlyPeriodSnapshot Aggregate(
        IReadOnlyList<QuarterlyPeriodSnapshot> rows,
        bool isDraft)
    {
        // The dates come from the first row only; the other rows' dates are not checked against
        // it.
        var first = rows[0];
        return new QuarterlyPeriodSnapshot
        {
            PeriodStart = first.PeriodStart.Date,
            PeriodEnd = first.PeriodEnd.Date,
            PayDate = first.PayDate.Date,
            GrossPay = rows.Sum(x => x.GrossPay),
            NetPay = rows.Sum(x => x.NetPay),
            HoursTotal = rows.Sum(x => x.HoursTotal),
            FederalWithholding = rows.Sum(x => x.FederalWithholding),
            StateWithholding = rows.Sum(x => x.StateWithholding),
            LocalWithholding = rows.Sum(x => x.LocalWithholding),
            SocialSecurityTax = rows.Sum(x => x.SocialSecurityTax),
            MedicareTax = rows.Sum(x => x.MedicareTax),
            IsDraft = isDraft
        };
    }
}

/// <summary>
/// Employee-level history metrics used by draft starter autofill decisions.
/// </summary>
internal sealed class PayrollHistoryProfile
{
    public decimal AverageRegularHours { get; set; }
    public decimal AverageOvertimeHours { get; set; }
    public decimal AverageTipCash { get; set; }
    public decimal AverageTipCheck { get; set; }
}

/*
 * Splits one shift's hours into regular and overtime, applying a fixed 40-hour weekly limit and
 * then optional daily and double-time thresholds from settings. Each step only raises the overtime
 * share, and regular is always recomputed as the remainder.
 */
using zendeDex.Models.TimeTracking;

namespace zendeDex.Services.TimeTracking;

public sealed class OvertimeCalculationService : IOvertimeCalculationService
{
    public OvertimeCalculationResult Calculate(decimal totalHours, decimal weekToDateHours, TimeTrackingSettings settings)
    {
        var regular = Math.Max(0m, totalHours);
        var ot = 0m;

        // Weekly OT > 40h
        var projected = weekToDateHours + totalHours;
        if (projected > 40m)
        {
            // Only the part of this shift past 40 weekly hours counts: 35 prior plus 10 today
            // projects 45, giving 5 overtime hours.
            ot += Math.Min(totalHours, projected - 40m);
            regular = Math.Max(0m, totalHours - ot);
        }

        if (settings.EnableDailyOvertime && totalHours > settings.DailyOvertimeThresholdHours)
        {
            var dailyOt = totalHours - settings.DailyOvertimeThresholdHours;
            // Adds only what weekly overtime didn't cover: 10 hours over an 8-hour threshold gives
            // 2, but after 5 weekly hours it adds 0.
            var residual = Math.Max(0m, dailyOt - ot);
            ot += residual;
            regular = Math.Max(0m, totalHours - ot);
        }

        if (settings.EnableDoubleTime && totalHours > settings.DoubleTimeThresholdHours)
        {
            ot = Math.Max(ot, totalHours - settings.DoubleTimeThresholdHours);
            regular = Math.Max(0m, totalHours - ot);
        }

        return new OvertimeCalculationResult
        {
            RegularHours = decimal.Round(regular, 2),
            OvertimeHours = decimal.Round(ot, 2)
        };
    }
}

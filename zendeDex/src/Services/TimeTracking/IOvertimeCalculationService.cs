using zendeDex.Models.TimeTracking;

namespace zendeDex.Services.TimeTracking;

/// <summary>Pure calculation contract for overtime — easy to unit test.</summary>
public interface IOvertimeCalculationService
{
    /// <summary>
    /// Splits a week's hours into regular vs overtime given the threshold (typically 40).
    /// </summary>
    OvertimeCalculationResult Calculate(
        decimal totalHours,
        decimal weekToDateHours,
        TimeTrackingSettings settings);
}

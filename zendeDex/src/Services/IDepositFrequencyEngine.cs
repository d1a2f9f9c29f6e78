using zendeDex.Models.Deposits;

namespace zendeDex.Services;

/// <summary>
/// Evaluates payroll dates to generate required Federal 941 and State withholding deposit schedules.
/// Handles Semi-Weekly, Monthly, and the Next Day Rule.
/// </summary>
public interface IDepositFrequencyEngine
{
    /// <summary>
    /// Generates the schedule of required Federal Form 941 deposits for the year.
    /// </summary>
    Task<DepositSchedule> GetFederal941DepositScheduleAsync(Guid companyId, int year, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates a dynamic calendar of required State Withholding deposits across all operating states.
    /// </summary>
    Task<List<DepositSchedule>> GetStateDepositSchedulesAsync(Guid companyId, int year, CancellationToken cancellationToken = default);

    /// <summary>
    /// Evaluates if the Next Day Deposit Rule is triggered by a specific payroll date.
    /// </summary>
    Task<bool> IsNextDayDepositRequiredAsync(Guid companyId, DateTime payrollDate, CancellationToken cancellationToken = default);
}

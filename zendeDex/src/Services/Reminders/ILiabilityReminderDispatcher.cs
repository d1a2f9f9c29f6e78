using zendeDex.Models.Onboarding;

namespace zendeDex.Services.Reminders;

/// <summary>
/// Works on the active company, not one passed in.
/// </summary>
public interface ILiabilityReminderDispatcher
{
    /// <summary>Checks for due deadlines for the active company and sends reminders that have not been sent yet.</summary>
    Task<int> DispatchAsync(CancellationToken cancellationToken = default);

    /// <summary>Sends a single test reminder so the user can confirm delivery works.</summary>
    Task<LiabilityReminderResult> SendTestAsync(CancellationToken cancellationToken = default);

    /// <summary>Fires when a dispatch finds the store out of SMS credit.</summary>
    event System.EventHandler<SmsOutOfCreditEventArgs> OutOfCreditDetected;
}

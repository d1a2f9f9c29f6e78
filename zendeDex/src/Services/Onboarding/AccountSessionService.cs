/*
 * Wraps OnboardingStateService to load the saved onboarding state and to end a signed-in session.
 * Ending a session loads the state, clears its sign-in data without keeping device registration,
 * and saves it. It then stops the global heartbeat and releases any active locks. A static helper
 * formats the account name and store id for display.
 */
namespace zendeDex.Services.Onboarding;

/// <summary>
/// End-user account session handling (sign out).
/// </summary>
public sealed class AccountSessionService
{
    private readonly OnboardingStateService _onboardingStateService;

    public AccountSessionService(OnboardingStateService onboardingStateService)
    {
        _onboardingStateService = onboardingStateService;
    }

    public async Task<Models.Onboarding.OnboardingState> LoadAsync(
        CancellationToken cancellationToken = default)
    {
        return await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Clears local session, stops heartbeat, releases payroll locks.</summary>
    public async Task ClearSignedInSessionAsync(CancellationToken cancellationToken = default)
    {
        // The state is saved before the heartbeat stops, so the stored session is already cleared
        // even if lock release later throws.
        var state = await _onboardingStateService.LoadAsync(cancellationToken).ConfigureAwait(false);
        OnboardingProgress.ClearSignedInSession(state, preserveDeviceRegistration: false);
        await _onboardingStateService.SaveAsync(state, cancellationToken).ConfigureAwait(false);

        try
        {
            // App.DeviceHeartbeat may be null, and any exception from Stop is swallowed so lock
            // release still runs.
            App.DeviceHeartbeat?.Stop();
        }
        catch
        {
            // best-effort
        }

        if (App.LockService != null)
        {
            // CancellationToken.None is used so the caller's token cannot stop lock release once
            // the session has already been cleared.
            await App.LockService.ReleaseAllActiveLocksAsync(CancellationToken.None)
                .ConfigureAwait(false);
        }
    }

    public static string BuildAccountSummary(Models.Onboarding.OnboardingState state)
    {
        // Blank or whitespace values become an em dash; e.g. a blank name and store " S1 " give "—
        // · S1".
        var who = string.IsNullOrWhiteSpace(state.AccountFullName) ? "—" : state.AccountFullName.Trim();
        var store = string.IsNullOrWhiteSpace(state.StoreId) ? "—" : state.StoreId.Trim();
        return $"{who} · {store}";
    }
}

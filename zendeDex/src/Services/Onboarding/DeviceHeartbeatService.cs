/*
 * Runs a two-minute DispatcherTimer that sends the stored auth token and device id to the
 * device-management API, and sends once more right away on Start. Each send loads the onboarding
 * state first. A failed response with status revoked or blocked marks the workstation deactivated
 * locally. A 401 carrying token_revoked clears the sign-in while keeping device registration.
 * Either way the timer stops, the state is saved and DeviceNoLongerActive is raised, while a
 * successful response listing new devices raises NewDevicesDetected, both posted through the WPF
 * dispatcher when one exists. Start, Stop and each send share _lock, and Stop cancels the token
 * handed to in-flight requests.
 */
using zendeDex.Models.Onboarding;
using zendeDex.Services.Ui.Compat;
using System.Text.Json;

namespace zendeDex.Services.Onboarding;

/// <summary>
/// Maintains a periodic heartbeat with the device-management API while the
/// app is running. Detects when this device has been deactivated (revoked)
/// remotely and signals the UI to return to the setup flow.
/// </summary>
public sealed class DeviceHeartbeatService
{
    private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromMinutes(2);

    private readonly IOnboardingApiService _apiService;
    private readonly OnboardingStateService _stateService;
    /// <summary>
    /// A non-null timer means the service is running; Start uses it to avoid creating a second
    /// timer.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer? _timer;
    /// <summary>
    /// Created in Start and cancelled in Stop; each send reads its token under _lock, and a null
    /// value makes the send return at once.
    /// </summary>
    private CancellationTokenSource? _cts;
    private readonly object _lock = new();

    public DeviceHeartbeatService(
        IOnboardingApiService apiService,
        OnboardingStateService stateService)
    {
        _apiService = apiService;
        _stateService = stateService;
    }

    public SessionEndReason? LastSessionEndReason { get; private set; }

    public event EventHandler? DeviceNoLongerActive;
    public event EventHandler<NewDevicesDetectedEventArgs>? NewDevicesDetected;

    public void Start()
    {
        lock (_lock)
        {
            if (_timer != null) return;

            _cts = new CancellationTokenSource();
            _timer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = HeartbeatInterval
            };
            // ConfigureAwait(true) keeps the send's continuations on the dispatcher thread that
            // raised Tick.
            _timer.Tick += async (_, _) => await SendHeartbeatSafelyAsync().ConfigureAwait(true);
            _timer.Start();
        }

        // Send an immediate heartbeat so the device is marked active right away.
        _ = SendHeartbeatSafelyAsync();
    }

    public void Stop()
    {
        lock (_lock)
        {
            _timer?.Stop();
            _timer = null;
            // Cancels the token passed to any in-flight request; a resulting
            // OperationCanceledException is swallowed by the send.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
        }
    }

    private async Task SendHeartbeatSafelyAsync()
    {
        CancellationToken token;
        lock (_lock)
        {
            // Null means Stop has run or Start never ran, so no request goes out after shutdown.
            if (_cts == null) return;
            token = _cts.Token;
        }

        try
        {
            var state = await _stateService.LoadAsync().ConfigureAwait(true);
            // Without both an auth token and a device id there is nothing to report, so the tick
            // is skipped silently.
            if (string.IsNullOrWhiteSpace(state.AuthToken) ||
                string.IsNullOrWhiteSpace(state.DeviceId))
            {
                return;
            }

            var response = await _apiService.SendDeviceHeartbeatAsync(
                state.AuthToken,
                state.DeviceId,
                token).ConfigureAwait(true);

            // Only a failed response whose status is revoked or blocked ends the session; other
            // failures are ignored until the next tick.
            if (!response.Success && IsRevokedOrBlocked(response.Status))
            {
                await HandleRevokedDeviceAsync(state).ConfigureAwait(true);
                return;
            }

            // Check if new devices have appeared since the last heartbeat.
            if (response.Success
                && response.NewDevicesSinceLastSeen is { Count: > 0 } newDevices)
            {
                RaiseNewDevicesDetected(newDevices);
            }
        }
        catch (OperationCanceledException)
        {
            // shutting down
        }
        catch (OnboardingApiException ex) when (IsRevokedToken(ex))
        {
            // Server returned 401 with errorCode: token_revoked.
            // This happens when a new login supersedes this session.
            var state = await _stateService.LoadAsync().ConfigureAwait(true);
            // The state is loaded again because the copy loaded in the try block is out of scope
            // in this catch.
            await HandleSessionEndedAsync(state, SessionEndReason.SignedInElsewhere)
                .ConfigureAwait(true);
        }
        catch
        {
            // swallow transient errors; will retry on next tick
        }
    }

    private async Task HandleSessionEndedAsync(
        Models.Onboarding.OnboardingState state,
        SessionEndReason reason)
    {
        // Set before the event is raised, so DeviceNoLongerActive handlers can read why the
        // session ended.
        LastSessionEndReason = reason;
        // Stopping first means no further ticks fire while the state is being rewritten.
        Stop();
        try
        {
            // Deactivation marks the workstation locally; any other reason, here
            // SignedInElsewhere, clears sign-in but keeps the device registration.
            if (reason == SessionEndReason.DeviceDeactivated)
                OnboardingProgress.MarkWorkstationDeactivatedLocally(state);
            else
                OnboardingProgress.ClearSignedInSession(state, preserveDeviceRegistration: true);

            await _stateService.SaveAsync(state).ConfigureAwait(true);
        }
        catch
        {
            // best-effort
        }

        // BeginInvoke queues the event on the UI thread without waiting for handlers; with no WPF
        // application the handlers run synchronously on the current thread.
        var dispatcher = WpfApplication.Current?.Dispatcher;
        if (dispatcher != null)
        {
            dispatcher.BeginInvoke(
                () => DeviceNoLongerActive?.Invoke(this, EventArgs.Empty),
                System.Windows.Threading.DispatcherPriority.Normal);
        }
        else
        {
            DeviceNoLongerActive?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Returns true when the 401 carries the server's token_revoked error code.</summary>
    private static bool IsRevokedToken(OnboardingApiException ex)
    {
        // Only 401 responses qualify; any other status falls through to the generic catch and is
        // retried on the next tick.
        if (ex.StatusCode != System.Net.HttpStatusCode.Unauthorized)
            return false;

        // Fast string check first — covers raw JSON body
        if (ex.ResponseBody.Contains("token_revoked", StringComparison.OrdinalIgnoreCase))
            return true;

        // Structured check: { "errorCode": "token_revoked", "message": "..." }
        try
        {
            // A body that is not JSON makes Parse throw, and the catch below turns that into
            // false.
            using var doc = JsonDocument.Parse(ex.ResponseBody);
            if (doc.RootElement.TryGetProperty("errorCode", out var ec)
                && ec.ValueKind == JsonValueKind.String
                && string.Equals(ec.GetString(), "token_revoked", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        catch
        {
            // non-JSON body — ignore
        }

        return false;
    }

    private async Task HandleRevokedDeviceAsync(Models.Onboarding.OnboardingState state)
    {
        await HandleSessionEndedAsync(state, SessionEndReason.DeviceDeactivated).ConfigureAwait(true);
    }

    private static bool IsRevokedOrBlocked(string? status)
    {
        return string.Equals(status, "revoked", StringComparison.OrdinalIgnoreCase)
            || string.Equals(status, "blocked", StringComparison.OrdinalIgnoreCase);
    }

    private void RaiseNewDevicesDetected(IReadOnlyList<NewDeviceInfo> newDevices)
    {
        // Repeats the caller's Count > 0 check so an empty list never raises the event.
        if (newDevices.Count == 0) return;

        var args = new NewDevicesDetectedEventArgs(newDevices);
        var dispatcher = WpfApplication.Current?.Dispatcher;
        if (dispatcher != null)
        {
            dispatcher.BeginInvoke(
                () => NewDevicesDetected?.Invoke(this, args),
                System.Windows.Threading.DispatcherPriority.Normal);
        }
        else
        {
            NewDevicesDetected?.Invoke(this, args);
        }
    }
}

/// <summary>
/// Carries the new-device list from a heartbeat response to NewDevicesDetected handlers.
/// </summary>
public sealed class NewDevicesDetectedEventArgs : EventArgs
{
    public NewDevicesDetectedEventArgs(IReadOnlyList<NewDeviceInfo> newDevices)
    {
        NewDevices = newDevices;
    }

    public IReadOnlyList<NewDeviceInfo> NewDevices { get; }
}

/*
 * Manages per-company edit locks on records, held on a portal server over HTTP and mirrored in an
 * in-memory map keyed by company, entity, id and field. Acquiring posts to the server, and on a
 * missing URL, failed status, unreadable reply or thrown error grants a local-only five-minute
 * lock instead. One shared SignalR hub connection, guarded by a semaphore, pushes lock events for
 * joined companies that add, replace or drop entries in that same map and raise LockChanged.
 * CanEdit reads only the map, while renew, release and prune keep it in step with the server and
 * with expiry times.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using zendeDex.Models;
using zendeDex.Models.Recovery;
using zendeDex.Models.Sync;
using zendeDex.Services.Recovery;
using Microsoft.AspNetCore.SignalR.Client;

namespace zendeDex.Services.Sync;

public sealed class LockService : ILockService
{
    private readonly ISettingsService _settingsService;
    private readonly IRecoveryLogService _recoveryLogService;
    /// <summary>
    /// A timeout throws while the caller's token is still uncancelled, so in AcquireLockAsync it
    /// lands in the filtered catch and yields an offline lock rather than an exception.
    /// </summary>
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(5) };
    /// <summary>
    /// Keys come from BuildKey and compare ignoring case, so entity names "Employee" and "employee"
    /// map to the same entry; hub events also write other users' locks here.
    /// </summary>
    private readonly ConcurrentDictionary<string, LocalLockSession> _activeLocks = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Lets one caller at a time create, start or join groups on the hub connection.
    /// </summary>
    private readonly SemaphoreSlim _hubGate = new(1, 1);
    /// <summary>
    /// Companies whose hub group the current connection has joined; emptied whenever the connection
    /// is started afresh.
    /// </summary>
    private readonly HashSet<Guid> _joinedCompanies = new();
    private HubConnection? _hubConnection;

    public string DeviceId { get; }
    public string CurrentUserId { get; }
    public event EventHandler<RecordLockChangedEventArgs>? LockChanged;

    public LockService(ISettingsService settingsService, IRecoveryLogService recoveryLogService)
    {
        _settingsService = settingsService;
        _recoveryLogService = recoveryLogService;
        DeviceId = BuildDeviceId();
        CurrentUserId = Environment.UserName;
    }

    /// <summary>
    /// Only an explicit server denial gives Granted false; every other failure except cancellation
    /// ends in a granted offline lock. A cancelled token lets the exception propagate, because both
    /// catch filters exclude it.
    /// </summary>
    public async Task<LockAcquireResult> AcquireLockAsync(
        Guid companyId,
        string entityName,
        string entityId,
        RecordLockType lockType = RecordLockType.Record,
        string? fieldName = null,
        bool requestOverrideIfExpired = false,
        CancellationToken cancellationToken = default)
    {
        // Drops and logs expired entries first, so an old session for the same key cannot linger
        // in the map.
        PruneExpiredLocalLocks();

        var key = BuildKey(companyId, entityName, entityId, fieldName);
        var now = DateTime.UtcNow;
        var settings = await _settingsService.LoadAsync(cancellationToken);
        // Trimming the trailing slash keeps joined paths single-slashed; a base ending in "/"
        // would otherwise produce "//api/lock/acquire".
        var baseUrl = settings.PortalBackupApiBaseUrl?.TrimEnd('/');
        if (string.IsNullOrWhiteSpace(baseUrl))
            return await AcquireOfflineAsync(companyId, entityName, entityId, lockType, fieldName, now, "Portal URL missing in settings.");

        try
        {
            // Joins the company's live lock group before asking for the lock, so events for this
            // company can arrive once it is held. A hub that cannot be set up only costs those
            // events; the lock is still asked of the server below.
            try
            {
                await EnsureHubConnectedAsync(baseUrl, settings.PortalBackupApiKey, companyId, cancellationToken);
            }
            catch when (!cancellationToken.IsCancellationRequested)
            {
            }

            var payload = new AcquireLockRequest
            {
                CompanyId = companyId,
                EntityName = entityName,
                EntityId = entityId,
                LockedByUserId = CurrentUserId,
                LockedByDeviceId = DeviceId,
                LockType = lockType,
                FieldName = fieldName,
                DurationSeconds = 300,
                RequestOverrideIfExpired = requestOverrideIfExpired
            };

            using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/api/lock/acquire")
            {
                Content = JsonContent.Create(payload)
            };
            if (!string.IsNullOrWhiteSpace(settings.PortalBackupApiKey))
                request.Headers.Add("X-Backup-Api-Key", settings.PortalBackupApiKey);

            using var response = await _http.SendAsync(request, cancellationToken);
            // A non-success status is treated as an unreachable server, not as a denial.
            if (!response.IsSuccessStatusCode)
                return await AcquireOfflineAsync(companyId, entityName, entityId, lockType, fieldName, now, $"Lock server unavailable ({(int)response.StatusCode}).");

            var result = await response.Content.ReadFromJsonAsync<AcquireLockResponse>(cancellationToken: cancellationToken);
            if (result is null)
                return await AcquireOfflineAsync(companyId, entityName, entityId, lockType, fieldName, now, "Lock server returned invalid response.");

            // A denial writes nothing to the map and returns the server's Lock as given, which may
            // be null.
            if (!result.Granted || result.Lock is null)
            {
                await _recoveryLogService.WriteAsync(
                    "LockDenied",
                    RecoverySeverity.Warning,
                    $"{entityName}:{entityId} denied for {CurrentUserId} on {DeviceId}. {result.Message}");

                return new LockAcquireResult
                {
                    Granted = false,
                    Lock = result.Lock,
                    Message = result.Message
                };
            }

            // Overwrites any earlier session under this key, including an offline one.
            _activeLocks[key] = new LocalLockSession(companyId, key, result.Lock, IsOfflineMode: false);
            await _recoveryLogService.WriteAsync(
                "LockAcquired",
                RecoverySeverity.Info,
                $"{entityName}:{entityId} acquired by {CurrentUserId} on {DeviceId}.");

            RaiseLockChanged(companyId, entityName, entityId, fieldName, "acquired", result.Lock);
            return new LockAcquireResult
            {
                Granted = true,
                Lock = result.Lock,
                Message = result.Message
            };
        }
        catch when (!cancellationToken.IsCancellationRequested)
        {
            return await AcquireOfflineAsync(companyId, entityName, entityId, lockType, fieldName, now, "Offline safe mode lock.");
        }
    }

    /// <summary>
    /// Returns false, without throwing, on a missing URL, a failed status, a reply with no lock or
    /// any exception. True means the server renewed; it is returned even when no local session had
    /// this lock id.
    /// </summary>
    public async Task<bool> RenewLockAsync(Guid companyId, Guid lockId, CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken);
        var baseUrl = settings.PortalBackupApiBaseUrl?.TrimEnd('/');
        if (string.IsNullOrWhiteSpace(baseUrl))
            return false;

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/api/lock/renew")
            {
                Content = JsonContent.Create(new RenewLockRequest
                {
                    CompanyId = companyId,
                    LockId = lockId,
                    LockedByUserId = CurrentUserId,
                    LockedByDeviceId = DeviceId,
                    DurationSeconds = 300
                })
            };
            if (!string.IsNullOrWhiteSpace(settings.PortalBackupApiKey))
                request.Headers.Add("X-Backup-Api-Key", settings.PortalBackupApiKey);

            using var response = await _http.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
                return false;

            var result = await response.Content.ReadFromJsonAsync<RenewLockResponse>(cancellationToken: cancellationToken);
            if (result?.Lock is null)
                return false;

            // ConcurrentDictionary allows the write during enumeration; only the first session
            // with this lock id is updated before the loop stops.
            foreach (var active in _activeLocks)
            {
                if (active.Value.Lock.LockId != lockId)
                    continue;

                // The record copy keeps company, key and offline flag and swaps in the server's
                // lock with its new expiry.
                _activeLocks[active.Key] = active.Value with { Lock = result.Lock };
                break;
            }

            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Local removal runs before anything else, so CanEdit turns false at once even when the URL is
    /// missing or the server call fails; the server's response is not inspected and errors are
    /// swallowed.
    /// </summary>
    public async Task ReleaseLockAsync(Guid companyId, Guid lockId, CancellationToken cancellationToken = default)
    {
        foreach (var entry in _activeLocks.Where(x => x.Value.Lock.LockId == lockId).ToList())
            _activeLocks.TryRemove(entry.Key, out _);

        var settings = await _settingsService.LoadAsync(cancellationToken);
        var baseUrl = settings.PortalBackupApiBaseUrl?.TrimEnd('/');
        if (string.IsNullOrWhiteSpace(baseUrl))
            return;

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/api/lock/release")
            {
                Content = JsonContent.Create(new ReleaseLockRequest
                {
                    CompanyId = companyId,
                    LockId = lockId,
                    LockedByUserId = CurrentUserId,
                    LockedByDeviceId = DeviceId
                })
            };
            if (!string.IsNullOrWhiteSpace(settings.PortalBackupApiKey))
                request.Headers.Add("X-Backup-Api-Key", settings.PortalBackupApiKey);

            await _http.SendAsync(request, cancellationToken);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Null covers no lock, no URL, a failed status and an exception alike, so callers cannot tell
    /// them apart.
    /// </summary>
    public async Task<RecordLock?> GetStatusAsync(
        Guid companyId,
        string entityName,
        string entityId,
        RecordLockType lockType = RecordLockType.Record,
        string? fieldName = null,
        CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken);
        var baseUrl = settings.PortalBackupApiBaseUrl?.TrimEnd('/');
        if (string.IsNullOrWhiteSpace(baseUrl))
            return null;

        try
        {
            // The company id uses the hyphenated D form, names are escaped, and the lock type is
            // sent as its integer value.
            var url =
                $"{baseUrl}/api/lock/status?companyId={companyId:D}&entityName={Uri.EscapeDataString(entityName)}&entityId={Uri.EscapeDataString(entityId)}&lockType={(int)lockType}";
            if (!string.IsNullOrWhiteSpace(fieldName))
                url += "&fieldName=" + Uri.EscapeDataString(fieldName);

            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (!string.IsNullOrWhiteSpace(settings.PortalBackupApiKey))
                request.Headers.Add("X-Backup-Api-Key", settings.PortalBackupApiKey);

            using var response = await _http.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
                return null;

            var result = await response.Content.ReadFromJsonAsync<LockStatusResponse>(cancellationToken: cancellationToken);
            return result?.Lock;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Purely local, with no network call. Because hub events put other users' locks into the same
    /// map, holding an entry is not enough: it must be unexpired and held by this device and user,
    /// compared ignoring case.
    /// </summary>
    public bool CanEdit(Guid companyId, string entityName, string entityId, string? fieldName = null)
    {
        var key = BuildKey(companyId, entityName, entityId, fieldName);
        if (!_activeLocks.TryGetValue(key, out var session))
            return false;

        if (session.Lock.ExpiresAtUtc <= DateTime.UtcNow)
            return false;

        if (!string.Equals(session.Lock.LockedByDeviceId, DeviceId, StringComparison.OrdinalIgnoreCase))
            return false;

        if (!string.Equals(session.Lock.LockedByUserId, CurrentUserId, StringComparison.OrdinalIgnoreCase))
            return false;

        return true;
    }

    /// <summary>
    /// Renews the Active locks in the map one after another. After the prune, the expiry check only
    /// catches locks that ran out while the loop was waiting on earlier renewals.
    /// </summary>
    public async Task RenewAllActiveLocksAsync(CancellationToken cancellationToken = default)
    {
        PruneExpiredLocalLocks();
        var active = _activeLocks.Values.Select(x => x.Lock).Where(x => x.Status == RecordLockStatus.Active).ToList();
        foreach (var item in active)
        {
            // The company id is looked up by scanning the map again; if the session has since been
            // removed, Guid.Empty is sent.
            var renewed = await RenewLockAsync(GetCompanyIdForLock(item.LockId), item.LockId, cancellationToken);
            if (!renewed && item.ExpiresAtUtc <= DateTime.UtcNow)
            {
                await _recoveryLogService.WriteAsync(
                    "LockExpired",
                    RecoverySeverity.Warning,
                    $"{item.EntityName}:{item.EntityId} expired for {CurrentUserId} on {DeviceId}.");
            }
        }
    }

    /// <summary>
    /// Snapshots then clears the map, so local editing stops before any network call; each
    /// ReleaseLockAsync then finds nothing local and only notifies the server, one lock at a time.
    /// </summary>
    public async Task ReleaseAllActiveLocksAsync(CancellationToken cancellationToken = default)
    {
        var sessions = _activeLocks.Values.ToList();
        _activeLocks.Clear();
        foreach (var session in sessions)
            await ReleaseLockAsync(session.CompanyId, session.Lock.LockId, cancellationToken);
    }

    /// <summary>
    /// An entry expiring exactly now counts as expired, since only expiry strictly later than now
    /// is kept. The log write is started but not awaited, so the method stays synchronous.
    /// </summary>
    public void PruneExpiredLocalLocks()
    {
        var now = DateTime.UtcNow;
        foreach (var pair in _activeLocks.ToList())
        {
            if (pair.Value.Lock.ExpiresAtUtc > now)
                continue;

            _activeLocks.TryRemove(pair.Key, out _);
            _ = _recoveryLogService.WriteAsync(
                "LockExpired",
                RecoverySeverity.Warning,
                $"{pair.Value.Lock.EntityName}:{pair.Value.Lock.EntityId} expired for {CurrentUserId} on {DeviceId}.");
        }
    }

    /// <summary>
    /// Always grants, without asking anyone else, a lock visible only on this device. Expiry counts
    /// from the time captured at the start of acquiring, so a 5-second timeout leaves about 4
    /// minutes 55 seconds.
    /// </summary>
    private async Task<LockAcquireResult> AcquireOfflineAsync(
        Guid companyId,
        string entityName,
        string entityId,
        RecordLockType lockType,
        string? fieldName,
        DateTime nowUtc,
        string reason)
    {
        var lockRow = new RecordLock
        {
            LockId = Guid.NewGuid(),
            EntityName = entityName,
            EntityId = entityId,
            LockedByUserId = CurrentUserId,
            LockedByDeviceId = DeviceId,
            LockedAtUtc = nowUtc,
            ExpiresAtUtc = nowUtc.AddMinutes(5),
            LockType = lockType,
            FieldName = fieldName,
            Status = RecordLockStatus.Active
        };

        var key = BuildKey(companyId, entityName, entityId, fieldName);
        // Replaces any session already stored under this key.
        _activeLocks[key] = new LocalLockSession(companyId, key, lockRow, IsOfflineMode: true);
        await _recoveryLogService.WriteAsync(
            "LockAcquiredOffline",
            RecoverySeverity.Warning,
            $"{entityName}:{entityId} local-only lock for {CurrentUserId} on {DeviceId}. {reason}");
        RaiseLockChanged(companyId, entityName, entityId, fieldName, "acquired-offline", lockRow);

        return new LockAcquireResult
        {
            Granted = true,
            IsOfflineMode = true,
            Lock = lockRow,
            Message = "Cloud lock unavailable. Offline safe-edit lock is active for this device only."
        };
    }

    /// <summary>
    /// Builds the connection once and registers the event handler only at creation, so the handler
    /// is never attached twice.
    /// </summary>
    private async Task EnsureHubConnectedAsync(string baseUrl, string? apiKey, Guid companyId, CancellationToken cancellationToken)
    {
        await _hubGate.WaitAsync(cancellationToken);
        try
        {
            if (_hubConnection is null)
            {
                _hubConnection = new HubConnectionBuilder()
                    .WithUrl(baseUrl + "/lockHub", options =>
                    {
                        if (!string.IsNullOrWhiteSpace(apiKey))
                            options.Headers.Add("X-Backup-Api-Key", apiKey);
                    })
                    .WithAutomaticReconnect()
                    .Build();

                _hubConnection.On<LockHubEvent>("LockEvent", evt =>
                {
                    // Events without a lock are ignored, since no key can be built from them.
                    if (evt?.Lock is null)
                        return;

                    var key = BuildKey(evt.CompanyId, evt.Lock.EntityName, evt.Lock.EntityId, evt.Lock.FieldName);
                    // "released" and "expired" drop the entry, matched ignoring case; any other
                    // event type inserts or replaces it as a server lock, which can overwrite this
                    // device's offline session for the same record.
                    if (string.Equals(evt.EventType, "released", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(evt.EventType, "expired", StringComparison.OrdinalIgnoreCase))
                    {
                        _activeLocks.TryRemove(key, out _);
                    }
                    else
                    {
                        _activeLocks[key] = new LocalLockSession(evt.CompanyId, key, evt.Lock, IsOfflineMode: false);
                    }

                    RaiseLockChanged(evt.CompanyId, evt.Lock.EntityName, evt.Lock.EntityId, evt.Lock.FieldName, evt.EventType, evt.Lock);
                });
            }

            // Started when never started, after a failed start, or once automatic reconnect has
            // given up; a fresh connection is in no company's group yet.
            if (_hubConnection.State == HubConnectionState.Disconnected)
            {
                // Cleared before starting, so if StartAsync throws, the next call rejoins every
                // company.
                _joinedCompanies.Clear();
                await _hubConnection.StartAsync(cancellationToken);
            }

            // Add returns false for a company already joined, so JoinCompany is invoked once per
            // company per connection.
            if (_joinedCompanies.Add(companyId))
                await _hubConnection.InvokeAsync("JoinCompany", companyId, cancellationToken);
        }
        finally
        {
            // Released in finally so that a failed start or join does not leave later callers
            // blocked.
            _hubGate.Release();
        }
    }

    /// <summary>
    /// Handlers run inline on the calling thread, which for hub events is the connection's callback
    /// thread.
    /// </summary>
    private void RaiseLockChanged(Guid companyId, string entityName, string entityId, string? fieldName, string eventType, RecordLock recordLock)
    {
        LockChanged?.Invoke(this, new RecordLockChangedEventArgs
        {
            CompanyId = companyId,
            EntityName = entityName,
            EntityId = entityId,
            FieldName = fieldName,
            EventType = eventType,
            Lock = recordLock
        });
    }

    /// <summary>
    /// For example, entity Employee, id 42 and no field give the hyphen-free company id followed by
    /// "|Employee|42|"; a null field and an empty field produce the same key.
    /// </summary>
    private static string BuildKey(Guid companyId, string entityName, string entityId, string? fieldName)
        => $"{companyId:N}|{entityName}|{entityId}|{fieldName ?? string.Empty}";

    private static string BuildDeviceId()
        => Environment.MachineName + ":" + Environment.UserName;

    /// <summary>
    /// Linear scan of the map; Guid.Empty when no session holds this lock id.
    /// </summary>
    private Guid GetCompanyIdForLock(Guid lockId)
    {
        foreach (var session in _activeLocks.Values)
        {
            if (session.Lock.LockId == lockId)
                return session.CompanyId;
        }
        return Guid.Empty;
    }

    /// <summary>
    /// Sent through JsonContent.Create, which serializes with web defaults and therefore
    /// camel-cases property names.
    /// </summary>
    private sealed class AcquireLockRequest
    {
        public Guid CompanyId { get; set; }
        public string EntityName { get; set; } = string.Empty;
        public string EntityId { get; set; } = string.Empty;
        public string LockedByUserId { get; set; } = string.Empty;
        public string LockedByDeviceId { get; set; } = string.Empty;
        public RecordLockType LockType { get; set; }
        public string? FieldName { get; set; }
        public int DurationSeconds { get; set; } = 300;
        public bool RequestOverrideIfExpired { get; set; }
    }

    private sealed class RenewLockRequest
    {
        public Guid CompanyId { get; set; }
        public Guid LockId { get; set; }
        public string LockedByUserId { get; set; } = string.Empty;
        public string LockedByDeviceId { get; set; } = string.Empty;
        public int DurationSeconds { get; set; } = 300;
    }

    private sealed class ReleaseLockRequest
    {
        public Guid CompanyId { get; set; }
        public Guid LockId { get; set; }
        public string LockedByUserId { get; set; } = string.Empty;
        public string LockedByDeviceId { get; set; } = string.Empty;
    }

    /// <summary>
    /// Read with ReadFromJsonAsync, whose web defaults match property names ignoring case.
    /// </summary>
    private sealed class AcquireLockResponse
    {
        public bool Granted { get; set; }
        public RecordLock? Lock { get; set; }
        public string Message { get; set; } = string.Empty;
    }

    private sealed class RenewLockResponse
    {
        public bool Success { get; set; }
        public RecordLock? Lock { get; set; }
    }

    private sealed class LockStatusResponse
    {
        public RecordLock? Lock { get; set; }
    }

    /// <summary>
    /// A record, so RenewLockAsync can copy it with `with` and change only the lock.
    /// </summary>
    private sealed record LocalLockSession(Guid CompanyId, string Key, RecordLock Lock, bool IsOfflineMode);

    /// <summary>
    /// Payload of the hub's "LockEvent" message; EventType is passed on unchanged to LockChanged.
    /// </summary>
    private sealed class LockHubEvent
    {
        public Guid CompanyId { get; set; }
        public string EventType { get; set; } = string.Empty;
        public RecordLock? Lock { get; set; }
    }
}

// Stand-in for the payroll portal server: keeps the backup files, snapshot copies and record locks
// it is sent and answers from them. Every call must carry the configured X-Backup-Api-Key; backup
// calls are scoped to the X-Backup-StoreId account and need its username and user passcode.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace zendeDex.PortalServer;

public static class PortalServer
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static WebApplication Create(int port, string apiKey, string dataFolder)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        builder.Services.AddSignalR();
        builder.Services.AddSingleton(new LockTable());
        var app = builder.Build();

        app.Use(async (context, next) =>
        {
            if (!string.Equals(context.Request.Headers["X-Backup-Api-Key"], apiKey, StringComparison.Ordinal))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            await next();
        });

        var backups = Path.Combine(dataFolder, "backups");
        app.MapPost("/api/backup/upload", async (HttpRequest request) =>
        {
            if (StoreOf(request) is not { } store) return Results.StatusCode(403);
            var form = await request.ReadFormAsync();
            if (form.Files["file"] is not { } file || !Guid.TryParse(form["companyId"], out var companyId) || !Guid.TryParse(form["backupId"], out var backupId))
                return Results.BadRequest();

            var folder = Path.Combine(backups, Safe(store));
            Directory.CreateDirectory(folder);
            await using (var target = File.Create(Path.Combine(folder, backupId.ToString("N") + ".bin")))
                await file.CopyToAsync(target);
            var entry = new CloudBackup(backupId, 1, companyId, form["companyName"].FirstOrDefault(), DateTime.UtcNow,
                form["createdBy"].ToString(), file.Length, form["notes"].FirstOrDefault(), form["version"].ToString());
            await File.WriteAllTextAsync(Path.Combine(folder, backupId.ToString("N") + ".json"), JsonSerializer.Serialize(entry, Json));

            // Keep the newest retentionCount backups of the company.
            if (int.TryParse(form["retentionCount"], out var keep) && keep > 0)
                foreach (var old in List(folder).Where(b => b.CompanyId == companyId).Skip(keep))
                    foreach (var ext in new[] { ".bin", ".json" })
                        File.Delete(Path.Combine(folder, old.BackupId.ToString("N") + ext));
            return Results.Ok(entry);
        });
        app.MapGet("/api/backup/list", (HttpRequest request, Guid companyId) =>
            StoreOf(request) is { } store ? Results.Json(List(Path.Combine(backups, Safe(store))).Where(b => b.CompanyId == companyId), Json) : Results.StatusCode(403));
        app.MapGet("/api/backup/list-by-store", (HttpRequest request, string storeId) =>
            StoreOf(request) is { } store && store == storeId ? Results.Json(List(Path.Combine(backups, Safe(store))), Json) : Results.StatusCode(403));
        app.MapGet("/api/backup/download", (HttpRequest request, Guid companyId, Guid backupId) =>
            StoreOf(request) is { } store ? Download(Path.Combine(backups, Safe(store)), backupId, companyId) : Results.StatusCode(403));
        app.MapGet("/api/backup/download-by-store", (HttpRequest request, string storeId, Guid backupId) =>
            StoreOf(request) is { } store && store == storeId ? Download(Path.Combine(backups, Safe(store)), backupId, null) : Results.StatusCode(403));

        app.MapPost("/api/snapshots/create", async (JsonElement snapshot) =>
        {
            if (!snapshot.TryGetProperty("snapshotId", out var id) || !snapshot.TryGetProperty("companyId", out var company))
                return Results.BadRequest();
            var folder = Path.Combine(dataFolder, "snapshots", company.GetGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            await File.WriteAllTextAsync(Path.Combine(folder, id.GetGuid().ToString("N") + ".json"), snapshot.GetRawText());
            return Results.Ok(new { saved = true });
        });

        app.MapPost("/api/lock/acquire", async (AcquireRequest body, LockTable locks, IHubContext<LockHub> hub) =>
        {
            var (granted, row, message) = locks.Acquire(body);
            if (granted) await Notify(hub, body.CompanyId, "acquired", row);
            return Results.Json(new { granted, @lock = row, message }, Json);
        });
        app.MapPost("/api/lock/renew", async (OwnerRequest body, LockTable locks, IHubContext<LockHub> hub) =>
        {
            if (locks.Renew(body) is not { } row) return Results.NotFound();
            await Notify(hub, body.CompanyId, "renewed", row);
            return Results.Json(new { success = true, @lock = row }, Json);
        });
        app.MapPost("/api/lock/release", async (OwnerRequest body, LockTable locks, IHubContext<LockHub> hub) =>
        {
            if (locks.Release(body) is not { } row) return Results.NotFound();
            await Notify(hub, body.CompanyId, "released", row);
            return Results.Ok();
        });
        app.MapGet("/api/lock/status", (Guid companyId, string entityName, string entityId, int lockType, string? fieldName, LockTable locks) =>
            Results.Json(new { @lock = locks.Status(companyId, entityName, entityId, lockType, fieldName) }, Json));
        app.MapHub<LockHub>("/lockHub");
        return app;
    }

    /// <summary>The account a backup call acts for; null when a scope header is missing.</summary>
    private static string? StoreOf(HttpRequest request)
    {
        var store = request.Headers["X-Backup-StoreId"].ToString().Trim();
        return store.Length == 0
               || string.IsNullOrWhiteSpace(request.Headers["X-Backup-Username"])
               || string.IsNullOrWhiteSpace(request.Headers["X-Backup-UserPasscode"])
            ? null
            : store;
    }

    private static string Safe(string store) => string.Concat(store.Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '_'));

    private static List<CloudBackup> List(string folder) => !Directory.Exists(folder)
        ? []
        : Directory.GetFiles(folder, "*.json")
            .Select(f => JsonSerializer.Deserialize<CloudBackup>(File.ReadAllText(f), Json)!)
            .OrderByDescending(b => b.CreatedAt)
            .ToList();

    private static IResult Download(string folder, Guid backupId, Guid? companyId)
    {
        var entry = List(folder).FirstOrDefault(b => b.BackupId == backupId && (companyId is null || b.CompanyId == companyId));
        return entry is null
            ? Results.NotFound()
            : Results.File(Path.Combine(folder, backupId.ToString("N") + ".bin"), "application/octet-stream");
    }

    private static Task Notify(IHubContext<LockHub> hub, Guid companyId, string eventType, RecordLock row)
        => hub.Clients.Group(companyId.ToString("D")).SendAsync("LockEvent", new { companyId, eventType, @lock = row });
}

public sealed class LockHub : Hub
{
    public Task JoinCompany(Guid companyId) => Groups.AddToGroupAsync(Context.ConnectionId, companyId.ToString("D"));
}

public sealed record CloudBackup(Guid BackupId, int BackupType, Guid CompanyId, string? CompanyName, DateTime CreatedAt, string CreatedBy, long FileSize, string? Notes, string Version);

public sealed class RecordLock
{
    public Guid LockId { get; set; }
    public string EntityName { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;
    public string? FieldName { get; set; }
    public int LockType { get; set; }
    public string LockedByUserId { get; set; } = string.Empty;
    public string LockedByDeviceId { get; set; } = string.Empty;
    public DateTime LockedAtUtc { get; set; }
    public DateTime ExpiresAtUtc { get; set; }
    /// <summary>0 active, 1 expired, 2 released, as the program's RecordLockStatus.</summary>
    public int Status { get; set; }
}

public sealed record AcquireRequest(Guid CompanyId, string EntityName, string EntityId, string LockedByUserId, string LockedByDeviceId, int LockType, string? FieldName, int DurationSeconds, bool RequestOverrideIfExpired);

public sealed record OwnerRequest(Guid CompanyId, Guid LockId, string LockedByUserId, string LockedByDeviceId, int DurationSeconds);

/// <summary>One lock per company record (or field); a lock past its expiry may be taken over.</summary>
public sealed class LockTable
{
    private readonly ConcurrentDictionary<string, RecordLock> _locks = new();
    private readonly object _gate = new();

    public (bool Granted, RecordLock Lock, string Message) Acquire(AcquireRequest request)
    {
        lock (_gate)
        {
            var key = Key(request.CompanyId, request.EntityName, request.EntityId, request.LockType, request.FieldName);
            var now = DateTime.UtcNow;
            if (_locks.TryGetValue(key, out var held) && held.ExpiresAtUtc > now && !Owns(held, request.LockedByUserId, request.LockedByDeviceId))
                return (false, held, $"Locked by {held.LockedByUserId} on {held.LockedByDeviceId} until {held.ExpiresAtUtc:u}.");

            var row = new RecordLock
            {
                LockId = held is not null && held.ExpiresAtUtc > now ? held.LockId : Guid.NewGuid(),
                EntityName = request.EntityName,
                EntityId = request.EntityId,
                FieldName = request.FieldName,
                LockType = request.LockType,
                LockedByUserId = request.LockedByUserId,
                LockedByDeviceId = request.LockedByDeviceId,
                LockedAtUtc = now,
                ExpiresAtUtc = now.AddSeconds(Math.Max(1, request.DurationSeconds))
            };
            _locks[key] = row;
            return (true, row, "Lock granted.");
        }
    }

    public RecordLock? Renew(OwnerRequest request)
    {
        lock (_gate)
        {
            var row = Find(request);
            if (row is null || row.ExpiresAtUtc <= DateTime.UtcNow) return null;
            row.ExpiresAtUtc = DateTime.UtcNow.AddSeconds(Math.Max(1, request.DurationSeconds));
            return row;
        }
    }

    public RecordLock? Release(OwnerRequest request)
    {
        lock (_gate)
        {
            var row = Find(request);
            if (row is null) return null;
            _locks.TryRemove(Key(request.CompanyId, row.EntityName, row.EntityId, row.LockType, row.FieldName), out _);
            row.Status = 2;
            return row;
        }
    }

    public RecordLock? Status(Guid companyId, string entityName, string entityId, int lockType, string? fieldName)
        => _locks.TryGetValue(Key(companyId, entityName, entityId, lockType, fieldName), out var row) && row.ExpiresAtUtc > DateTime.UtcNow ? row : null;

    private RecordLock? Find(OwnerRequest request)
        => _locks.Where(p => p.Key.StartsWith(request.CompanyId.ToString("N") + "|", StringComparison.Ordinal))
            .Select(p => p.Value)
            .FirstOrDefault(l => l.LockId == request.LockId && Owns(l, request.LockedByUserId, request.LockedByDeviceId));

    private static bool Owns(RecordLock row, string userId, string deviceId)
        => string.Equals(row.LockedByUserId, userId, StringComparison.OrdinalIgnoreCase)
           && string.Equals(row.LockedByDeviceId, deviceId, StringComparison.OrdinalIgnoreCase);

    private static string Key(Guid companyId, string entityName, string entityId, int lockType, string? fieldName)
        => $"{companyId:N}|{entityName}|{entityId}|{lockType}|{fieldName}";
}
